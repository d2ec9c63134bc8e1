/*
 * Editor-created description of a creature, extending EntityInfo with team, score, health and
 * armor limits, elemental flags, resistances, damage values and attack ranges. It also holds
 * drops, effect prefabs and offsets, teleport timing and tutorial text.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CreatureInfo", menuName = "Wizordum/Creature Info", order = 1)]
public class CreatureInfo: EntityInfo
{
    /// <summary>
    /// True only for the two skeleton types and the generic undead type.
    /// </summary>
    public bool Undead => type == CreatureType.skeletonArcher || type == CreatureType.skeletonSwordsman || type == CreatureType.undead;

    [Header("Enemy")]
    public CreatureType type = CreatureType.none;
    public Team team;

    public bool countsTowardsEnemyCount = true;
    public uint baseScore;

    [Header("Health/Armor")]
    public int maxHealth = 10;
    public int maxExtraHealth;

    public int brutalDeathRange = 20;
    public ParticleSpawnInfo[] brutalKillParticles;

    public int maxArmor;
    public int maxExtraArmor;

    public bool canBurn = true;

    [Header("Elemental")]
    public bool canBeFrozen;
    public bool canSeeInvisible;

    [Header("Buffs")]
    public BuffData castingBuff;

    /// <summary>
    /// Each resistance field is limited to -1 through 1 in the inspector.
    /// </summary>
    [Range(-1f, 1f)] [Tooltip("1.0 = invulnerable to physical type of damage.")]
    public float physicalReistance;
    [Range(-1f, 1f)] [Tooltip("1.0 = invulnerable to fire type of damage.")]
    public float fireResistance;
    [Range(-1f, 1f)] [Tooltip("1.0 = invulnerable to frost type of damage.")]
    public float frostResitance;
    [Range(-1f, 1f)] [Tooltip("1.0 = invulnerable to magic type of damage.")]
    public float magicResistance;
    [Range(-1f, 1f)] [Tooltip("1.0 = invulnerable to storm type of damage.")]
    public float stormResistance;

    [Header("Visual Details")]
    public float waterDepth = 0.3f;

    [Header("Stats")]
    public float moveSpeed = 1.5f;

    [Header("Damage(enemy only)")]
    public int rangedDamage = 5;
    public int meleeDamage = 4;
    public int explodeDamage = 10;

    public float attackRangeRanged = 10f;
    public float attackRangeMelee = 10f;
    public float attackRangeExplosion = 2.5f;

    /// <summary>
    /// dropChance starts at 1.
    /// </summary>
    [Header("Drops")]
    public PickupInfo[] dropOnDeath;
    public float dropChance = 1f;

    [Header("FX")]
    public ParticleSpawnInfo fxHurtParticles;
    public ParticleSpawnInfo fxDieParticles;
    public ParticleSpawnInfo fxDeathAnimationParticles;

    public RangeFloat fxParticlesSpawnOffset = new RangeFloat(0.3f, 0.3f);

    public GameObject fxHit;
    public GameObject fxSpill;

    public RangeFloat fxDecalSpawnOffset = new RangeFloat(0.8f, 0.8f);
    public DecalType decalType = DecalType.wallBlood;

    /// <summary>
    /// teleportInterval and teleportHiddenTime start at 10 and 3 but are read only when teleporting
    /// is set.
    /// </summary>
    [Header("Behavior")]
    public bool teleporting = false;
    public float teleportInterval = 10f;
    public float teleportHiddenTime = 3f;
    
    [TextArea(3,3)]
    public string tutorialDescription;
    public string tutorialDetail;
    public Sprite tutorialIcon;
}
