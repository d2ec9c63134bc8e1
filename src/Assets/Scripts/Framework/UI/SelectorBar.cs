/*
 * A cyclic option picker: an ordered list of ValueData entries, one of which is current. The left
 * and right buttons and left/right navigation step through the list, wrapping at both ends.
 * OnValueChanged then shows the entry's text and sprite, plays a select sound and fires
 * onSelectionChanged. Entries come from the inspector or from AddValue/AddSpriteValue. SetEnabled
 * can block stepping.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

public class SelectorBar : NavigationObject
{
    [SerializeField] private TextMeshProUGUI mainLabel;
    [SerializeField] private TextMeshProUGUI label;

    [SerializeField] private Button buttonLeft;
    [SerializeField] private Button buttonRight;

    [SerializeField] private UnityEngine.UI.Image image;

    [SerializeField] private UnityEngine.Color colorNormal;
    [SerializeField] private UnityEngine.Color colorDisabled;

    [SerializeField] private UnityEvent onSelectionChanged = new UnityEvent();

    [SerializeField] private bool refreshLabelOnStart;

    public enum Status
    {
        normal,
        disabled
    }
    private Status status = Status.normal;

    /// <summary>
    /// Receives true when navigation focus enters and false when it leaves. The main label's color
    /// switches between the selected and normal colors, and the blink plays only on entry.
    /// </summary>
    protected override void OnNavigation(bool entered)
    {
        mainLabel.color = entered ? Game.Defines.colorUILabelSelected : Game.Defines.colorUILabelNormal;

        if (entered)
        {
            TransformAnimator.PlayBlinkAnimation(mainLabel.transform, 6.5f, 0.075f);
        }
    }

    [System.Serializable]
    public struct ValueData
    {
        public string displayValue;
        public int numValue;
        public string textValue;
        public float floatValue;
        public Sprite sprite;
        public bool hideText;
    }
    /// <summary>
    /// Selection indexes into this list, so NumericalValue, TextValue and FloatValue need at least
    /// one entry and an in-range selection.
    /// </summary>
    [SerializeField] private List<ValueData> values = new List<ValueData>();

    public int NumericalValue
    {
        get
        {
            return values[selection].numValue;
        }
        private set
        {
        }
    }
    public string TextValue
    {
        get
        {
            return values[selection].textValue;
        }
        private set
        {
        }
    }
    public float FloatValue
    {
        get
        {
            return values[selection].floatValue;
        }
        private set
        {
        }
    }
    public int ValuesCount
    {
        get
        {
            return values.Count;
        }
    }

    /// <summary>
    /// Next and Previous wrap this index, SelectItem stores it unchecked, and Refresh clamps it.
    /// </summary>
    private int selection = 0;

    public int Selection
    {
        get
        {
            return selection;
        }
    }

    private void Start()
    {
        buttonLeft.onClick.AddListener(Previous);
        buttonRight.onClick.AddListener(Next);

        if (refreshLabelOnStart) Refresh();
    }

    /// <summary>
    /// Wraps past the last entry to 0: with 3 values, selection 2 becomes 0. With an empty list it
    /// lands on 0, and OnValueChanged returns early.
    /// </summary>
    private void Next()
    {
        if (status == Status.disabled) return;

        selection++;

        if (selection > values.Count - 1)
        {
            selection = 0;
        }

        OnValueChanged();
    }

    private void Previous()
    {
        if (status == Status.disabled) return;

        selection--;

        if (selection < 0)
        {
            selection = values.Count - 1;
        }

        OnValueChanged();
    }

    /// <summary>
    /// This ignores the disabled status. An index at or past the count makes OnValueChanged return
    /// without updating anything or notifying listeners.
    /// </summary>
    public void SelectItem(int index)
    {
        selection = index;
        OnValueChanged();
    }

    public void OnValueChanged()
    {
        if (selection >= values.Count) return;

        label.text = values[selection].displayValue;
        label.gameObject.SetActive(!values[selection].hideText);

        if (image)
        {
            // A null sprite leaves the previous sprite assigned, but the image is disabled below.
            if (values[selection].sprite)
            {
                image.sprite = values[selection].sprite;
            }
            image.enabled = values[selection].sprite != null;
        }

        Refresh();

        SoundPlayer.PlaySound(Game.Sounds.editorItemSelect, 1f);
        onSelectionChanged.Invoke();
    }

    /// <summary>
    /// The name goes into textValue, read through TextValue, while displayValue stays unset.
    /// Whenever a sprite is given, the label is hidden for this entry.
    /// </summary>
    public void AddSpriteValue(Sprite sprite, string displayName = "")
    {
        ValueData value = new ValueData();
        value.sprite = sprite;
        value.textValue = displayName;
        value.hideText = sprite != null;

        values.Add(value);
    }

    public void AddValue(string text, int value)
    {
        ValueData data = new ValueData();
        data.displayValue = text;
        data.numValue = value;

        values.Add(data);
    }

    public void AddOnSelectionChangeListener(UnityAction action)
    {
        onSelectionChanged.AddListener(action);
    }

    /// <summary>
    /// Clamps selection into range, so 5 with 3 values becomes 2, then rewrites only the label
    /// text. Unlike OnValueChanged, it plays no sound and fires no event.
    /// </summary>
    public void Refresh()
    {
        if (values.Count == 0) return;

        selection = Mathf.Clamp(selection, 0, values.Count - 1);

        if (selection >= values.Count) return;

        label.text = values[selection].displayValue;
    }

    /// <summary>
    /// Disabling greys the label and hides both arrow buttons. Next and Previous, and so left/right
    /// navigation, then return without change.
    /// </summary>
    public void SetEnabled(bool set)
    {
        label.color = set ? colorNormal : colorDisabled;
        buttonLeft.gameObject.SetActive(set);
        buttonRight.gameObject.SetActive(set);

        status = set ? Status.normal : Status.disabled;
    }

    public void SetText(string text)
    {
        label.text = text;
    }

    protected override bool OnNavigateLeft()
    {
        Previous();
        return true;
    }

    protected override bool OnNavigateRight()
    {
        Next();
        return true;
    }
}
