/*
 * A clickable row in a file list that shows a file's name, extension and date, and plays UI sounds
 * on hover and selection. Setup fills the labels and resets the row to unselected. A click selects
 * the row once and, through Select, runs the callback registered with SetOnClickCallback. The
 * background stays visible while the pointer is over the row or the row is selected, tracked by
 * two flags that the pointer handlers and Select share.
 */
using MapEditor;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EditorFileBrowserEntry : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler, IPointerExitHandler
{
    [SerializeField]
    private TextMeshProUGUI labelFileName;
    [SerializeField]
    private TextMeshProUGUI labelExtension;
    [SerializeField]
    private TextMeshProUGUI labelDate;
    [SerializeField]
    private Image background;
    [SerializeField]
    private Color defaultFileNameColor;
    [SerializeField]
    private Color defaultDateColor;
    [SerializeField]
    private Color colorSelectedText;

    /// <summary>
    /// Read straight from the label, so it returns whatever Setup last wrote; the setter discards
    /// its value.
    /// </summary>
    public string FileName { get { return labelFileName.text; } private set { } }

    private UnityEngine.Events.UnityAction OnClickAction;

    private bool selected;
    private bool mouseIn;

    public void Setup(string fileName, string extension, string date)
    {
        labelFileName.text = fileName;
        labelExtension.text = extension;
        labelDate.text = date;
        Select(false);
    }

    #region UGUI EVENTS

    public void OnPointerClick(PointerEventData eventData)
    {
        // A click on a row that is already selected is ignored, so the sound and the callback fire
        // only when the row changes to selected.
        if (selected) return;
        background.enabled = true;
        Select(true);
        SoundPlayer.PlaySound(Game.Sounds.editorItemSelect, Random.Range(0.9f, 1.1f), 0.2f, SoundPlayer.SoundChannelType.ui);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        mouseIn = true;
        background.enabled = true;
        SoundPlayer.PlaySound(Game.Sounds.editorHoverSoft, SoundPlayer.SoundChannelType.ui, Random.Range(0.9f, 1.1f));
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        mouseIn = false;
        // On leaving, the background stays only if the row is selected.
        background.enabled = selected;
    }

    #endregion

    /// <summary>
    /// Passing false never runs the callback, so Setup and other callers can clear a row without
    /// triggering it.
    /// </summary>
    public void Select(bool select)
    {
        selected = select;
        labelFileName.color = selected ? colorSelectedText : defaultFileNameColor;
        // The extension uses the file name colours; only the date has its own default colour.
        labelExtension.color = selected ? colorSelectedText : defaultFileNameColor;
        labelDate.color = selected ? colorSelectedText : defaultDateColor;

        background.enabled = (mouseIn || selected);

        //Call OnClickAction
        if (OnClickAction != null && select) OnClickAction();
    }

    public void SetOnClickCallback(UnityEngine.Events.UnityAction callback)
    {
        OnClickAction = callback;
    }
}
