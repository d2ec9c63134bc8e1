/*
 * Static gameplay helpers: difficulty scaling of score, health and damage; level loading through
 * LiveData and GameStateManager; random positions and directions; time and score text; a
 * pipe-delimited save serializer; gore rolls; projectile spawning; tileset loading; area damage;
 * and a light map edited on the CPU. Difficulty helpers index Game.Defines.difficultyInfo with
 * LiveData.CurrentDifficulty. The state kept between calls is the shared saveHelper, the
 * floatValues buffer refreshed by Update, and Game.Defines.lightTexture. SetLightTexture,
 * RemoveLightTexture and ClearLightTexture edit that texture in place and upload it with Apply.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;

public static class GameUtil
{
    internal static uint RecalculateScoreFromDifficulty(uint amount)
    {
        // Multiplies by the difficulty's scoreFactor and rounds up, so a factor of 1.5 turns 101
        // into 152 (151.5 rounded up).
        return (uint) Mathf.CeilToInt(Game.Defines.difficultyInfo[(int) LiveData.CurrentDifficulty].scoreFactor * amount);
    }

    internal static void RestartScene()
    {
        // Gameplay shaders are cleared before the state restarts.
        Game.ClearGameplayShaders();
        GameStateManager.RestartState();
    }

    public static void LoadGame_Main(int episodeId, int levelId)
    {
        // The level selection is stored in LiveData before the state change is requested, so the
        // game state that loads sees the chosen episode and level.
        LiveData.SetOfficialLevel(episodeId, levelId);
        GameStateManager.LoadGameState(GameState.Type.game, false);
    }

    public static void LoadGame_Shop(int episodeId, int levelIdAfterShop)
    {
        // The level id stored is the one that follows the shop, while the state loaded is the shop
        // itself.
        LiveData.SetOfficialLevel(episodeId, levelIdAfterShop);
        GameStateManager.LoadGameState(GameState.Type.shop, false);
    }

    public static void LoadGame_Editor(string fileName)
    {
        // Editor levels are recorded as a game type plus file name and then loaded through the
        // same game state as official levels.
        LiveData.SetGameType(GameType.editorLevel, fileName);
        GameStateManager.LoadGameState(GameState.Type.game, false);
    }

    public static void LoadGame_Custom(string levelFileName, string mapPath, CustomLevelType levelType)
    {    	
        LiveData.SetCustomLevel(levelFileName, mapPath, levelType);
        GameStateManager.LoadGameState(GameState.Type.game, false);
    }

    public static float GetDistanceToPlayer(int playreId, Vector3 position)
    {
        return (Level.GetPlayer(0).transform.position - position).magnitude;
    }

    public static Vector3 RandomPositionInRangeWithMinLimit(Vector3 center, float offsetX, float offsetY, float min)
    {
        // Each axis is drawn on its own and pushed out to at least min from the center. With
        // offsetX 5 and min 2, a roll of -0.5 becomes -2. Mathf.Sign returns 1 for 0, so an exact
        // zero becomes +min. If min exceeds the offset, the result lands outside the offset range.
        float x = Random.Range(-offsetX, offsetX);
        if (Mathf.Abs(x) < min)
        {
            x = min * Mathf.Sign(x);
        }
        float z = Random.Range(-offsetY, offsetY);
        if (Mathf.Abs(z) < min)
        {
            z = min * Mathf.Sign(z);
        }
        return center + new Vector3(x, 0, z);
    }

    public static Vector3 RandomPositionInRange(Vector3 center, float offsetX, float offsetY)
    {
        // Only X and Z are randomized; the result keeps the center's height.
        return center + new Vector3(Random.Range(-offsetX, offsetX), 0, Random.Range(-offsetY, offsetY));
    }

    public static Vector3 RandomPositionInRange(Vector3 center, float offsetX, float offsetY, float offsetZ)
    {
        return center + new Vector3(Random.Range(-offsetX, offsetX), Random.Range(-offsetY, offsetY), Random.Range(-offsetZ, offsetZ));
    }

    public static Vector3 DirectionToPlayer(Vector3 from)
    {
        // Both heights are zeroed, so the direction is horizontal only. If the two points share X
        // and Z, normalizing the zero vector yields a zero vector.
        Vector3 to = Level.Player1.transform.position;
        to.y = 0;
        from.y = 0;
        return (to - from).normalized;
    }

    // Direction Util

    public static Vector3 RandomDirecton()
    {
        // Samples a square and then normalizes it, so diagonal directions come up more often than
        // a uniform angle would give.
        return new Vector3(Random.Range(-1.0f, 1.0f), 0, Random.Range(-1.0f, 1.0f)).normalized;
    }

    public static Vector3 RandomDirecton3D()
    {
        return new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f)).normalized;
    }

    public static Vector3 RandomDirecton3D_MultipleChecks(Vector3 origin, float distance = 5)
    {
        List<Vector3> positionsChecking = new List<Vector3>();

        // Casts six random rays and records how far each travels before hitting solid collision,
        // capped at distance. Vertical spread is limited to ±0.5 before normalizing, which keeps
        // the rays closer to horizontal.
        for(int i = 0; i < 6; ++i)
        {
            Vector3 checkDirection = new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-.5f, .5f), Random.Range(-1.0f, 1.0f)).normalized;
            RaycastHit hit;

            if (Physics.Raycast(origin, checkDirection.normalized, out hit, distance, Game.Defines.layers.solidCollision))
            {
                // The stored vector's length is the clear distance along that ray, which is what
                // the selection below compares.
                positionsChecking.Add(checkDirection * hit.distance);
            }
            else
            {
                positionsChecking.Add(checkDirection * distance);
            }
        }

        if (positionsChecking.Count == 0)
        {
            return RandomDirecton3D();
        }

        int idx = 0;
        if (positionsChecking.Count == 1)
        {
            return positionsChecking[0].normalized;
        }
        // Keeps the ray with the longest clear distance; on a tie the earlier ray wins because
        // only a strictly greater length replaces it.
        for (int i = 1; i < positionsChecking.Count; ++i)
        {
            if (positionsChecking[i].magnitude > positionsChecking[idx].magnitude)
            {
                idx = i;
            }
        }
        return positionsChecking[idx].normalized;
    }

    public static int GetAdjustedDamage(int baseDamage)
    {
        // The critical curve is sampled at a random point in [0,1] and scales the base damage,
        // rounded up; a curve value of 1.5 turns 10 into 15.
        return Mathf.CeilToInt(Game.Defines.criticalDamageCurve.Evaluate(Random.value) * baseDamage);
    }

    internal static string FormatScore(uint v)
    {        
        // Inserts '.' as a thousands separator working from the right: 999 stays "999", 12345
        // becomes "12.345", 1234567 becomes "1.234.567". The millions dot goes in first so the
        // later index from the end still points at the right place.
        string s = v.ToString();
        if(s.Length < 4)
        {
            return s;
        }
        if(s.Length >= 7)
        {
            s = s.Insert(s.Length - 6, ".");
        }
        s = s.Insert(s.Length - 3, ".");
        return s;       
    }

    public static Vector3 RightVector(Vector3 forward)
    {
        // Swaps the horizontal components to rotate in the XZ plane and drops Y: forward (0,0,1)
        // gives (1,0,0).
        Vector3 right = Vector3.zero;
        right.x = forward.z;
        right.z = -forward.x;
        return right;
    }

    public static Vector3 UpVector(Vector3 forward)
    {
        Vector3 up = Vector3.Cross(RightVector(forward), forward);
        return up;
    }

    internal static bool ConsoleOpened()
    {
        return DeveloperConsole.DeveloperConsoleBehaviour.Visible;
    }

    public static Vector2 RightVector(Vector2 forward)
    {
        // Same rotation in 2D: (0,1) gives (1,0).
        Vector2 right = Vector2.zero;
        right.x = forward.y;
        right.y = -forward.x;
        return right;
    }

    internal static Vector3 RoundToGroundPosition(Vector3 position)
    {
        // Only the height is rounded, to the nearest whole unit (2.6 becomes 3); X and Z are
        // untouched.
        position.y = Mathf.Round(position.y);
        return position;
    }

    public static RaycastHit Raycast(Vector3 origin, Vector3 direction, float distance, LayerMask layerMask)
    {
        RaycastHit rch;
        // The hit flag is discarded; on a miss the returned struct has a null collider, so callers
        // test that instead.
        Physics.Raycast(origin, direction, out rch, distance, (int)layerMask);
        return rch;
    }

    public static void Blink(Color blinkColor, bool constantColor = false)
    {
        // Always drives the fader of player 0.
        Level.GetPlayer(0).GetFader().Blink(blinkColor, constantColor);
    }

    public static string FormatTime(double time)
    {
        // Rounds to whole seconds before splitting. 125.6 becomes 126 and prints "02:06". Minutes
        // are not wrapped into hours, so 3725 prints "62:05".
        int intTime = Mathf.RoundToInt((float)time);
        int minutes = intTime / 60;
        int seconds = intTime % 60;
        string txt = minutes.ToString("00");
        txt += ":";
        txt += seconds.ToString("00");
        return txt;
    }

    internal static float GetDifficultyEnemyMoveSpeedFactor()
    {
        return Game.Defines.difficultyInfo[(int)LiveData.CurrentDifficulty].enemyMoveSpeedFactor;
    }

    public static string FormatTimeDetailed(uint timeInMiliseconds, bool alphaDetail = false)
    {
        // The input is divided by 100 first, so its last two digits are treated as hundredths of a
        // second. 372545 gives 45 hundredths, then 3725 s, which is 5 s, 2 min and 1 h, and prints
        // "01:02:05.45".
        uint miliseconds = timeInMiliseconds % 100;
        timeInMiliseconds /= 100;
        uint seconds = timeInMiliseconds % 60;
        timeInMiliseconds /= 60;
        uint minutes = timeInMiliseconds % 60;
        timeInMiliseconds /= 60;
        uint hours = (timeInMiliseconds);


        string txt = hours.ToString("00");
        txt += ":";
        txt += minutes.ToString("00");
        txt += ":";
        txt += seconds.ToString("00");
        txt += ".";
        // With alphaDetail a rich-text alpha tag goes right before the hundredths, so only those
        // digits render at a different opacity.
        txt += alphaDetail ? "<alpha=#AA>" : "";
        txt += miliseconds.ToString("00");
        return txt;
    }

    public static string FormatTimeDetailedTrimmed(uint timeInMiliseconds, bool alphaDetail = false)
    {
        // Same split as FormatTimeDetailed, but leading zero units are dropped. 545 prints
        // "05.45", 6545 (65 s) prints "01:05.45", and an hour or more gives the full form.
        uint miliseconds = timeInMiliseconds % 100;
        timeInMiliseconds /= 100;
        uint seconds = timeInMiliseconds % 60;
        timeInMiliseconds /= 60;
        uint minutes = timeInMiliseconds % 60;
        timeInMiliseconds /= 60;
        uint hours = (timeInMiliseconds);

        if (hours == 0 && minutes == 0)
        {
            string txtDetailed = seconds.ToString("00");
            txtDetailed += ".";
            txtDetailed += alphaDetail ? "<alpha=#AA>" : "";
            txtDetailed += miliseconds.ToString("00");
            return txtDetailed;
        }
        if (hours == 0)
        {
            string txtDetailed = minutes.ToString("00");
            txtDetailed += ":";
            txtDetailed += seconds.ToString("00");
            txtDetailed += ".";
            txtDetailed += alphaDetail ? "<alpha=#AA>" : "";
            txtDetailed += miliseconds.ToString("00");
            return txtDetailed;
        }


        string txt = hours.ToString("00");
        txt += ":";
        txt += minutes.ToString("00");
        txt += ":";
        txt += seconds.ToString("00");
        txt += ".";
        txt += alphaDetail ? "<alpha=#AA>" : "";
        txt += miliseconds.ToString("00");
        return txt;
    }

    internal static int AdjustDifficultyHealth(int health)
    {
        // Adds the hpFactor share on top, rounded up: 100 health with a factor of 0.25 gives 125.
        health += Mathf.CeilToInt(health * Game.Defines.difficultyInfo[(int)LiveData.CurrentDifficulty].hpFactor);
        return health;
    }

    public static GroundType CheckGroundType(Vector3 origin)
    {
        RaycastHit detectedSurface = new RaycastHit();
        // Starts 0.2 above the origin and reaches 0.5 down, so only surfaces between 0.2 above and
        // 0.3 below the origin are detected.
        Physics.Raycast(origin + Vector3.up * 0.2f, Vector3.down, out detectedSurface, 0.5f, Game.Defines.layers.solidCollision);

        // A miss leaves the collider null, which falls through to normal ground.
        if (detectedSurface.collider && detectedSurface.collider.tag == "Water")
            return GroundType.water;

        return GroundType.normal;
    }

    /// <summary>
    /// Builds and reads a flat record in which every field ends with '|' and list items are joined
    /// with '*'. Writing and reading are separate phases: Add calls build Value, while
    /// PrepareDataFromString fills data for the GetData calls.
    /// </summary>
    public class SaveHelper
    {
        /// <summary>
        /// Text built so far. AddInt(3) then AddString("a") gives "3|a|".
        /// </summary>
        string saveValue = "";
        /// <summary>
        /// Counts fields written, not fields read; Split of "3|a|" yields three entries including a
        /// trailing empty one, while this stays 2.
        /// </summary>
        int parameters = 0;
        public string[] data;

        public string Value { get { return saveValue; } }
        public int Parameters { get { return parameters; } }

        public void Clear()
        {
            saveValue = "";
            // Clearing also drops parsed data, so every GetData call returns false until
            // PrepareDataFromString runs again.
            data = null;
            parameters = 0;
        }

        public void AddInt(int value)
        {
            // Numbers are appended through string concatenation, so they use the current culture's
            // number formatting.
            saveValue += value;
            saveValue += "|";
            ++parameters;
        }

        public void AddFloat(float value)
        {
            saveValue += value;
            saveValue += "|";
            ++parameters;
        }

        public void AddString(string value)
        {
            saveValue += value;
            saveValue += "|";
            ++parameters;
        }

        public void AddByte(byte value)
        {
            saveValue += value;
            saveValue += "|";
            ++parameters;
        }

        public void AddShort(short value)
        {
            saveValue += value;
            saveValue += "|";
            ++parameters;
        }

        public void AddEmpty()
        {
            saveValue += "|";
            ++parameters;
        }

        public void AddStrings(System.Collections.Generic.List<string> strings)
        {
            // A null list still writes an empty field so the positions of later fields stay the
            // same.
            if(strings == null)
            {
                saveValue += "|";    
                ++parameters;
                return;
            }
            
            // An empty list also ends up as a bare '|', the same as null.
            for(int i = 0; i < strings.Count; ++i)
            {
                saveValue += strings[i];
                if(i < (strings.Count - 1))
                    saveValue += "*";
            }
            saveValue += "|";
            ++parameters;
        }

        public void AddInts(System.Collections.Generic.List<int> ints)
        {
            // Null and empty lists both write an empty field.
            if(ints == null || ints.Count == 0)
            {
                saveValue += "|";
                ++parameters;
                return;
            }
            
            for(int i = 0; i < ints.Count; ++i)
            {
                saveValue += ("" + ints[i]);
                if(i < (ints.Count - 1))
                    saveValue += "*";
            }
            saveValue += "|";
            ++parameters;
        }

        internal void PrepareDataFromString(string headerString)
        {
            // Indexes used by the GetData calls are field positions in write order, starting at 0.
            data = headerString.Split('|');
        }

        public bool GetData_Int(int idx, ref int value)
        {
            // An index past the end or unprepared data returns false and leaves value as it was. A
            // field that fails to parse also returns false, but TryParse still sets value to 0.
            if(data == null || data.Length <= idx)
                return false;

            return int.TryParse(data[idx], out value);
        }
        public bool GetData_Byte(int idx, ref byte value)
        {
            if(data == null || data.Length <= idx)
                return false;

            return byte.TryParse(data[idx], out value);
        }

        public bool GetData_String(int idx, ref string value)
        {
            if(data == null || data.Length <= idx)
                return false;
            value = data[idx];
            return true;
        }

        public bool GetData_Float(int idx, ref float value)
        {
            if(data == null || data.Length <= idx)
                return false;

            return float.TryParse(data[idx], out value);
        }

        public bool GetData_Strings(int idx, System.Collections.Generic.List<string> value)
        {
            // An empty field splits into one empty string, so an empty list written by AddStrings
            // reads back as a list holding "".
            if(data == null || data.Length <= idx || data[idx] == null)
                return false;

            string[] parsed = data[idx].Split('*');
            if(parsed == null)
                return false;

            foreach(string s in parsed)
                value.Add(s);

            return true;
        }

        public bool GetData_Ints(int idx, System.Collections.Generic.List<int> value)
        {
            if(data == null || data.Length <= idx)
                return false;

            // Unparsable items are skipped rather than failing, so an empty field adds nothing and
            // still returns true. Results are appended to the caller's list without clearing it.
            string[] parsed = data[idx].Split('*');
        
            foreach(string s in parsed)
            {  
                int sd = 0;
                if(int.TryParse(s, out sd))
                    value.Add(sd);
            }

            return true;
        }
    }

    /// <summary>
    /// One instance shared by all callers, so a writer must Clear it before building and must
    /// finish reading before another caller reuses it.
    /// </summary>
    public static SaveHelper saveHelper = new SaveHelper();

    public static void SetMeshRendererShade(MeshRenderer renderer, float shadeValue)
    {
        // Scales white by the shade, giving grey 0.5 for 0.5, and then forces full opacity.
        // Accessing renderer.material gives this renderer its own material instance.
        Color clr = Color.white * shadeValue;
        clr.a = 1.0f;
        renderer.material.color = clr;
    }

    public static void SpawnParticles(ParticleInfo info, int amount, Vector3 position, Vector3 offset)
    {
        ParticleInfo particleInfo = info;
        if(particleInfo == null)
        {
            return;
        }
        Vector3 offsetCalculated = Vector3.zero;
        // Each particle gets an independent uniform offset on every axis within ±offset. An amount
        // of zero or less spawns nothing.
        for (int i = 0; i < amount; ++i)
        {

            offsetCalculated.x = UnityEngine.Random.Range(-offset.x, offset.x);
            offsetCalculated.y = UnityEngine.Random.Range(-offset.y, offset.y);
            offsetCalculated.z = UnityEngine.Random.Range(-offset.z, offset.z);
           
            Vector3 particlePosition = position + offsetCalculated;
            ObjectsPool.Spawn_ParticleSmall(particleInfo, particlePosition);
        }
    }

    public static float GetShakeFactor(Vector3 source, Vector3 listenter)
    {
        float distance = (source - listenter).magnitude;
        // Beyond 20 units there is no shake. Closer, the curve is sampled at distance/20, so 5
        // units samples it at 0.25.
        if(distance > 20)
        {
            return 0;
        }
        return Game.Defines.animationCurves.aoeDamageDistribution.Evaluate(distance / 20.0f);
    }

    public static int Gore_GetAmount(ref RangeInt amounts)
    {
        int amount = amounts.Random;

        //Max gore goes from 3 - 5
        //We want it to go from 0 - 5
        //subtract 2
        int thresholdSub = GameSettings.GoreAmount - 2;
        // Shifts the rolled amount by GoreAmount - 2 and clamps at zero. A roll of 1 at GoreAmount
        // 0 gives max(-1,0) = 0; at GoreAmount 5 it gives 4.
        return Mathf.Max(amount + thresholdSub, 0);
    }

    //Entities do have a random factor for spawning spills
    //The higher the GoreAmount, the higher the chance
    public static bool Gore_SpawnSpill_Roll()
    {
        // GoreAmount 0 never spawns, 1 spawns 40% of the time, 2 spawns 70%, and 3 or more always
        // spawns, since Random.value can be exactly 1.
        if(GameSettings.GoreAmount == 0)
            return false;

        float chance = 1.0f;
        if(GameSettings.GoreAmount == 1)
            chance = 0.4f;
        else if(GameSettings.GoreAmount == 2)
            chance = 0.7f;
            
        return UnityEngine.Random.value <= chance;
    }

    public static bool Gore_SpawnDecal_Roll(float healthPercent = 1.0f)
    {
        float randomThresholdAdd = 0.0f;
        // Each gore level above 3 adds 0.15 to the thresholds, so GoreAmount 5 adds 0.3.
        if(GameSettings.GoreAmount > 3)
        {
            randomThresholdAdd += ((GameSettings.GoreAmount - 3) * 0.15f);
        }

        bool mainCheck = false;
        // Lower health lowers the bar a random value must clear. At no bonus and 0.9 health the
        // roll must beat 0.7, about 30%. At GoreAmount 5 the health cut-off rises to 0.8 and the
        // roll only needs to beat 0.4, about 60%. At low health the roll must beat 0.10 minus 0.3
        // of the bonus.
        if(healthPercent > 0.5f + randomThresholdAdd)
            mainCheck = UnityEngine.Random.value > 0.7f - randomThresholdAdd;
        else if(healthPercent > 0.25f + randomThresholdAdd)
            mainCheck = UnityEngine.Random.value > 0.5f - randomThresholdAdd;
        else
            mainCheck = UnityEngine.Random.value > 0.10f - randomThresholdAdd * 0.3f;

        if(!mainCheck)
            return false;

        // After the health check passes, a second roll applies: GoreAmount 1 keeps 40%, 2 keeps
        // 70%, and any other value keeps all.
        float chance = 1.0f;
            
        if(GameSettings.GoreAmount == 1)
            chance = 0.4f;
        else if(GameSettings.GoreAmount == 2)
            chance = 0.7f;

        return UnityEngine.Random.value <= chance;
    }

    public static Projectile SpawnProjectile_Follow(GameObject prefab, Vector3 position, GameObject followTarget, Vector3 direction, Team team, int damage)
    {
        Projectile projectile = SpawnProjectile(prefab, position, direction, team, damage);
        // The follow target is attached after the projectile has been fully set up by
        // SpawnProjectile.
        projectile.FollowTarget(followTarget);
        return projectile;
    }

    public static Projectile SpawnProjectile(GameObject prefab, Vector3 position, Vector3 direction, Team team, int damage)
    {
        // The projectile comes from the object pool. Direction is applied before Setup receives
        // the team, damage and start position.
        Projectile projectile = ObjectsPool.GetPooledObject(prefab, position).GetComponent<Projectile>();
        projectile.SetDirection(direction);
        projectile.Setup(team, damage, position);
        return projectile;
    }

    public static void SetAlpha(SpriteRenderer sprite, float alpha)
    {
        // Color is a struct, so it is copied, changed and assigned back; changing sprite.color.a
        // directly would not compile.
        Color c = sprite.color;
        c.a = alpha;
        sprite.color = c;
    }

    public static void SetAlpha(UnityEngine.UI.Image image, float alpha)
    {
        // Same copy, edit and assign-back as the sprite overload.
        Color c = image.color;
        c.a = alpha;
        image.color = c;
    }

    public static void SetRectTransformSize(RectTransform transform, float width, float height)
    {
        Vector2 size = new Vector2(width, height);
        // sizeDelta equals the visible size only when the anchors coincide; with stretched anchors
        // it is added to the anchored area.
        transform.sizeDelta = size;
    }

    public static void CheckForUserTileset(bool setMaterial = false, bool hardReload = false)
    {
        // Without a selected adventure the default tileset is restored and nothing is cached.
        if(LiveData.AdventureSelected == null)
        {
            //This should never happen, but just in-case, put the original tileset on the material
            Game.Defines.materialTileset.mainTexture = Game.Defines.defaultTilesetTexture;
            return;
        }
            
        //Return as we have already loaded the custom gameplay tileset
        if(LiveData.AdventureSelected.customTilesetTexture != null)
        {
            // A cached texture is applied straight away; hardReload skips the early return and
            // reloads from disk on top of it.
            Game.Defines.materialTileset.mainTexture = LiveData.AdventureSelected.customTilesetTexture;
            if(!hardReload)
                return;
        }

        // The file is looked up at tileset.png in the adventure's folder. If it is missing, the
        // cached or default texture is applied at the end.
        string customTilesetPath = LiveData.AdventureSelected.path +  "/tileset.png";
        if(File.Exists(customTilesetPath))
        {
            byte[] customTilesetData = File.ReadAllBytes(customTilesetPath);
            Texture2D customTilesetTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            // LoadImage replaces the 2x2 placeholder size with the image's real dimensions. Point
            // filtering keeps tile pixels sharp.
            customTilesetTexture.LoadImage(customTilesetData);
            customTilesetTexture.filterMode = FilterMode.Point;

            //Height is not checked because we want to maintain retro compatibility with old 4x4 tileset.png
            if(customTilesetTexture.width == 2048)
            {
                // A 2048-wide image is used as is and cached on the adventure.
                LiveData.AdventureSelected.customTilesetTexture = customTilesetTexture;
                Game.Defines.materialTileset.mainTexture = customTilesetTexture;
                return;
            }
            else if(customTilesetTexture.width < 2048)
            {
                Texture2D convertedTextureset = new Texture2D(2048, 2048, TextureFormat.ARGB32, false);
                convertedTextureset.filterMode = FilterMode.Point;

                // Repacks 32 strips of 1024x64 taken from the top of the source downward into two
                // columns. Strip 0 (source y 1984) goes to column 0, row 1984; strip 1 (source y
                // 1920) goes to column 1024, row 1984; strip 2 goes to column 0, row 1920. The 32
                // strips fill the upper 1024 rows.
                int rows = 32;
                for(int i = 0; i < rows; ++i)
                {
                    int offsetColumn = ((i % 2) == 0) ? 0 : 1024;

                    int y = (2048 - ((i + 1) * 64));
                    int offsetRow = 1984 - ((i / 2) * 64);
                    Color[] line = customTilesetTexture.GetPixels(0, y, 1024, 64);
                    convertedTextureset.SetPixels(offsetColumn, offsetRow, 1024, 64, line);
                }

                // 256*256*32 equals 2048*1024, exactly the lower half of the new texture, which is
                // cleared to transparent.
                Color[] fillColor = new Color[256 * 256 * 32];
                Color transparent = new Color(0, 0, 0, 0);
                for(int i = 0; i < fillColor.Length; ++i)
                    fillColor[i] = transparent;

                convertedTextureset.SetPixels(0, 0, 2048, 1024, fillColor);

                // Uploads without mipmaps and marks the texture no longer readable, so its pixels
                // cannot be read back on the CPU afterwards.
                convertedTextureset.Apply(false, true);
                //This is here for the cases it's not already the right dimensions
                LiveData.AdventureSelected.customTilesetTexture = convertedTextureset;
            }
        }
            
        //Override texture
        if(LiveData.AdventureSelected.customTilesetTexture != null)
            Game.Defines.materialTileset.mainTexture = LiveData.AdventureSelected.customTilesetTexture;
        else
            Game.Defines.materialTileset.mainTexture = Game.Defines.defaultTilesetTexture;
    }

    public static string[] ParseTextAsset(UnityEngine.TextAsset ft)
    {
        return Regex.Split(ft.text, "\n|\r|\r\n");
    }

    static bool _CheckForDestructible(ref RaycastHit hit, Vector3 forward, float damage)
    {
        // Colliders tagged "ss" count as shootable switches and are only triggered, not damaged.
        if (hit.collider.tag == "ss")
        {
            hit.collider.GetComponent<ShootableSwitch>().Hit();
            return true;
        }
        else
        {
            Destructable d = hit.collider.GetComponent<Destructable>();
            if (d != null)
            {
                // Damage is truncated to an int. The stronger shake happens only when the hit
                // destroys the object and it uses the default destroy shake; every other hit,
                // including destroyed objects without that flag, gets the lighter shake.
                d.Damage((int)damage);

                if (d.IsDestroyed() && d.useDefaultShakeOnDestroy)
                {
                    CameraShake.Shake(0.02f, 0.05f, 0.2f);
                }
                else
                {
                    CameraShake.Shake(0.015f, 0.04f, 0.1f);
                }
                return true;
            }
        }
        return false;
    }

    public static void DamageEverythingInDirection(Vector3 origin, Vector3 forward, float radius, float distance, float damage, float pushFactor = 0f, bool damagePlayer = false)
    {
        // Sweeps a sphere of the given radius along forward, collecting every object hit,
        // including those hit behind others.
        RaycastHit[] raycasts = Physics.SphereCastAll(origin, radius, forward, distance, Game.Defines.layers.objects);
        for (int i = 0; i < raycasts.Length; ++i)
        {
            RaycastHit hit2 = raycasts[i];

            RaycastHit raycast;
            // A thin ray along the sweep's center line checks for solid collision nearer than the
            // object; if one is found, the object counts as behind a wall and is skipped. Objects
            // already overlapping at the start report distance 0 and are never blocked.
            Physics.Raycast(origin, forward, out raycast, hit2.distance, Game.Defines.layers.solidCollision);
            if (raycast.collider != null)
            {
                if (raycast.distance < hit2.distance)
                {
                    continue;
                }
            }
            // The destructible handler runs first; the same collider can then also be damaged as a
            // creature.
            _CheckForDestructible(ref hit2, forward, damage);

            Creature creature = hit2.collider.GetComponent<Creature>();
            // Player-team creatures are spared unless damagePlayer is set.
            if ((creature != null) && ((creature.Team != Team.Player) || damagePlayer))
            {
                // Damage is rounded to the nearest int and reported as coming from 0.8 units above
                // the origin.
                creature.Damage((int)Mathf.RoundToInt(damage), origin + Vector3.up * 0.8f, ElementalEffect.none, true);

                if (pushFactor > 0 && (creature.CanBePushed))
                    PushManager.Push(creature.transform, 0.5f, pushFactor, forward, 0.3f);

                // A kill gives the stronger shake and, on studio levels, adds to the kill
                // statistic; a hit that leaves the creature alive gives the lighter shake.
                if (!creature.Alive)
                {
                    CameraShake.Shake(0.03f, 0.05f, 0.2f);
                    //Used on Stats.
                    if (LiveData.IsStudioLevel)
                    {
                        ProfileManager.IncreaseStat(ZENVOTRO.StatisticType.enemiesMaced, 1);      //Increase the amount of enemies killed using the Betsy.
                    }
                }
                else
                {
                    CameraShake.Shake(0.015f, 0.04f, 0.1f);
                }
            }
        }
    }

    /// <summary>
    /// Five samples of a sine curve, each 0.2 further along its cycle, give staggered bobbing
    /// values that share one clock.
    /// </summary>
    private static float[] floatValues = new float[5];
    /// <summary>
    /// Phase in [0,1); it only advances when Update is called.
    /// </summary>
    private static float floatValue = 0;
    public static int FloatValuesCont { get { return floatValues.Length; } }
    public static float FloatValue(int idx) { return floatValues[idx]; }
    public static float FloatValueEvaluate(float time) { return Game.Defines.animationCurves.curveSin.Evaluate(time); }
    public static void Update()
    {
        // Unscaled time keeps the phase moving while the game is paused. At 0.6 per second one
        // cycle lasts about 1.67 s, and the phase resets to 0 instead of carrying the overshoot.
        floatValue += Time.unscaledDeltaTime * 0.6f;
        if (floatValue >= 1)
            floatValue = 0;
        for (int i = 0; i < floatValues.Length; ++i)
        {
            // The offset wraps past 1: with a phase of 0.5, index 3 samples 1.1 - 1 = 0.1.
            float fValue = floatValue + 0.2f * i;
            if (fValue > 1)
                fValue -= 1;
            floatValues[i] = Game.Defines.animationCurves.curveSin.Evaluate(fValue);
        }
    }

    internal static void ShowCursor(bool show)
    {
        Game.ShowCursor(show);
    }

    public static void SetLightTexture(Vector3 worldPos, int range)
    {
        int originalRange = range;
        int size = Game.Defines.lightTexture.width;
        int height = Game.Defines.lightTexture.height;
        // Maps world X and Z, taken as spanning -64 to 64, onto texture pixels. With a 256-wide
        // texture off is 2, so world x = 10 lands on pixel (10+64)*2 = 148.
        float off = size / 128.0f;
        int offX = (int)((worldPos.x + 64.0f) * off);
        int offY = (int)((worldPos.z + 64.0f) * off);

        range = (int)(range * off);
        Texture2D ltt = Game.Defines.smallLightTexture;
        // A range above 1 picks the big light stamp, otherwise the small one.
        if (originalRange > 1)
            ltt = Game.Defines.bigLightTexture;

        // Adds the stamp centered on the mapped pixel, clamping each channel at 1. GetPixel and
        // SetPixel need the light texture to be CPU-readable.
        for (int i = -ltt.width / 2; i < ltt.width / 2; ++i)
        {
            for (int j = -ltt.height / 2; j < ltt.height / 2; ++j)
            {
                Color pixelLight = ltt.GetPixel(i + ltt.width / 2, j + ltt.height / 2);
                Color cont = Game.Defines.lightTexture.GetPixel(i + offX, j + offY);
                Color res = pixelLight + cont;
                res.a = Mathf.Min(1, res.a);
                res.r = Mathf.Min(1, res.r);
                res.g = Mathf.Min(1, res.g);
                res.b = Mathf.Min(1, res.b);
                Game.Defines.lightTexture.SetPixel(i + offX, j + offY, res);
            }
        }
        // One Apply uploads the whole texture after the loop.
        Game.Defines.lightTexture.Apply();
    }

    internal static void ClearLightTexture()
    {
        // Color.black has alpha 1, so cleared pixels are opaque black and later stamps keep alpha
        // clamped at 1.
        Color pixelLight = Color.black;
        Color[] pixels = Game.Defines.lightTexture.GetPixels();
        for (int i = 0; i < pixels.Length; ++i)
        {
            pixels[i] = pixelLight;
        }
        Game.Defines.lightTexture.SetPixels(pixels);
        Game.Defines.lightTexture.Apply();
    }

    public static void RemoveLightTexture(Vector3 worldPos, int range)
    {
        int size = Game.Defines.lightTexture.width;
        int height = Game.Defines.lightTexture.height;
        float off = size / 128.0f;
        int offX = (int)((worldPos.x + 64.0f) * off);
        int offY = (int)((worldPos.z + 64.0f) * off);

        // Stamp selection and pixel mapping match SetLightTexture, so the same position and range
        // remove what was added.
        Texture2D ltt = Game.Defines.smallLightTexture;
        if (range > 1)
            ltt = Game.Defines.bigLightTexture;
        range = (int)(range * off);

        int sizeLight = ltt.width / 2;
        for (int i = -sizeLight; i < sizeLight; ++i)
        {
            for (int j = -sizeLight; j < sizeLight; ++j)
            {
                Color pixelLight = ltt.GetPixel(i + sizeLight, j + sizeLight);
                Color cont = Game.Defines.lightTexture.GetPixel(i + offX, j + offY);
                // Subtracts the stamp and clamps at 0. Where an earlier add was clamped, the
                // result is not the original value: 0.8 + 0.5 clamps to 1, and removing 0.5 then
                // leaves 0.5.
                Color res = cont - pixelLight;
                res.a = Mathf.Max(0, res.a);
                res.r = Mathf.Max(0, res.r);
                res.g = Mathf.Max(0, res.g);
                res.b = Mathf.Max(0, res.b);
                Game.Defines.lightTexture.SetPixel(i + offX, j + offY, res);
            }
        }
        Game.Defines.lightTexture.Apply();
    }

    internal static int AdjustDifficultyDamage(int amount)
    {
        // More damage on Harder diffculties
        float factor = 1.0f + Game.Defines.difficultyInfo[(int)LiveData.CurrentDifficulty].damageFactor;
        // The difficulty's damageFactor is added on top of 1 and the result rounded up: 10 damage
        // with 0.25 gives 13 (12.5 rounded up).
        amount = Mathf.CeilToInt(amount * factor);
        return amount;
    }

    public static float GetGameplayDifficultyFactor()
    {
        // These factors are fixed in code rather than read from difficultyInfo; any difficulty not
        // listed falls back to 1.0.
        switch( LiveData.CurrentDifficulty)
        {
            case Difficulty.Easy:       return 0.8f;
            case Difficulty.Medium:     return 1.0f;
            case Difficulty.Hard:       return 1.1f;
            case Difficulty.Nightmare:  return 1.2f;
            case Difficulty.TimeRun:    return 1.0f;
        }
        return 1.0f;
    }
}
