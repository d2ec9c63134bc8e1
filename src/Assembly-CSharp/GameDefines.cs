/*
 * Holds game-wide settings and asset references as a single ScriptableObject asset, which
 * Game.Initialize loads from Resources under the name "Game Defines" and exposes as Game.Defines.
 * The nested serializable classes and structs only group related inspector fields and have no
 * behavior of their own. The methods read from the serialized arrays and lists. GetVisualEffect
 * looks an entry up by index and GetCharacterInfo by id. MaxAmmo combines the per-type ammo arrays
 * with the current equipment of Level.Player1, so it needs that player to be set.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The CreateAssetMenu attribute lets the asset be created from the editor's Create menu.
/// Game.Initialize expects one copy in a Resources folder under the exact name it loads.
/// </summary>
[CreateAssetMenu(fileName = "Game Defines", menuName = "2D Framework/Game Defines", order = 1)]
public class GameDefines : ScriptableObject
{
    #region Structs and enums

    /// <summary>
    /// One entry of difficultyInfo. The three factors default to 1.0, and enemyAmount is plain text
    /// rather than a number.
    /// </summary>
    [System.Serializable]
    public class DifficultyInfo
    {
        public float              enemyMoveSpeedFactor;

        public string             displayName;

        [TextArea(2, 4)]
        public string             description;

        public float              scoreFactor  = 1.0f;

        public float              damageFactor = 1.0f;

        public float              hpFactor     = 1.0f;

        public string             enemyAmount  = "Moderate";
    }

    [System.Serializable]
    public struct AnimationCurves
    {
        public AnimationCurve wallOpening;

        public AnimationCurve mouseSensitivity;

        public AnimationCurve aoeDamageDistribution;

        public AnimationCurve easeInEaseOut;

        public AnimationCurve easeOut;

        public AnimationCurve easeIn;

        public AnimationCurve curveSin;

        public AnimationCurve curveSinStrong;

        public AnimationCurve hitFxCurve;
    }


    [System.Serializable]
    public struct BlockMaterials
    {
        public Material wall;
        public Material wallAlpha;

        public Material liquidWater;
        public Material liquidShallowWater;
        public Material liquidSewage;
        public Material liquidLava;
        public Material liquidBlood;
        public Material liquidGore;

    }

    [System.Serializable]
    public struct CrosshairInfo
    {
        public Sprite sprite;
    }

    [System.Serializable]
    public struct LayerMasks
    {
        public LayerMask solidCollision;
        public LayerMask wall;
        public LayerMask objects;
        public LayerMask enemy;
        public LayerMask player;
        public LayerMask creature;
        public LayerMask editorObject;
        public LayerMask editorTexture;
        public LayerMask decals;
        public LayerMask enemyRangedCheck;
        public LayerMask playerAndSolid;
        public LayerMask pathfindingSolid;
        public LayerMask interactors;
        public LayerMask blockPlayerPath;
    }

    [System.Serializable]
    public struct LeadboardSprites
    {
        public Sprite gold;
        public Sprite silver;
        public Sprite bronze;
    }

    [System.Serializable]
    public struct LiquidTextures
    {
        public Texture2D water;
        public Texture2D sewage;
    }

    [System.Serializable]
    public struct ResolutionInfo
    {
        public Vector2Int resolution;
        public string ratio;
    }

    #endregion
    #region Fields

    [Header("Game")]
    public float passageTransitionSpeed = 2.0f;

    /// <summary>
    /// The default curve is flat at 1 from time 0 to 1, so it returns 1 for any input in that span.
    /// </summary>
    public AnimationCurve criticalDamageCurve = AnimationCurve.Linear(0, 1, 1, 1);

    [Header("Scoring")]
    public uint scoreExtraForAllEnemies = 10000;

    public uint scoreExtraForAllSecrets = 10000;

    public uint scoreExtraForAllLoot = 10000;

    [Header("Colors")]
    public Color[] colorDifficulty = new Color[11];

    [Header("Ammo")]
    public int[] maxAmmo = new int[9];

    public int[] extraBagAmmo = new int[9];

    public int maxConsumables = 5;

    public int skipDecorStep = 2;

    [Header("Festival Build")]
    public double sessionDurationMin = 15f;

    #endregion

    #region Public properties

    public ContentRelease          currentContent;

    /// <summary>
    /// This is sessionDurationMin multiplied by 60, so the default 15 yields 900.
    /// </summary>
    public double FestivalBuildSessionDuration => sessionDurationMin * 60f;

    public EpisodeData[]           episodes;

    public DifficultyInfo[]        difficultyInfo;

    public LiquidTextures          liquidTextures;

    public BlockMaterials          blockMaterials;

    public LeadboardSprites        leaderboardSprites;

    /// General

    public Texture2D               lightTexture;

    public Texture2D               perlinNoiseTexture;

    public Texture2D               bigLightTexture;

    public Texture2D               smallLightTexture;

    public Texture2D[]             lightTextures;

    public RenderTexture           thumbnailTexture;

    public Sprite[]                digits;

    public Sprite[]                digitsBlue;

    public Sprite[]                digitsGray;

    public Sprite[]                digitsSilver;

    public Sprite[]                digitsGold;

    /// Layer masks

    [Header("Layer Masks")]

    public LayerMasks              layers;

    public AnimationCurves         animationCurves;

    /// Banks

    [Header("Banks")]

    public WorldBank               worldBank;

    public EntitiesBank            entitiesBank;

    public ParticlesBank           particlesBank;

    public WeatherInfo             weatherInfo;

    public ShopData                shopData;

    public Color                   torchLight;

    /// Characters

    public CharacterInfo[]         characters;

    /// Labels

    public Color                   colorLabelDisabled;

    public Color                   colorLabelWarning;

    public Color                   colorUILabelNormal;

    public Color                   colorUILabelSelected;

    /// General prefabs

    [Header("Prefabs")]

    public GameObject              hitBloodObjectFx;

    public GameObject              hitStoneObjectFx;

    public GameObject              hitOozeObjectFx;

    public GameObject              hitSkeletonObjectFx;

    public GameObject              spellSmokeFx;

    public GameObject              smokeSplashFx;

    public GameObject              smokeSplashSmallFx;

    public GameObject              areaOfDamagePrefab;

    public GameObject              prefabFireFx;

    public GameObject              stunFx;

    public GameObject              searchableFx;

    /// <summary>
    /// GetVisualEffect indexes this list, so the order in the asset fixes each effect's index.
    /// </summary>
    public List<GameObject>        visualEffects;

    /// Settings

    [Header("Settings")]

    public List<ResolutionInfo>    resolutions;

    public List<CrosshairInfo>     crosshairs;

    /// User content

    [Header("User Content")]

    public Sprite[]                customAdventureIcons;
    public Texture2D               customAdventureTexturePlaceholder;

    public Texture2D               defaultTilesetTexture;

    public Texture2D               customTilesetTexture;

    [Header("Material")]

    public Material                materialTileset;

    public Material                materialGrayscale;

    public Texture2D               fogTexture;

    [Header("Optimization")]

    public bool                    skipDecorOptimization;
    public int                     skipAfterDecorAmount;

    public ShopItemData[] unlockOnProfileUpgrade;

    public ShopItemData[] givenFestivalUpgrades;

    #endregion

    #region Public methods

    /// <summary>
    /// Unity does not serialize static fields, so this value comes from code and is neither stored
    /// in nor changed by the asset.
    /// </summary>
    public static string mapExtension = "map";

    /// <summary>
    /// Returns null for any index outside the list, such as -1 or Count, instead of throwing.
    /// visualEffects itself must not be null.
    /// </summary>
    internal GameObject GetVisualEffect(int idx)
    {
        if (idx < 0 || idx >= visualEffects.Count)
            return null;
        return visualEffects[idx];
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Returns stored information about character with a certain ID.
    /// </summary>
    public CharacterInfo GetCharacterInfo(int id)
    {
        // Searches characters in order. With duplicate ids the first entry wins, and an unknown id
        // returns null.
        foreach (CharacterInfo character in characters)
        {
            if (character.id == id)
                return character;
        }
        return null;
    }

    /// <summary>
    /// Adds a bonus from extraBagAmmo to maxAmmo for the type. For every type except magicOrbs the
    /// bonus depends on MagicBag. For magicOrbs it depends only on BombBelt, which overrides the
    /// earlier result. Example: with maxAmmo 50, extraBagAmmo 25 and MagicBag this gives 75, but
    /// for magicOrbs with MagicBag and no BombBelt it gives 50.
    /// </summary>
    public int MaxAmmo(AmmoType type)
    {
        int extraBagAmount = 0;

        if(Level.Player1.MagicBag)
            extraBagAmount = extraBagAmmo[(int)type];

        if(type == AmmoType.magicOrbs)
        {
            if(!Level.Player1.BombBelt)
                extraBagAmount = 0;
            else
                extraBagAmount = extraBagAmmo[(int)type];
        }

        return maxAmmo[(int)type] + extraBagAmount;
    }

    #endregion
}
