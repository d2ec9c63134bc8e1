/*
 * Runs the level editor's ambient picker, which works in one of two modes: choosing a level's
 * default ambient, or choosing the ambient, weather and ambient-sound flags an actor applies at
 * its destination. Initialize builds one list item per world-bank ambient and fills the weather
 * selector. A Show overload then sets the mode by filling either levelSettings or activePassage
 * and nulling the other, and it preselects the stored ambient. Clicks go through
 * OnAmbientSelected, which notifies LevelEditor, writes to the active target and refreshes the
 * side panel through OnAmbientSet.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class EditorAmbientSetter : Window
{
    /// <summary>
    /// Holds one item per entry of Game.Defines.worldBank.ambientData, in the same order, so an
    /// index here also indexes ambientData. Item 0 stands for the level's default ambient.
    /// </summary>
    List<EditorObjectListItem> allItems = new List<EditorObjectListItem>();
    static EditorAmbientSetter instance;
    public RectTransform containerAllItems;
    public GameObject prefabListItem;
    public TextMeshProUGUI labelTitle;
    public Toggle toggleWeather;
    public Toggle toggleAmbient;
    public EditorSelectorBar selectorWeather;
    [Header("Side Panel")]
    public Image imageAmbientColor;
    public TextMeshProUGUI labelViewDistance;
    EditorActor activePassage;
    EditorObjectListItem selectedItem;
    EditorLevelSettings levelSettings;
    /// <summary>
    /// This ambient is displayed in place of item 0's own data. Initialize falls back to ambient
    /// entry 0, and the value is replaced when a level default is chosen or set by id.
    /// </summary>
    AmbientData levelDefaultAmbient;
    public void Initialize()
    {
        instance = this;
        int index = 0;

        foreach (AmbientData a in Game.Defines.worldBank.ambientData)
        {
            GameObject itemObj = Instantiate(prefabListItem, containerAllItems);
            EditorObjectListItem listItem = itemObj.GetComponent<EditorObjectListItem>();
            int i = index;
            listItem.Setup(a.displayName, a.ambientColor, i);
            listItem.RegisterOnClickAction(() => { OnAmbientSelected(a, listItem); });
            listItem.DisableButtonUpSound();
            listItem.SetAmbientInfo(a);
            allItems.Add(listItem);
            ++index;
        }
        
        if (levelDefaultAmbient == null) levelDefaultAmbient = Game.Defines.worldBank.GetAmbientData(0);

        // Probes weather types 0 to 10 and adds only those that have a define, using the type
        // number as the value. Type 0 is labelled as the default instead of by its display name.
        for(int i = 0; i < 11; ++i)
        {
            WeatherInfo.WeatherDefine def = Game.Defines.weatherInfo.GetWeather((WeatherType)i);
            
            if (def != null)
            {
                if(i==0)
                    selectorWeather.AddValue("Default/Main", i);
                else
                    selectorWeather.AddValue(def.DisplayName, i);
            }
        }
    }

    void OnAmbientSet(AmbientData info)
    {
        AmbientData infoToSet = info;
        // Picking item 0 means the level default, so the panel shows that ambient's view distance
        // and colour rather than item 0's stored data.
        if (info == allItems[0].AmbientInfo) infoToSet = levelDefaultAmbient;
        labelViewDistance.text = infoToSet.viewDistance.ToString();
        imageAmbientColor.color = infoToSet.ambientColor;
        if (levelSettings)
        {
            allItems[0].Setup(allItems[0].label.text, levelDefaultAmbient.ambientColor, 0);
        }
    }

    void OnAmbientSelected(AmbientData info, EditorObjectListItem listItem)
    {
        SoundPlayer.PlaySound(SoundPlayer.SoundBank.editorItemSelect);

        if (selectedItem)
            selectedItem.Select(false);

        selectedItem = listItem;
        listItem.Select(true);

        LevelEditor.OnAmbientSelected(selectedItem.AmbientInfo.id, toggleWeather.isOn, toggleAmbient.isOn);
        
        // The Show overloads set only one of activePassage and levelSettings. The choice therefore
        // goes either to the actor's second parameter or to the level settings, where it also
        // becomes the default shown for item 0.
        if (activePassage)
        {
            activePassage.SetParameter2(info.id);
        }

        if (levelSettings)
        {
            levelSettings.OnAmbientSelected(info);
            levelDefaultAmbient = info;
        }

        OnAmbientSet(info);
    }

    protected override void OnHide() {  }

    public void ConfirmSave()
    {
        LevelEditor.OnAmbientSelected(selectedItem.AmbientInfo.id, toggleWeather.isOn, toggleAmbient.isOn);

        if (activePassage.info.type == ActorType.passage)
        {
            // Packs the sound flag and weather index as "<flag>x<index>", where "0" means the
            // ambient toggle is on. For example, toggle on with weather index 3 gives "0x3".
            // Show(EditorActor) parses this same layout.
            string str = toggleAmbient.isOn ? "0" : "1";
            activePassage.SetTextValue(str+"x"+selectorWeather.SelectedIndex.ToString());
        }
    }

    public void SetLevelDefaultAmbient(int id)
    {
        // Looks up ambientData by id and stops at the first match; the two lists have the same
        // length. An unknown id leaves the current default unchanged.
        for (int i = 0; i < allItems.Count; ++i)
        {
            if(id == Game.Defines.worldBank.ambientData[i].id)
            {
                levelDefaultAmbient = Game.Defines.worldBank.ambientData[i];
                allItems[0].Setup(allItems[0].label.text, levelDefaultAmbient.ambientColor, 0);

                break;
            }
        }
    }

    public void Show(EditorLevelSettings targetLevelSettings)
    {
        // Level-default mode hides the toggles' parent and item 0, the entry that otherwise means
        // the level default.
        toggleWeather.transform.parent.gameObject.SetActive(false);
        labelTitle.text = "Default Level Ambient";
        levelSettings = targetLevelSettings;
        activePassage = null;
        allItems[0].gameObject.SetActive(false);

        if (selectedItem)
            selectedItem.Select(false);

        for (int i = 0; i < allItems.Count; ++i)
        {
            if(levelSettings.AmbientId == Game.Defines.worldBank.ambientData[i].id)
            {
                allItems[i].Select(true);
                selectedItem = allItems[i];
                OnAmbientSet(Game.Defines.worldBank.ambientData[i]);
                break;
            }
        }
        Show();
    }

    public void Show(EditorActor passage)
    {
        toggleWeather.transform.parent.gameObject.SetActive(true);
        labelTitle.text = "Ambient on Destination";
        activePassage = passage;
        levelSettings = null;

        allItems[0].gameObject.SetActive(true);

        if (selectedItem)
            selectedItem.Select(false);

        // Passages keep the ambient id in Parameter2, weather-enabled as Parameter3 == 0, and the
        // sound flag plus weather index in Message. Other actors keep all three values in Message.
        if (passage.info.type == ActorType.passage)
        {
            for (int i = 0; i < allItems.Count; ++i)
            {
                if (passage.Parameter2 == Game.Defines.worldBank.ambientData[i].id)
                {
                    allItems[i].Select(true);
                    selectedItem = allItems[i];
                    OnAmbientSet(Game.Defines.worldBank.ambientData[i]);
                    break;
                }
            }

            toggleWeather.isOn = passage.Parameter3 == 0;
            
            if(!string.IsNullOrEmpty(passage.Message))
            {
                // A one-character message carries only the sound flag and leaves the weather
                // selector as it was.
                if (passage.Message.Length == 1)
                {
                    toggleAmbient.isOn = !string.IsNullOrEmpty(passage.Message) && passage.Message[0] == '0';
                }
                else
                {
                    string[] messages = passage.Message.Split("x");

                    toggleAmbient.isOn = messages[0] == "0";

                    int weatherIndex = -1;
                    // int.TryParse sets the result to 0 when parsing fails, so an unreadable
                    // weather part selects index 0 rather than -1.
                    int.TryParse(messages[1], out weatherIndex);
                    selectorWeather.SelectItem(weatherIndex);
                }
            }
        }
        else
        {
            // Messages from other actors use '>' separators. For example, "4>0>1" selects ambient
            // id 4 with weather off and sound on. Here '1' means on, missing parts count as on,
            // and an empty first part means id 0.
            string[] subArray = passage.Message.Split(">");
            int currentAmbientId = subArray[0] != "" ? int.Parse(subArray[0]) : 0;

            for (int i = 0; i < allItems.Count; ++i)
            {
                if (currentAmbientId == Game.Defines.worldBank.ambientData[i].id)
                {
                    allItems[i].Select(true);
                    selectedItem = allItems[i];
                    OnAmbientSet(Game.Defines.worldBank.ambientData[i]);
                    break;
                }
            }
            toggleWeather.isOn = subArray.Length < 2 || subArray[1] == "1";
            toggleAmbient.isOn = subArray.Length < 3 || subArray[2] == "1";
        }
        Show();
    }

    public void OnToggleWeather() {
        if (activePassage.info.type == ActorType.passage) {
            // Weather-enabled is stored inverted: toggle on writes 0.
            activePassage.SetParameter3(toggleWeather.isOn ? 0 : 1);
        }
    }

    public void OnToggleAmbientSound() {
        if (activePassage.info.type == ActorType.passage) {
            activePassage.SetTextValue((toggleAmbient.isOn ? "0" : "1") + "x" + selectorWeather.SelectedIndex.ToString());
        }
    }
}
