/*
 * Declares the shared contracts and value sets in the global namespace: console-command and
 * save/load interfaces, a serializable sound-effect description, and many enumerations for
 * creatures, pickups, weapons, weather and game modes. No member here holds state or calls
 * another. Numeric values matter wherever enums are cast or stored: many reserve -1 for an empty
 * choice, some leave gaps, and several end with a last member placed after the real values.
 */
using System;
using UnityEngine;

public interface IConsoleCommand
{
    string CommandWord { get; }

    bool Process(string[] args);
}

public interface ISaveable
{
    string SaveObject();

    /// <summary>
    /// The array is passed by ref, so an implementation may replace the caller's array reference
    /// rather than only read its elements.
    /// </summary>
    void LoadObject(ref string[] val);

    Saveable GetSaveable();
}

public interface IDynamicSaveable
{

    /// <summary>
    /// Mirrors ISaveable's string save and load pair as a separate contract, so a type can
    /// implement one without the other.
    /// </summary>
    string SaveObject_Dynamic();

    void LoadObject_Dynamic(ref string[] val);
}

public enum CreatureType
{
    /// <summary>
    /// none = -1 keeps 0 for player, and members without explicit values count up from the previous
    /// one, so ogre is 1 and goblinShaman is 22.
    /// </summary>
    none = -1,
    player = 0,
    ogre,
    goblinCaster,
    rat,
    goblinBerserker,
    undead,
    skeletonArcher,
    eyeOfChaos,
    tentacle,
    skeletonSwordsman,
    cultist,
    goblinWarlord,
    oozeling,
    eliteOgre,
    chaosHive,
    bogBeast,
    spiderMelee,
    spiderRanged,
    swawmpLurker,
    phantasm,
    baron,
    banshee,
    goblinShaman,
    /// <summary>
    /// Numbering restarts here: bonusPigglet is 50, treasureGoblin follows as 51, and
    /// baronMirrorImage jumps to 60, so the values 23–49 and 52–59 name no member.
    /// </summary>
    bonusPigglet = 50,
    treasureGoblin,
    baronMirrorImage = 60
}

public enum CursorType
{
    normal = 0,
    down = 1,
    over = 2,
    hold = 3
}

public enum CustomLevelType
{
    none = -1,
    local = 0,
    modIo = 1
}

public enum DecalSurface
{
    none,
    wall,
    floor
}

public enum DecalType
{
    none,
    wallBlood,
    wallOoze,
    skeleton
}

public enum Difficulty
{
    Easy = 0,
    Medium = 1,
    Hard = 2,
    Nightmare = 3,
    /// <summary>
    /// TimeRun = 10 leaves 4–9 unused, and last = 11 is one past TimeRun rather than a member
    /// count.
    /// </summary>
    TimeRun = 10,
    last = 11
}

public enum EffectType
{
    undefined = -1,
    divine = 0,
    invisibility = 1,
    weaponPower = 2,
    torch = 3,
    fireShield = 4,
    haste = 5,
    spellHaste = 6,
    arcaneShield = 7
}

public enum ElementalEffect
{
    none = -1,
    burn = 0,
    freeze = 1,
    poison = 2,
    electricity = 3,
    impact = 4
}

public enum GameType
{
    undefined = -1,
    mainMenu = 0,
    studioLevel = 1,
    customLevel = 2,
    editorLevel = 3
}

public enum GroundType
{
    normal = 0,
    water = 1,
    snow = 2
}

public enum Holiday
{
    none = 0,
    christmas,
    halloween,
    easter
}

public enum InputType
{
    NONE = -1,
    DEFAULT = 0,
    GAMEPAD
}

public enum KeyType
{
    none = -1,
    bronze = 0,
    silver = 1,
    gold = 2,
    skullSilver = 3,
    skullGold = 4,
    treasure = 5,
    /// <summary>
    /// last = 6 equals the number of real keys, bronze 0 through treasure 5.
    /// </summary>
    last = 6
}

public enum LevelSubType
{
    normal = 0,
    underwater = 1,
    last = 2
}

public enum LevelType
{
    normal = 0,
    bonus = 1,
    boss = 2,
    secret = 3,
    last = 4
}

public enum MagicFieldType
{
    red = 0,
    blue = 1,
    green = 2,
    last = 3
}

public enum MaterialType
{
    solid = 0,
    meat = 1,
    bones = 2,
    ooze = 3
}

public enum Orientation
{
    none = -1,
    left = 0,
    right = 1,
    up = 2,
    down = 3,
    forward = 4,
    back = 5
}

public enum Owner
{
    none = -1,
    enemy = 0,
    player = 1,
    neutral = 2
}

public enum PathType
{
    none = -1,
    saves = 0,
    userData = 1,
    screenshots = 2,
    localContent = 3,
    studioContent = 4,
    userContent = 5,
    userContentMaps = 6
}

public enum PickupType
{
    none = -1,
    health = 0,
    healthExtra = 1,
    armor = 2,
    armorExtra = 3,
    weapon = 4,
    ammo = 5,
    bonus = 6,
    consumable = 7,
    special = 8,
    key = 9,
    pigleton = 10,
    divinePower = 11,
    lore = 12
}


/// <summary>
/// [Serializable] lets Unity serialize the public fields when the struct is a field of a serialized
/// object.
/// </summary>
[Serializable]
public struct SoundFX
{
    public string displayName;

    public AudioClip clip;

    public bool inSpace;

    public float maxDistance;

    public float volume;
}


public enum SpecialType
{
    none = -1,
    map = 0,
    seersorb = 1,
    divineTouch = 2,
    last = 3
}

public enum Team
{
    Any = 0,
    Player = 1,
    Enemy = 2
}

public enum WeaponType
{
    none = -1,
    mace = 0,
    fireRings = 1,
    spellStriker = 2,
    iceStaff = 3,
    pyroblast = 4,
    stormGauntlets = 5,
    crossbow = 6,
    arcaneTemp = 7,
    grimoire = 8,
    magicOrb = 9,
    last = 10
}

public enum WeatherType
{
    /// <summary>
    /// Null = -1 is distinct from none = 0, and the implicit values give interiorStorm 10 and last
    /// 11.
    /// </summary>
    Null = -1,
    none = 0,
    rain,
    rainHeavy,
    stormy,
    heavyStorm,
    snow,
    fall,
    forest,
    ash,
    dust,
    interiorStorm,
    last
}
