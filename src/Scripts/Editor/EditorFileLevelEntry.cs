/*
 * A row in an adventure's level list, shown in one of two styles. Used levels show an order number
 * and remove, up and down buttons; unused ones show only an add button. Hovering shows the
 * background and a small action menu. Each button passes this row to the EditorAdventureEditor
 * given to Setup or set in the inspector, which moves the row between the lists or reorders it.
 * That editor must be set before any button is clicked, because the handlers call into it
 * directly.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using static Game;

public class EditorFileLevelEntry : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private TextMeshProUGUI labelFileName;
    [SerializeField]
    private TextMeshProUGUI labelId;
    [SerializeField]
    private Image background;
    [SerializeField]
    private StyleDef[] styleDefs;    
    [SerializeField]
    private Transform selectedMenu;
    [SerializeField]
    private Button btnAdd;
    [SerializeField]
    private Button btnRemove;
    [SerializeField]
    private Button btnUp;
    [SerializeField]
    private Button btnDown;

    [SerializeField]
    private MapEditor.EditorAdventureEditor adventureEditor;
    private UnityEngine.Events.UnityAction OnClickAction;

    public enum Style
    {
        used,
        unused
    }

    private Style style = Style.unused;

    public string FileName { get { return labelFileName.text; } private set { } }

    [System.Serializable]
    public struct StyleDef
    {
        public Color normal;
        public Color selected;
    }

    private bool selected;
    private bool mouseIn;

    public void Setup(string fileName, MapEditor.EditorAdventureEditor ed)
    {
        adventureEditor = ed;
        labelFileName.text = fileName;
    }

    /// <summary>
    /// Colours the label and shows only the controls that fit the style. This turns up and down on
    /// for every used row, so calling it after SetId undoes SetId's limits on those two buttons.
    /// </summary>
    public void SetStlye(Style newStyle)
    {
        style = newStyle;

        // The colour depends on the selected flag as well as the style; for example, a used row
        // that is not selected takes styleDefs[0].normal.
        labelFileName.color = selected ? styleDefs[(int)style].selected : styleDefs[(int)style].normal;
        labelId.gameObject.SetActive(style == Style.used);

        btnAdd.gameObject.SetActive(style == Style.unused);
        btnRemove.gameObject.SetActive(style == Style.used);
        btnUp.gameObject.SetActive(style == Style.used);
        btnDown.gameObject.SetActive(style == Style.used);
    }

    /// <summary>
    /// Hides Up at the first position and Down from position 9 on. For example, id 1 shows only
    /// Down, id 9 shows only Up, and the label reads "1." or "9.".
    /// </summary>
    public void SetId(int id)
    {
        btnUp.gameObject.SetActive(id > 1);
        btnDown.gameObject.SetActive(id < 9);
        labelId.text = id.ToString() + ".";
    }

    #region UGUI EVENTS

    public void OnPointerEnter(PointerEventData eventData)
    {
        mouseIn = true;
        background.enabled = true;
        SoundPlayer.PlaySound(Sounds.editorHoverSoft, SoundPlayer.SoundChannelType.ui, Random.Range(0.9f, 1.1f));
        // The action menu appears only while the pointer is over the row.
        selectedMenu.gameObject.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        mouseIn = false;
        background.enabled = selected;
        selectedMenu.gameObject.SetActive(false);
    }

    #endregion

    public void SetOnClickCallback(UnityEngine.Events.UnityAction callback)
    {
        OnClickAction = callback;
    }

    /// <summary>
    /// Unlike SetId, this changes only the number label and leaves the up and down buttons as they
    /// are.
    /// </summary>
    public void ShowId(int value)
    {
        labelId.text = value.ToString() + ".";
        labelId.gameObject.SetActive(true);
    }

    public void HideId()
    {
        labelId.gameObject.SetActive(false);
    }

    public void OnClickAdd()
    {
        adventureEditor.AddToUsed(this);
    }
    /// <summary>
    /// Remove sends the row back to the unused list.
    /// </summary>
    public void OnClickRemove()
    {
        adventureEditor.AddToUnused(this);
    }
    public void OnClickDown()
    {
        adventureEditor.MoveDown(this);
    }
    public void OnClickUp()
    {
        adventureEditor.MoveUp(this);
    }
}
