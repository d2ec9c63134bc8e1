using System.Collections.Generic;

namespace ZENVOTRO
{
public enum HighscoreFilter
{
    none = -1,
    /// <summary>
    /// The @ is needed because global is a C# keyword; the name itself is "global".
    /// </summary>
    @global,
    friends,
    top,
    topShort,
    last
}

public enum HighscoreType
{
    episode1,
    episode2,
    episode3
}

public enum StatisticType
{
    none = -1,
    levelsFinished = 0,
    levelsFinishedUser,
    brokenObjects,
    itemsConsumed,
    enemiesKilled,
    enemiesGibbed,
    enemiesMaced,
    maxIceShatter,
    bonusItems,
    spiderkills,
    treasurespent,
    electrocuted,
    /// <summary>
    /// last takes 12, the count of real statistics, while new entries go just before it.
    /// </summary>
    last
}
}

namespace LevelEditorDefines
{
public enum BlockType {
    none = -1,
    wall = 0,
    floor,
    ceiling,
    fence,
    fenceCorner,
    liquid,
    edge,
    edgeCorner,
    edgeU,
    edgeBlock,
    floorHalf,
    floorQuart,
    ceilingHalf,
    ceilingQuart,
    /// <summary>
    /// LAST takes 14, the number of block types above it.
    /// </summary>
    LAST
}

public enum EditMode {
    none = -1,
    navigation = 0,
    walls,
    texturing,
    doodads,
    objects,
    pickups,
    enemies
}

public enum EditorGameObjectType {
    none = -1,
    decorations = 0,
    enemies,
    pickups,
    actors
}

public enum FenceType {
    flat = 0,
    corner,
    u,
    last
}

public enum FloorType {
    full = 0,
    half,
    quart,
    last
}

// data structure for storing the list of game objects to add to an actor after the level is finished loading
// these properties are set post-load rather than at load time because the references will not be available to be parsed till the full list of game 
// objects to be spawned has been determined AND spawned, which must happen for the entire level before this list can be processed.
public struct LoadActorRef
{
    public EditorActor actor;
    public List<int> tids;
    public List<int> enemyTids;
}

// version of the actor ref struct with string ids
public struct SmLoadActorRef
{
    public EditorActor actor;
    public List<string> tids;
    public List<string> enemyTids;
}

public enum UiElementState {
    normal = 0, // blank
    hover,      // hover highlight color
    held,       // pressed highlight color
    disabled,   // greyed out
    pressed     // left clicked
}

public enum WindowState {
    on = 0,
    off,
    showing,    // transitioning on screen
    hiding      // transitioning off screen
}
}

namespace Wulfordum
{
public enum DoorType
{
    None,
    Normal,
    Gold,
    Silver,
    Elevator
}

/// <summary>
/// The numbers do not line up with Difficulty. Hard is 1 here but 2 there, so casting between the
/// two enums changes the level.
/// </summary>
public enum SkillLevel
{
    EasyNormal = 0,
    Hard = 1,
    Nightmare = 2
}

/// <summary>
/// Every value is given explicitly, so reordering lines keeps each number. A new entity needs an
/// unused number, 58 onward, because a duplicate still compiles.
/// </summary>
public enum WizordumEntity
{
    None = 0,
    PlayerStart = 1,
    WaterDrip = 2,
    BarrelExplode = 3,
    Table1 = 4,
    CandlePole1 = 5,
    Chandelier = 6,
    SkeletonHanging = 7,
    PickupHealthShard = 8,
    PillarTown = 9,
    FlowerPot1 = 10,
    BonesBig1 = 11,
    BonesSmall1 = 12,
    Pottery2 = 13,
    Table4 = 14,
    CandlesGroup = 15,
    ChainHanging = 16,
    StatueKnight = 17,
    CageHanging = 18,
    BonesBig2 = 19,
    PickupKeyGold = 20,
    PickupKeySilver = 21,
    Pottery1 = 22,
    PickupMinorHealthPotion = 23,
    PickupGreaterHealthPotion = 24,
    PickupAmmo = 25,
    PickupWeapon1 = 26,
    PickupWeapon2 = 27,
    PickupGoldCoins = 28,
    PickupGoldChalice = 29,
    PickupTreasureBox = 30,
    PickupTreasurePile = 31,
    PickupBreastplateArmor = 32,
    BonesBig4 = 33,
    Barrel = 34,
    WaterBasin = 35,
    BloodPool = 36,
    FlagBanner = 37,
    Aardwolf = 38,
    BonesSmall2 = 39,
    BonesSmall3 = 40,
    BonesSmall4 = 41,
    Table3 = 42,
    WeaponRack2 = 43,
    FoliageCeiling1 = 44,
    PillarSewers = 45,
    Spike1 = 46,
    PushWallSecret = 47,
    EnemyBat = 48,
    EnemyEliteOgre = 49,
    EnemyShieldOgre = 50,
    EnemyGoblinBerserk = 51,
    MageBody1 = 52,
    EnemyGoblinCaster = 53,
    EnemyRat = 54,
    EnemyCultist = 55,
    EnemyUndead = 56,
    EnemyBonusPiglet = 57
}
}
