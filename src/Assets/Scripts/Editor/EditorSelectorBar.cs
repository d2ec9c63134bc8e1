using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The EditorSelectorBar is a custom selection UI element that allows
/// to iterate through a number of items using two arrow buttons on both
/// sides of a label or image.
/// </summary>
public class EditorSelectorBar : MonoBehaviour
{
    /// <summary>
    /// Describes a possible value that can be selected
    /// </summary>
    [Serializable]
    public struct ValueData
    {
        public string displayValue;
        public int numValue;
        public string textValue;
        public float floatValue;
        public Sprite sprite;
    }

    [SerializeField] private TextMeshProUGUI label;
    [SerializeField] private Button buttonLeft;
    [SerializeField] private Button buttonRight;
    [SerializeField] private Image icon;
    [SerializeField] private UnityEvent onSelectionChanged 
        = new UnityEvent();

    // The values that can be selected from this bar
    [SerializeField] private List<ValueData> values = 
        new List<ValueData>();

    private int selection;
    /// <summary>
    /// These read values[selection], so they throw when the list is empty. Their setters do
    /// nothing.
    /// </summary>
    public int NumericalValue {get => values[selection].numValue; private set{}}
    public string TextValue {get => values[selection].textValue; private set{}}
    public float FloatValue {get => values[selection].floatValue; private set{}}

    public int ValuesCount { get => values.Count; }
    public int SelectedIndex { get => selection; }

    private void Start() 
    {
        buttonLeft.onClick.AddListener(Previous);
        buttonRight.onClick.AddListener(Next);

        Refresh();
    }

    private void Next()
    {
        selection++;
        // Selection wraps around. With 3 values, Next from 2 gives 0, and Previous from 0 gives 2.
        if (selection > values.Count - 1) {selection = 0;}

        OnValueChanged();
    }

    private void Previous()
    {
        selection--;
        if (selection < 0) {selection = values.Count - 1;}
        
        OnValueChanged();
    }

    /// <summary>
    /// Sets the current selection.
    /// </summary>
    /// <param name="index"></param>
    public void SelectItem(int index)
    {
        // Indices at or above the count are stored, but OnValueChanged ignores them.
        selection = index;
        OnValueChanged();
    }

    /// <summary>
    /// Refreshes the UI (text label and icon) and triggers the 
    /// event callback to indicate that the selection has changed.
    /// </summary>
    public void OnValueChanged()
    {
        if (selection >= values.Count) {return;}

        label.text = values[selection].displayValue;
        Refresh();
        // The sound plays on every change, including changes made through SelectItem.
        SoundPlayer.PlaySound(Game.Sounds.editorItemSelect, 1);

        // bar can include an icon which reflects the selection value
        if (icon && icon.gameObject.activeSelf)
        {
            icon.sprite = values[selection].sprite; 
        }
        onSelectionChanged.Invoke();
    }

    /// <summary>
    /// Adds an additional selectable value
    /// </summary>
    /// <param name="sprite"></param>
    public void AddValue(Sprite sprite)
    {
        // Values that hold only a sprite have no display text.
        ValueData newVal = new ValueData();
        newVal.sprite = sprite;
        values.Add(newVal);
    }

    /// <summary>
    /// Adds an additional selectable value
    /// </summary>
    /// <param name="text"></param>
    /// <param name="value"></param>
    public void AddValue(string text, int value)
    {
        ValueData newVal = new ValueData();
        newVal.displayValue = text;
        newVal.numValue = value;
        values.Add(newVal);
    }

    /// <summary>
    /// Adds a callback function that gets invoked when the selection changes.
    /// </summary>
    /// <param name="action"></param>
    public void AddOnSelectionChangeListener(UnityAction action)
    {
        this.onSelectionChanged.AddListener(action);
    }

    /// <summary>
    /// Refreshes the UI with the current selection.
    /// </summary>
    public void Refresh()
    {
        // no values to show
        if (values.Count == 0) {return;}

        // This pulls a stale selection back into range. For example, 5 with 3 values becomes 2.
        // Unlike OnValueChanged, it plays no sound and fires no event.
        selection = Mathf.Clamp(
            selection, 0, values.Count - 1);
        
        if (selection >= values.Count) {return;}
        label.text = values[selection].displayValue;
    }
}
