/*
 * One slot in the save browser. It shows either an empty group or a name-and-date group, tracks
 * hover and selected state, and colors its labels to match. Hovering or navigating onto it selects
 * it and reports to the browser through OnSaveGameSelected; a click confirms it through
 * ConfirmSaveSlot. saveGameType, set by SetEmpty, decides whether an empty slot still reacts and
 * whether the empty label is styled together with the name. browser, from the inspector or
 * SetBrowser, is used by both paths.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Serialization;

public class SaveGameEntry : NavigationObject, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private TextMeshProUGUI labelName = null;
    [SerializeField] private TextMeshProUGUI labelEmpty = null;
    [SerializeField] private TextMeshProUGUI labelDate = null;
    [SerializeField] private Transform groupNormal = null;
    [SerializeField] private Transform groupEmpty = null;
    [SerializeField] private Transform groupDate = null;
    [SerializeField] private Transform marker = null;

    [SerializeField] private Color colorNormal;
    [SerializeField] private Color colorHover;
    [SerializeField] private Color colorSelected;
    [SerializeField] private Color colorDisabled;

    [SerializeField] private ButtonSound buttonSound = null;
    [SerializeField]SaveGameBrowser browser = null;
    private bool selected = false;
    private bool mouseOver = false;

    private string levelPath = "";
    private string fileName = "";
    public string Path { get => levelPath; }
    public string FileName { get => fileName; }
    public LevelEditorDefines.MapHeader header;

    /// <summary>
    /// True when the browser is in save mode; it lets empty slots be selected and clicked.
    /// </summary>
    bool saveGameType = false;

    public void OnPointerClick(PointerEventData eventData)
    {
        // In load mode an empty slot ignores clicks, so only slots filled by Setup(meta) can be
        // confirmed.
        if (!saveGameType && groupEmpty.gameObject.activeSelf)
            return;

        if (!selected)
            TransformAnimator.PlayBlinkAnimation(labelName.transform, 7, .125f);
        if(saveGameType)
            TransformAnimator.PlayBlinkAnimation(labelEmpty.transform, 7, .125f);
        ConfirmSelection();
    }

    void ConfirmSelection()
    {
        browser.ConfirmSaveSlot(this);
    }

    protected override void OnNavigation(bool entered)
    {
        if (entered)
        {
            mouseOver = true;
            labelName.color = selected ? colorSelected : colorHover;
            labelName.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
            TransformAnimator.PlayBlinkAnimation(labelName.transform, 7,.1f);
            if (saveGameType)
            {
                labelEmpty.color = selected ? colorSelected : colorHover;
                labelEmpty.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
                TransformAnimator.PlayBlinkAnimation(labelEmpty.transform, 7, .1f);
            }

            // Navigating onto the entry also selects it, which refreshes the browser's details
            // panel.
            Select(true);
        }
        else
        {
            labelName.color = selected ? colorSelected : colorNormal;
            labelName.transform.localScale = Vector3.one;
            if (saveGameType)
            {
                labelEmpty.color = selected ? colorSelected : colorDisabled;
                labelEmpty.transform.localScale = Vector3.one;
            }

            mouseOver = false;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Mouse hover selects the entry immediately, the same as navigating onto it.
        SetCurrentNavigation(false);
        Select(true);
       
    }

    internal void SetEmpty(bool isSaveGameType = false)
    {
        saveGameType = isSaveGameType;
        groupEmpty.gameObject.SetActive(true);
        groupNormal.gameObject.SetActive(false);
        groupDate.gameObject.SetActive(false);
        ShowMarker(false);
        buttonSound.enabled = false;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }

    public void Select(bool select, bool playAnimation=true)
    {
        // This is the same empty-slot guard as for clicks; the equality check below it stops
        // repeated calls from notifying the browser again.
        if (!saveGameType && groupEmpty.gameObject.activeSelf)
            return;
        
        if (selected == select)
            return;

        // Only selecting notifies the browser. Deselecting stays local, so when the browser
        // deselects the previous entry, that call does not loop back into the browser.
        if (select)
            browser.OnSaveGameSelected(this);

        ShowMarker(select);
        labelName.color = select ? colorSelected : colorNormal;
        if(saveGameType)
            labelEmpty.color = select ? colorSelected : colorDisabled;
        selected = select;
    }

    /// <summary>
    /// Reads a map header from pathToLevel with BinaryFormatter and the map binder. FileMode.Open
    /// makes the FileStream constructor throw when the file does not exist.
    /// </summary>
    public void Setup(string fileName, string pathToLevel)
    {
        this.fileName = fileName;
        labelName.color = colorNormal;
        levelPath = pathToLevel;
        labelName.text = string.IsNullOrEmpty(fileName) ? "<UNKNOWN>" : fileName;

        ShowMarker(false);
        
        FileStream currFile = new FileStream(levelPath, FileMode.Open);
        if (currFile == null)
            return;
        BinaryFormatter formatter = new BinaryFormatter();
        formatter.Binder = new LevelEditorDefines.MapFileBinder();
        header = formatter.Deserialize(currFile) as LevelEditorDefines.MapHeader;
        
        currFile.Close();
    }

    void ShowMarker(bool show)
    {
        marker.gameObject.SetActive(show);
    }

    internal void Setup( SaveGame.SaveMeta meta)
    {
        labelName.text = string.IsNullOrEmpty(meta.saveName) ? "<UNKNOWN>" : meta.saveName;
        // The date is shown as day/month/two-digit year followed by 24-hour time with seconds.
        labelDate.text = DateTime.FromBinary( meta.saveDate).ToString("dd/MM/yy H:mm:ss");
        groupEmpty.gameObject.SetActive(false);
        groupNormal.gameObject.SetActive(true);
        groupDate.gameObject.SetActive(true);
        // The click sound is on only for filled slots; SetEmpty turns it off again.
        buttonSound.enabled = true;
    }

    public void SetSaveName(string saveName)
    {
        labelName.text = saveName;
    }

    public void SetDate(string date)
    {
        labelDate.text = DateTime.Now.ToString();
    }

    public void SetBrowser(SaveGameBrowser target)
    {
        browser = target;
    }
}
