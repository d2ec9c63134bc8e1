/*
 * One row in the custom level browser. Hovering or gaining navigation focus selects it, and
 * selecting reports to CustomLevelBrowser so the info panel updates. A click or confirm asks the
 * browser to play the selected level. Label colours show the normal, hover and selected states,
 * and a marker shows selection.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LevelEntry : NavigationObject, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] TextMeshProUGUI labelName;
    [SerializeField] Transform marker;

    [SerializeField] Color colorNormal;
    [SerializeField] Color colorNormalPrepacked;
    [SerializeField] Color colorHover;
    [SerializeField] Color colorSelected;

    string levelPath = "";
    string fileName = "";

    public string Path => levelPath;
    public string FileName => fileName;
    bool selected;
    bool mouseOver;

    CustomLevelType customLevelType;
    public CustomLevelType CustomLevelType => customLevelType;

    public LevelEditorDefines.MapHeader header;

    [System.NonSerialized]
    public MapEditor.AdventureMeta meta;


    public void OnPointerClick(PointerEventData eventData)
    {
        ConfirmSelection();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hovering selects the row at once, the same as keyboard focus.
        SetCurrentNavigation(false);
        Select(true, true);
    }

    public void OnPointerExit(PointerEventData eventData) { }

    protected override void OnNavigation(bool entered)
    {
        if (entered)
        {
            mouseOver = true;
            labelName.color = selected ? colorSelected : colorHover;

            // The label is enlarged and blinks while focused. Leaving focus restores scale 1.
            labelName.transform.localScale = new Vector3(1.1f, 1.1f, 1f);
            TransformAnimator.PlayBlinkAnimation(labelName.transform, 7f, 0.1f);
            Select(true, true);
        }
        else
        {
            labelName.color = selected ? colorSelected : colorNormal;
            labelName.transform.localScale = Vector3.one;
            mouseOver = false;
        }
    }

    public override void ConfirmSelection()
    {
        CustomLevelBrowser.instance.PlayLevel();
    }

    public void Select(bool select, bool playAnimation = true)
    {
        // Repeated calls with the same state return here. Hovering an already selected row
        // therefore does not refresh the browser again.
        if (selected == select) return;

        if (select)
        {
            // The browser deselects the previous row before this one sets selected to true.
            CustomLevelBrowser.OnLevelSelected(this);
        }
        ShowMarker(select);

        labelName.color = select ? colorSelected : colorNormal;
        selected = select;
    }

    public void Setup(string fileName, string pathToLevel)
    {
        // The name given here is also the label text, and the browser uses it as the profile
        // lookup key.
        this.fileName = fileName;
        labelName.color = colorNormal;
        levelPath = pathToLevel;
        labelName.text = fileName;

        ShowMarker(false);
    }

    private void ShowMarker(bool show)
    {
        marker.gameObject.SetActive(show);
    }

    internal void SetCustomLevelType(CustomLevelType type)
    {
        customLevelType = type;
    }
}
