/*
 * Writes and restores a game as a text file of eleven lines: thumbnail, header, ambient, level
 * data, music, player, changed saveables, dynamic objects, decals, minimap and consumables.
 * Loading spans frames. _Load opens the shared reader and Load_Step1 reads the header and starts
 * the level load. OnLevelLoaded and Load_Step2 then read the rest in write order and close the
 * reader. Only objects reported through FlagSaveable or RegisterDynamicSaveable are written.
 * Metadata for the auto, quick and ten slot saves is cached for GetLastSave.
 */
using MapEditor;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using static Level;

/// <summary>
/// Per-object save state: an ID, where empty means the object is never recorded, and a flag marking
/// that it is already in the changed list.
/// </summary>
public class Saveable
{
    string id="";
    public string ID => id;

    public bool ValidID => !string.IsNullOrEmpty(ID);

    public void SetID(string saveId) { id = saveId; }

    bool flagged;
    public bool Flagged => flagged;

    public void Flag(bool flag)
    {
        this.flagged = flag;
    }
}

public static class SaveGame
{
    static string quickSaveFile = "quick";
    static string autoSaveFile = "auto";
    static string gameSaveFile = "game";

    /// <summary>
    /// While false, Encode and Decode return lines unchanged. When true, each character is shifted
    /// by encodingOffset plus its index.
    /// </summary>
    static bool encoding = false;

    /// <summary>
    /// Objects whose state must be written. Entries are kept unique by the Saveable flag, not by a
    /// list check.
    /// </summary>
    static List<ISaveable> changedSaveables = new List<ISaveable>();
    public static List<ISaveable> ChangedSaveables { get { return changedSaveables; } }

    /// <summary>
    /// Candidates searched by ID in Load_Step2, so this list must be filled before that step runs.
    /// </summary>
    public static List<ISaveable> allSaveablesOnLoad = new List<ISaveable>();


    static List<IDynamicSaveable> dynamicSaveables = new List<IDynamicSaveable>();
    public static bool saveMadeInTheLevel = false;


    static ushort encodingOffset = 20;

    public class SaveMeta
    {
        public string fileName;
        public string saveName;
        public long saveDate;
        public long gameplayTime;
        public long score;
        public long treasure;
        public Difficulty difficulty;
        public Texture2D thumbnail;
    }

    /// <summary>
    /// Cached metadata for the auto save, the quick save and ten numbered slots, refreshed by _Save
    /// through GetMeta.
    /// </summary>
    public class Meta
    {
        public SaveMeta auto, quick;
        public SaveMeta[] slots = new SaveMeta[10];
    }
    
    static bool loading = false;
    public static bool Loading
    {
        get { return loading; }
    }

    static StreamReader reader = null;
    
    #region "Save"

    static Meta meta = new Meta();

    /// <summary>
    /// Empties the three registries only; flags already set on Saveable objects are left as they
    /// are.
    /// </summary>
    public static void Clear()
    {
        allSaveablesOnLoad.Clear();
        changedSaveables.Clear();
        dynamicSaveables.Clear();
    }

    /// <summary>
    /// Adds each saveable once, because the flag set here blocks repeats. Objects with an empty ID
    /// are never recorded, so _Save never writes them.
    /// </summary>
    public static void FlagSaveable(ISaveable saveable)
    {
        Saveable s = saveable.GetSaveable();
        if (s.Flagged)
            return;
        if (!s.ValidID)
            return;
        s.Flag(true);
        if (s.ID == "90")
        {
            Debug.Log("Dwma");
        }
        changedSaveables.Add(saveable);
    }

    public static void SaveNewGame(int slot)
    {
        _Save(gameSaveFile + slot.ToString());
        Notification.Show("Adventure Recorded...", Notification.Type.message, 1.5f);
    }



    public static void QuickSave()
    {
        _Save(quickSaveFile);
        Notification.Show("Adventure Recorded...", Notification.Type.message, 1.5f);
    }

    /// <summary>
    /// Skipped entirely in time-run mode, so no auto file or auto metadata is written there.
    /// </summary>
    public static void AutoSave()
    {
        if (LiveData.TimeRunMode)
            return;

        _Save(autoSaveFile);
        GameLog.Log("Saving...");

    }
    public static void QuickLoad()
    {
        if (LiveData.CurrentGameType == GameType.studioLevel)
        {
            ZENVOTRO.Achievements.CommitChanges();
        }
        _Load(quickSaveFile);
    }

    static void WriteString(StreamWriter writer, string value)
    {
        writer.WriteLine(Encode(ref value));
    }
    /// <summary>
    /// Example with encoding on: "AB" becomes 'A'+20 then 'B'+21. Decode subtracts the same amounts
    /// per position, so the two calls invert each other.
    /// </summary>
    static string Encode(ref string value)
    {
        if (!encoding)
            return value;

        string scrambledString = "";
        for (int i = 0; i < value.Length; i++)
        {
            scrambledString += (char)(value[i] +encodingOffset+i);
        }
        return scrambledString;
    }
    static string Decode(ref string value)
    {
        if (!encoding)
            return value;

        string unScrambledString = "";
        for (int i = 0; i < value.Length; i++)
        {
            unScrambledString += (char)(value[i] - encodingOffset - i);
        }
        return unScrambledString;
    }
    /// <summary>
    /// Every read goes through Decode so that it mirrors WriteString.
    /// </summary>
    static string ReadNextLine(System.IO.StreamReader reader)
    {
        string result = reader.ReadLine();
        result=Decode(ref result);
        return result;
    }

    /// <summary>
    /// Writes only the position, as whole hundredths joined by colons. Fractions below a hundredth
    /// are truncated toward zero, so x = 1.239 becomes "123".
    /// </summary>
    public static string TransformToSave(Transform transform, bool includeRotation=false)
    {
        string value = "";

        value += ((int)(transform.position.x * 100f)).ToString() + ":" + ((int)(transform.position.y * 100f)).ToString() + ":" + ((int)(transform.position.z * 100f)).ToString();

        return value;
    }



    /// <summary>
    /// Uses the same hundredths packing with a '*' default delimiter, so the result can sit inside
    /// colon- and equals-separated save entries. (1.237, -0.5, 2) becomes "123*-50*200", which
    /// StringToVector3 turns back into (1.23, -0.5, 2).
    /// </summary>
    public static string Vector3ToString(Vector3 vec, string delimiter= "*")
    {
        return ((int)(vec.x * 100f)).ToString() + delimiter + ((int)(vec.y * 100f)).ToString() + delimiter + ((int)(vec.z * 100f)).ToString();

    }
    public static Vector3 StringToVector3(string vec, string delimiter="*")
    {
        string[] vals = vec.Split(delimiter);
        Vector3 convertedVec = new Vector3(System.Int32.Parse(vals[0]) / 100f, System.Int32.Parse(vals[1]) / 100f, System.Int32.Parse(vals[2]) / 100f);
        return convertedVec;

    }

    public static void TransformFromSave(Transform transform, string value)
    {
        string[] values = value.Split(":");
        Vector3 data = Vector3.zero;
        data.x = System.Int32.Parse(values[0]) / 100f;
        data.y = System.Int32.Parse(values[1]) / 100f;
        data.z = System.Int32.Parse(values[2]) / 100f;

        // Optional fields 3 to 5 are whole Euler degrees applied to localRotation. A value with
        // only the three position fields leaves rotation unchanged.
        if (values.Length > 3)
            transform.localRotation = Quaternion.Euler(System.Int32.Parse(values[3]), System.Int32.Parse(values[4]), System.Int32.Parse(values[5]));

        transform.position = data;
    }

    internal static void Load(string saveGameFile)
    {
        _Load(saveGameFile);
    }

    /// <summary>
    /// The order of the WriteString calls defines the file layout. Load_Step1, OnLevelLoaded,
    /// Load_Step2 and GetMeta read lines by position, so any added or moved line must be mirrored
    /// in all of them.
    /// </summary>
    static void _Save(string fileName)
    {
        string screenShotPath = GamePaths.PathSaves+fileName + ".png";


        Texture2D tex = new Texture2D(640, 400);

        var rTexture = Game.Defines.thumbnailTexture;
        RenderTexture.active = rTexture;
        tex.ReadPixels(new Rect(0, 0, rTexture.width, rTexture.height), 0, 0);
        tex.Apply();

        byte[] bytes = tex.EncodeToPNG();
        Object.Destroy(tex);

        File.WriteAllBytes(screenShotPath, bytes); ;


        var rawTex = tex.GetRawTextureData();

        StreamWriter writer = new StreamWriter(GamePaths.PathSaves + fileName + ".sav");

        //write thumbnail Texture
        string line = System.Convert.ToBase64String(rawTex);
        WriteString(writer, line);

        string gameSelection;

        int saveFormat = 1;

       

        // Header fields 0 to 9 are: format, level name, game type, difficulty, score, save time as
        // DateTime binary, profile playtime in hundredths, level gameplay time in hundredths,
        // treasure and spells.
        gameSelection = (saveFormat).ToString() + ":"+ LiveData.saveGameLevelName+":" +
            ((int)LiveData.CurrentGameType).ToString() + ":" +
            ((int)LiveData.CurrentDifficulty).ToString();

        gameSelection += ":" + ((int)Level.Player1.Score).ToString() + ":" + System.DateTime.Now.ToBinary().ToString() + ":" + ((int)(GameProfile.Active.playtime * 100f)).ToString() + ":" + ((int)(Level.GameplayTime * 100f)).ToString() + ":" + Level.TreasureCollected.ToString() + ":" + Level.Player1.GetKnownSpellsSaveString();


        // Studio games add episode and level ids at fields 10 and 11, then four empty fields (16
        // fields in all). Other games leave 10 and 11 empty and put directory, map file and custom
        // level type at 12 to 14 (15 fields). Both exceed the 14 fields GetMeta requires.
        if (LiveData.CurrentGameType == GameType.studioLevel)
        {
            gameSelection += ":" + LiveData.ActiveEpisodeId.ToString() + ":" + LiveData.ActiveLevelId.ToString()+"::::";
        }
        else
        {
            //adventure selected can be known locally or through mod.io

            gameSelection += ":::"+LiveData.AdventureSelected.directoryName + ":" + LiveData.LevelFileNameToLoad + ":" + ((int)LiveData.CustomLevelType).ToString();        }


        WriteString(writer, gameSelection);


        //ambient, weather, soundFade
        int ambientId = -1;
        if (AmbientData.Current)
            ambientId = AmbientData.Current.id;

        // Ambient id is -1 when no ambient is active. The two flags are inverted: "0" means
        // ambient sound or weather is on and "1" that it is off, which is how OnLevelLoaded reads
        // them.
        gameSelection = (ambientId).ToString() + 
            ":" + (SoundPlayer.IsAmbient?"0":"1") + 
            ":"+(WeatherManager.IsWeatherOn?"0":"1")+
            ":"+((int)WeatherManager.Current).ToString();

        WriteString(writer, gameSelection);

        //save main level data
        gameSelection = Level.GetSaveData();
        WriteString(writer, gameSelection);

        int musicTime = (int)(MusicPlayer.CurrentTrackTime() * 100f);

        // The music line is "0" while the intro plays, otherwise "1:" plus the track time in
        // hundredths; 12.345 s is written as "1:1234".
        gameSelection = MusicPlayer.IntroPlaying ? "0" : ("1:" + musicTime.ToString());
        WriteString(writer, gameSelection);

        //player stuff
        gameSelection = Level.Player1.Save_GetSaveString();
        WriteString(writer, gameSelection);


        //save changed saveable objects
        gameSelection = "";
        // Entries are joined with ':' and each is split on '=' when loaded, so a SaveObject string
        // must contain no colon.
        for (int i = 0; i < changedSaveables.Count; i++)
        {
            ISaveable saveable = changedSaveables[i];
            gameSelection += saveable.SaveObject();
            if (i < changedSaveables.Count - 1)
                gameSelection +=":";
        }
        WriteString(writer, gameSelection);

        //save dynamic objects
        gameSelection = "";
        // Objects that return an empty string are left out of the line.
        for(int i = 0; i < dynamicSaveables.Count; i++)
        {
            IDynamicSaveable saveable = dynamicSaveables[i];
            if (!string.IsNullOrEmpty(saveable.SaveObject_Dynamic()))
            {
                gameSelection += saveable.SaveObject_Dynamic();
                if (i < dynamicSaveables.Count - 1)
                    gameSelection += ":";
            }

        }
        WriteString(writer, gameSelection);

        //decals

        gameSelection = DecalManager.SaveGame_Save();
        WriteString(writer, gameSelection);

        //minimap hud

        gameSelection = Minimap.GetSaveString();
        WriteString(writer, gameSelection);

        gameSelection = Level.Player1.consumableInterface.Save();
        WriteString(writer, gameSelection);

        writer.Close();



        // Refreshes the cached metadata by re-reading the file just written. Slot files are named
        // "game" plus the slot, and only character 4, the slot's first digit, is parsed. So
        // "game3" updates slots[3], which matches the ten slots for 0 to 9.
        if (fileName == "auto")
        {
            //  auto
            meta.auto = GetMeta(fileName, meta.auto);
        }
        else if (fileName == "quick")
        {
            meta.quick = GetMeta(fileName, meta.quick);
        }
        else
        {   //game slots
            int slot = System.Int32.Parse(fileName[4].ToString());
            meta.slots[slot] = GetMeta(fileName, meta.slots[slot]);
        }

        // Set after every completed save; nothing in this class resets it, including Clear.
        saveMadeInTheLevel = true;
    }

    /// <summary>
    /// Music position to restore after a load, in seconds; -1 makes UpdateMusicTime do nothing.
    /// </summary>
    static float _musicTime = -1;
    static bool _musicIntro = true;
    /// <summary>
    /// Sets loading and opens the shared reader, which stays open across frames until Load_Step2
    /// closes it. Load_Step1 then consumes the first two lines.
    /// </summary>
    static private void _Load(string fileName)
    {
        loading = true;
        reader = new StreamReader(GamePaths.PathSaves + fileName + ".sav");

        Load_Step1();
    }

    public static void RefreshMetaData()
    {

    }


    internal static void LevelFullyLoaded()
    {
        //IMPORTANT - LEVEL LOADED ALREADY BUT ALL THE SCRIPTS WILL START NEXT FRAME
        //WE'RE NO LONGER IN LOADING MODE ONCE EVERYTHING IS READY
        loading = false;
    }
    #region "metadat"

    /// <summary>
    /// Picks the newest saveDate across the slots, then auto, then quick. Comparisons are strict,
    /// so on equal dates the earlier candidate wins: a slot beats auto, and auto beats quick.
    /// Returns null when nothing is cached.
    /// </summary>
    public static SaveMeta GetLastSave()
    {
        SaveMeta recordedSave = null;
        for (int i = 0; i < meta.slots.Length; i++)
        {
            if (meta.slots[i] != null)
            {
                if(recordedSave == null)
                {
                    recordedSave = meta.slots[i];
                }else if(recordedSave.saveDate < meta.slots[i].saveDate)
                {
                    recordedSave = meta.slots[i];
                }
            }
        }

        if(meta.auto != null)
        {
            if(recordedSave == null || recordedSave.saveDate < meta.auto.saveDate)
            {
                recordedSave = meta.auto;
            }
        }

        if(meta.quick != null)
        {
            if (recordedSave == null || recordedSave.saveDate < meta.quick.saveDate)
            {
                recordedSave = meta.quick;
            }
        }


        return recordedSave;
    }

    /// <summary>
    /// Reuses the passed object, creating one only when it is null. Returns null for a missing
    /// file, a header under 14 fields, or any parse error, which is logged. It assigns and closes
    /// the static reader shared with the loading steps, so it should not run while a load is in
    /// progress.
    /// </summary>
    public static SaveMeta GetMeta(string fileName, SaveMeta meta)
    {
        string fileFullPath = GamePaths.PathSaves+fileName + ".sav";


        if (!File.Exists(fileFullPath))
            return null;
        try
        {
            reader = new StreamReader(fileFullPath);

            if (meta == null)
                meta = new SaveMeta();

            string line;
            //thumbnail line
            line = ReadNextLine(reader);


            string[] values = ReadNextLine(reader).Split(":");

            if (values.Length < 14)
                return null;


            //set up thumbnail
            byte[] bytes = System.Convert.FromBase64String(line);
            if (meta.thumbnail == null)
                meta.thumbnail = new Texture2D(640, 400);
            // Thumbnail bytes that don't fit the texture are only logged, and the rest of the
            // metadata still loads.
            try
            {
                meta.thumbnail.LoadRawTextureData(bytes);
                meta.thumbnail.Apply();
            }
            catch
            {
                Debug.Log("Invalid thumbnail data");
            }

            meta.fileName = fileName;

            //load game mode..
            line = ReadNextLine(reader);

            int saveFormat = System.Int32.Parse(values[0]);
            meta.saveName = values[1];
            meta.difficulty = (Difficulty)System.Int32.Parse(values[3]);

            meta.score = System.Int32.Parse(values[4]);
            meta.saveDate = long.Parse(values[5]);
            // Total time adds profile playtime and level gameplay time, both kept in hundredths.
            meta.gameplayTime = long.Parse(values[6]) + long.Parse(values[7]);
            meta.treasure = long.Parse(values[8]);


            return meta;
        }
        catch (System.Exception e)
        {
            Debug.Log("Save file error (" + fileName + ") ERROR:"+e.Message);
        }
        finally
        {
            reader.Close();
        }
        return null;

    }

    #endregion

    static uint scoreToSet = 0;
    static double gameplayTimeToSet = 0;
    static uint treasureToSet = 0;
    static string spellsToLeaern = "";


    /// <summary>
    /// Reads the thumbnail line only to skip it, then applies difficulty, score and timing from the
    /// header. Score, time, treasure and spells are also held in statics so OnLevelLoaded can apply
    /// them again once the level exists.
    /// </summary>
    private static void Load_Step1()
    {
        LiveData.travelingFromPreviousLevel = false;
        LiveData.selectedWeaponOnPreviousLevel = WeaponType.mace;

        string line;
        line = ReadNextLine(reader);
        //thumbnail

        line = ReadNextLine(reader);
        string[] values = line.Split(":");


        int gameType = System.Int32.Parse(values[2]);

        LiveData.SetDifficulty((Difficulty)System.Int32.Parse(values[3]));
        scoreToSet = System.UInt32.Parse(values[4]);
        Level.Player1.SetScore(scoreToSet);

        // A field 7 value of "4250" restores 42.5 seconds of gameplay time.
        gameplayTimeToSet = double.Parse(values[7]) / 100f;

        Level.SetGameplayTime(gameplayTimeToSet);
        GameProfile.Active.playtime = double.Parse(values[6]) / 100d;

        treasureToSet = uint.Parse(values[8]);
        spellsToLeaern = values[9];
        // Game type 1 loads by episode and level ids. Any other value finds the adventure by its
        // directory in field 12, through mod.io or local content, and loads the map file in field
        // 13.
        if (gameType == 1)
        {

            GameUtil.LoadGame_Main(System.Int32.Parse(values[10]), System.Int32.Parse(values[11]));
        }
        else
        {

            CustomLevelType type = (CustomLevelType)int.Parse(values[14]);

            string path = "";

            {
                if (type == CustomLevelType.modIo)
                {
                    AdventureMeta meta = UserContentData.GetModIoMod_FromDirectoryNamme(values[12]);
                    // An unknown directory returns without starting a level load.
                    if (meta == null)
                        return;

                    LiveData.SelectAdventure(meta);

                    path = meta.path + "/";
                }
                else
                {
                    AdventureMeta meta = UserContentData.GetModLocal_FromDirectoryNamme(values[12]);
                    if (meta == null)
                        return;

                    LiveData.SelectAdventure(meta);
                    path = meta.path + "/";

                    // Local map names get a .map extension when the saved name lacks one.
                    if (!values[13].Contains(".map"))
                        values[13] += ".map";
                }

            }
            GameUtil.LoadGame_Custom(values[13], path + values[13], type);
        }
    }
    public static void OnLevelLoaded()
    {
        //default will be -1, to ensure after the  music has been loaded (restartandplay + 1 frame delay)
        //this will set the exact playhead
        _musicTime = -1;
        // Outside a save load, nothing more is read.
        if (!loading)
            return;

        // Values held since Load_Step1 are applied now that the level exists; the score goes to
        // both the player and the HUD.
        Level.SetTresureCollected(treasureToSet);
        Level.Player1.SetScore(scoreToSet);
        Level.Player1.hud.SetScoreValue(scoreToSet);
        Level.SetGameplayTime(gameplayTimeToSet);

        Level.Player1.LearnSpellsFromSaveString(spellsToLeaern);

        string line;
        string[] values;

        line = ReadNextLine(reader);

        // A missing ambient line ends the load here, before Load_Step2 runs.
        if (line == null)
            return;

        values = line.Split(":");
        // The ambient record is applied immediately and also handed to the player's transitioner.
        // "1" in field 2 disables weather, and "1" in field 1 fades ambient sound out.
        if(values[0] != "-")
        {
            AmbientData data  = Game.Defines.worldBank.GetAmbientData(int.Parse(values[0]));
            data.Use();

            //weather line
            if ( values[2] == "1")
                WeatherManager.ShowWeather(false);

            if (values[1]  == "1")
                SoundPlayer.FadeAmbient(false, true);

            

            TransitionData tData = new TransitionData();
            tData.ambientData = data;
            tData.disableWeather = values[2] == "1";
            tData.disableAmbientSound = values[1] == "1";

            Level.Player1.transitioner.SetData(tData);

            // The weather type field is optional; an unparsable value leaves type 0.
            if (values.Length > 3)
            {
                int weatherType = 0;
                int.TryParse(values[3], out weatherType);
                WeatherManager.SetMainWeather((WeatherType)weatherType);
            }

        }
  
        line = ReadNextLine(reader);
        values = line.Split(":");

        Level.FromSaveData(ref values);
        
        line = ReadNextLine(reader);
        values = line.Split(":");

        // "1:1234" restores 12.34 s with the intro off, while a bare "0" gives time 0 with the
        // intro on. The time is applied later by UpdateMusicTime.
        _musicTime = values.Length <= 1 ? 0 : System.Int32.Parse(values[1]) / 100f;
        _musicIntro = values[0] == "0";
        Load_Step2();
    }
    public static void UpdateMusicTime()
    {
        // _musicTime is not cleared after use, so every call after a load seeks to the same
        // position until the next OnLevelLoaded resets it to -1.
        if (_musicTime < 0f)
        {
            return;
        }
        MusicPlayer.SetCurrentTrackTime(_musicTime);
    }

    /// <summary>
    /// Reads the remaining five lines in save order, then closes the reader and notifies the level.
    /// </summary>
    private static void Load_Step2()
    {
        string line = ReadNextLine(reader);

        Level.Player1.Load_FromString(line);

        //containers
        line = ReadNextLine(reader);
        string[] iveObj = line.Split(":");

        // Parsing stops at the first empty entry, so an empty line yields nothing. Matched objects
        // are re-added and flagged, so a later save writes them again and FlagSaveable skips them.
        // Unmatched IDs are dropped.
        for (int i = 0; i < iveObj.Length; i++)
        {
            string[] vals = iveObj[i].Split("=");
            if(string.IsNullOrEmpty(vals[0]))
            {
                break;
            }
            if (vals.Length > 0)
            {
                string Id = vals[0];

                ISaveable containerType = allSaveablesOnLoad.Find((x) => {
                    return x.GetSaveable().ID == Id;
                    });

                if (containerType != null)
                {
                    changedSaveables.Add(containerType);

                    containerType.GetSaveable().Flag(true);

                    if (containerType != null)
                    {
                        containerType.LoadObject(ref vals);
                    }
                }
            }
        }

        //dynamic objects
        line = ReadNextLine(reader);
        string[] dynamicObj = line.Split(":");

        // The first field of each entry selects the DynamicType handled in SpawnDynamicObject.
        for (int i = 0; i < dynamicObj.Length; i++)
        {
            string[] vals = dynamicObj[i].Split("=");
            if (string.IsNullOrEmpty(vals[0]))
            {
                break;
            }
            if (vals.Length > 0)
            {
                SpawnDynamicObject(ref vals);
            }
        }

        //decals

        line = ReadNextLine(reader);
        DecalManager.SaveGame_LoadDecals(line);


        line = ReadNextLine(reader);
        Minimap.RevealFromSaveString(line);

        line = ReadNextLine(reader);
        Level.Player1.consumableInterface.Load(line);




        reader.Close();

        Level.OnGameLoad();


        Notification.Show("Adventure Restored", Notification.Type.message, 1.5f);
    }

    #endregion

    /// <summary>
    /// Duplicate registrations are ignored, and unregistering an absent object does nothing.
    /// </summary>
    public static void RegisterDynamicSaveable(IDynamicSaveable saveable)
    {
        if (!dynamicSaveables.Contains(saveable))
        {
            dynamicSaveables.Add(saveable);
        }
    }
    public static void UnregisterDynamicSaveable(IDynamicSaveable saveable)
    {
        dynamicSaveables.Remove(saveable);
    }

    /// <summary>
    /// Member values are written to save files as numbers, so reordering members changes how
    /// existing saves load.
    /// </summary>
    public enum DynamicType
    {
        projectile,
        pickup,
        enemy,
        scorchlashOrb,
        boulder
    }

    /// <summary>
    /// Field 0 is the type. For projectiles and orbs, field 1 is a world-bank key and field 2 a
    /// '*'-delimited position; pickups and enemies use field 1 as an entity id. Projectiles come
    /// from the object pool, while the other types are instantiated fresh.
    /// </summary>
    static void SpawnDynamicObject(ref string[] val)
    {
        DynamicType type = (DynamicType)System.Int32.Parse(val[0]);

        if (type == DynamicType.projectile)
        {
            GameObject go= ObjectsPool.GetPooledObject(Game.Defines.worldBank.GetSaveable(val[1]), StringToVector3(val[2]));
            Projectile projectile = go.GetComponent<Projectile>();
            projectile.LoadObject_Dynamic(ref val);
        }
        else if (type == DynamicType.pickup)
        {
            GameObject go = GameObject.Instantiate(Game.Defines.entitiesBank.GetPickupFromTypeId(int.Parse(val[1])).prefab, LevelLoader.ContainerPickups);

            Pickup pickup = go.GetComponent<Pickup>();
            pickup.LoadObject_Dynamic(ref val);
        }
        else if (type == DynamicType.enemy)
        {
            GameObject go = GameObject.Instantiate(Game.Defines.entitiesBank.GetCreatureFromInfo(int.Parse(val[1])).prefab, LevelLoader.ContainerEnemies);
            Creature creature = go.GetComponent<Creature>();

            // The creature receives only the fields after the type and the id.
            string[] dVals = new string[val.Length-2];
            System.Array.Copy(val, 2, dVals, 0, dVals.Length);

            creature.SetDynamicLoadString(dVals);
        }
        else if (type == DynamicType.scorchlashOrb)
        {
            GameObject go = GameObject.Instantiate(Game.Defines.worldBank.GetSaveable(val[1]), StringToVector3(val[2]), Quaternion.identity);
            ScorchlashOrb orb = go.GetComponent<ScorchlashOrb>();
            orb.LoadObject_Dynamic(ref val);
        }else if (type == DynamicType.boulder)
        {
            // No position is passed here; the boulder's own load data holds it.
            GameObject go = GameObject.Instantiate(Game.Defines.worldBank.GetSaveable( val[1]));
            //boulders postion is saved inside
            Boulder boulder = go.GetComponent<Boulder>();
            boulder.LoadObject_Dynamic(ref val);
        }
    }

}
