/*
 * Settings window for the level header. It covers name, author, description, par time, skybox,
 * weather, music, ambient sound, level type and sub type, plus an ambient chosen in an
 * EditorAmbientSetter that reports back through OnAmbientSelected. RefreshValues fills the
 * selector bars from Game's resource banks, and both OnStart and SetSettings call it when the
 * weather selector is still empty. SetSettings copies a MapHeader into the controls, turning
 * stored ids into selector indices. GetSettings writes the controls' values back into a header.
 */
using static Game;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MapEditor;

public class EditorLevelSettings : Window
{
    [Header("Settings References")]
    [SerializeField]
    private TMP_InputField labelLevelName;
    [SerializeField]
    private TMP_InputField labelAuthor;
    [SerializeField]
    private TMP_InputField labelDescription;
    [SerializeField]
    private TMP_InputField labelParTime;
    [SerializeField]
    private TextMeshProUGUI labelAmbient;


    [SerializeField]
    private EditorSelectorBar selectorSkybox;
    [SerializeField]
    private EditorSelectorBar selectorWeather;
    [SerializeField]
    private EditorSelectorBar selectorMusic;
    [SerializeField]
    private EditorSelectorBar selectorAmbientSound;
    [SerializeField]
    private EditorSelectorBar selectorLevelType;
    [SerializeField]
    private EditorSelectorBar selectorLevelSubType;
    
    [SerializeField]
    private RawImage imageSkybox;
    
    [Header("Other references")]
    [SerializeField]
    private EditorAmbientSetter ambientSetter;

    /// <summary>
    /// Stays 0 until OnAmbientSelected runs.
    /// </summary>
    private int ambientId = 0;

    public int AmbientId { get { return ambientId; } }
    public string LevelName
    {
        get { return labelLevelName.text; }
    }

    public int LevelTypeVal { get { return selectorLevelType.NumericalValue; } }
    public int LevelSubTypeVal { get { return selectorLevelSubType.NumericalValue; } }

    protected override void OnStart()
    {
        // An empty weather selector marks the lists as not yet filled.
        if(selectorWeather.ValuesCount == 0)
        {
            RefreshValues();
        }

        // Each selector gets its listener, is refreshed, and then has its handler called once, so
        // the preview shows the first selection even if no change event fires.
        selectorSkybox.AddOnSelectionChangeListener(delegate { OnSkyboxDataChanged(); });
        selectorSkybox.Refresh();
        OnSkyboxDataChanged();

        selectorMusic.AddOnSelectionChangeListener(delegate { OnMusicDataChanged(); });
        selectorMusic.Refresh();
        OnMusicDataChanged();

        selectorAmbientSound.AddOnSelectionChangeListener(delegate { OnAmbientSoundDataChanged(); });
        selectorAmbientSound.Refresh();
        OnAmbientSoundDataChanged();

        // The sub type selector starts hidden, but GetSettings still writes its value.
        selectorLevelSubType.gameObject.SetActive(false);
    }

    private void RefreshValues()
    {
        //RESOURCE VALUES
        //Skybox
        foreach(SkyboxData data in Game.Defines.worldBank.skyboxData)
        {
            // Unavailable skyboxes are left out, so a selector index need not match a position in
            // skyboxData.
            if (!data.available) continue;

            selectorSkybox.AddValue(data.displayName, data.id);
        }

        //Music
        foreach(MusicInfo data in Sounds.musicLibrary)
        {
            selectorMusic.AddValue(data.displayName, data.id);
        }

        //Ambient sound
        foreach(AmbientSoundData data in Sounds.ambientSound)
        {
            selectorAmbientSound.AddValue(data.displayName, data.id);
        }

        //Weather color
        for(int i = 0; i < 11; i++)
        {
            WeatherInfo.WeatherDefine def = Defines.weatherInfo.GetWeather((WeatherType)i);

            if (def == null)
                continue;

            selectorWeather.AddValue(def.DisplayName, i);
        }

        //Level type
        for (int i = 0; i < 4; i++)
        {
            // Entries show the enum names and store the enum numbers, 0 to 3 for type and 0 to 1
            // for sub type.
            selectorLevelType.AddValue(((LevelType)i).ToString(), i);
        }

        //Level sub type
        for(int i = 0; i < 2; i++)
        {
            selectorLevelSubType.AddValue(((LevelSubType)i).ToString(), i);
        }

        // Only these three get a default selection here; skybox, music and ambient sound are
        // selected by OnStart, Clear or SetSettings.
        selectorWeather.SelectItem(0);
        selectorLevelType.SelectItem(0);
        selectorLevelSubType.SelectItem(0);
    }

    protected override void OnHide()
    {
        LevelEditor.UpdateLevelName();
    }

    public void Clear()
    {
        // Clear resets the text fields, skybox, music and ambient to defaults, with a par time of
        // "120" and the first ambientData entry. Weather, ambient sound and level types are left
        // as they are.
        labelAuthor.text = "Builder";
        labelLevelName.text = "Unnamed";
        labelDescription.text = "";
        labelParTime.text = "120";
        selectorSkybox.SelectItem(0);
        selectorMusic.SelectItem(0);
        OnAmbientSelected(Defines.worldBank.ambientData[0]);
    }

    private void OnSkyboxDataChanged()
    {
        SkyboxData data = Game.Defines.worldBank.GetSkyboxData(selectorSkybox.NumericalValue);
        imageSkybox.texture = data.skyboxPreview;
    }

    private void OnMusicDataChanged()
    {

    }

    private void OnAmbientSoundDataChanged()
    {

    }

    public void OnAmbientSelected(AmbientData ambient)
    {
        ambientId = ambient.id;
        labelAmbient.text = ambient.displayName;
    }

    public void OnAmbientSelectButtonClicked()
    {
        ambientSetter.Show(this);
    }

    public void SetSettings(LevelEditorDefines.MapHeader header)
    {
        if (selectorWeather.ValuesCount == 0)
        {
            RefreshValues();
        }

        labelLevelName.text = header.title;
        labelAuthor.text = header.author;
        labelDescription.text = header.description;
        labelParTime.text = header.parTime.ToString();

        // An unknown music or skybox id falls back to the first entry.
        int musicIndex = Sounds.GetMusicIndexFromId(header.musicId);
        if (musicIndex < 0)
            musicIndex = 0;

        int skyboxIndex = Game.Defines.worldBank.GetSkyboxDataIndex(header.skyboxId);
        if (skyboxIndex < 0)
            skyboxIndex = 0;

        int ambSndIndex = Game.Sounds.GetAmbientSoundIndexFromId(header.ambSnd);

        selectorMusic.SelectItem(musicIndex);
        selectorAmbientSound.SelectItem(ambSndIndex);
        selectorSkybox.SelectItem(skyboxIndex);

        // The weather id is used directly as a selector index, with negative values raised to 0.
        selectorWeather.SelectItem(Mathf.Max(header.weatherId, 0));
        selectorLevelType.SelectItem(header.levelType);
        selectorLevelSubType.SelectItem(header.levelSubType);

        AmbientData ambData = Defines.worldBank.GetAmbientData(header.ambientId);
        OnAmbientSelected(ambData);
    }

    /// <summary>
    /// Writes into the given header instead of returning a new one.
    /// </summary>
    public void GetSettings(LevelEditorDefines.MapHeader header)
    {
        header.title = labelLevelName.text;
        header.author = labelAuthor.text;
        header.description = labelDescription.text;
        header.musicId = selectorMusic.NumericalValue;
        header.ambientId = ambientId;
        header.skyboxId = selectorSkybox.NumericalValue;
        header.weatherId = selectorWeather.NumericalValue;
        header.ambSnd = selectorAmbientSound.NumericalValue;
        // If the par time text is not an integer, such as "abc", the header keeps its previous
        // parTime.
        int parTime;
        if (int.TryParse(labelParTime.text, out parTime))
            header.parTime = parTime;

        // Type values 0 to 3 and sub type values 0 to 1 fit in a byte unchanged.
        header.levelType = (byte)selectorLevelType.NumericalValue;
        header.levelSubType = (byte)selectorLevelSubType.NumericalValue;
    }
}
