/*
 * A collectible that sits in the level, can play a drop animation when spawned, and is collected
 * by a creature through Pick. Update hides the mesh while its chunk is inactive and replays an
 * idle mesh animation about every three seconds. While the pickup is dropping, Update applies
 * gravity to a vertical speed until it lands at a raycast ground height, and can also slide it
 * horizontally from a start point to a target. Collection flags the object in the save system.
 * Dropped pickups also register as dynamic saveables, which store position, bonus flag, taken
 * state and any mid-drop state in one '='-separated string.
 */
using UnityEngine;
using System;
using static Game;

public class Pickup : PowerNode, ISaveable, IDynamicSaveable
{
    static readonly float gravity = 10f;
    static readonly float dropSpeed = 3f;

    [SerializeField]
    PickupInfo info;

    [SerializeField]
    MeshRenderer mesh;
    [SerializeField]
    MeshAtlasAnimation meshAtlasAnimator;
    [SerializeField]
    string intervalAnimation;

    bool dropAnimation;
    float dropVerticalSpeed;
    Vector3 dropPosition;
    bool dropTravelAnimation = false;
    SphereCollider lootCollider;
    float dropTravelPath = 0f;
    Vector3 dropTargetPosition;
    float intervalTimer = 0f;

    [Header("Effect")]
    public Transform pickupFxLocator;

    public PickupInfo Info { get { return info; } }

    public PickupType ItemType
    {
        get { return info.type; }
        private set { }
    }

    public int Amount
    {
        get { return info.amount; }
        private set { }
    }

    public bool CountTowardsBonus
    {
        get { return countTowardsBonus; }
    }

    public short Param
    {
        get { return param; }
    }

    public void SetParam(short parameter)
    {
        param = parameter;
    }

    Saveable saveable = new Saveable();
    bool countTowardsBonus = true;
    short param = (short)-1;
    bool spawned = false;

    [NonSerialized]
    public Chunk chunk;
    bool visible = false;

    void Awake()
    {
        dropPosition = transform.position;
        lootCollider = GetComponent<SphereCollider>();
        // A random start staggers the idle animations of different pickups, since each one fires
        // when its timer passes 3.
        intervalTimer = UnityEngine.Random.Range(0f, 2f);
    }

    void Update()
    {
        // The mesh is toggled only when chunk activity changes, not every frame.
        if (chunk && visible != chunk.IsActive())
        {
            visible = chunk.IsActive();
            if (mesh)
                mesh.enabled = visible;
        }

        if (chunk == null || chunk.IsActive())
        {
            if (meshAtlasAnimator)
            {
                intervalTimer += Time.deltaTime;
                if (intervalTimer > 3f)
                {
                    meshAtlasAnimator.PlayAnimation(intervalAnimation);
                    intervalTimer = 0f;
                }
            }
        }

        if (dropAnimation)
        {
            transform.position += Vector3.up * dropVerticalSpeed * Time.deltaTime;
            // This gives a simple ballistic arc: with the default speed of 3 and gravity of 10,
            // the pickup rises for 0.3 s, about 0.45 units, before it falls back past its target
            // height.
            dropVerticalSpeed -= gravity * Time.deltaTime;

            // Landing is detected once the pickup is below the target height; it is then snapped
            // to that height and its collider is re-enabled so it can be picked.
            if (transform.position.y < dropTargetPosition.y)
            {
                transform.position = dropTargetPosition;
                dropAnimation = false;
                lootCollider.enabled = true;
                SoundPlayer.PlaySoundOnPosition(Sounds.itemLand, transform.position, 0.75f, 0.9f);
            }

            if (dropTravelAnimation && dropTravelPath < 1f)
            {
                // Horizontal progress runs at 1.8 per second, so the slide from start to target
                // takes about 0.56 s, independent of the vertical arc.
                dropTravelPath += Time.deltaTime * dropSpeed * 0.6f;
                if (dropTravelPath >= 1f)
                {
                    dropTravelPath = 1f;
                    SoundPlayer.PlaySoundOnPosition(Sounds.itemLand, transform.position, 0.75f, 0.9f);
                }

                // Only x and z follow the interpolation; y is left to the vertical arc.
                Vector3 nextTravelPos = dropPosition + (dropTargetPosition - dropPosition) * dropTravelPath;
                Vector3 newPosition = transform.position;
                newPosition.x = nextTravelPos.x;
                newPosition.z = nextTravelPos.z;
                transform.position = newPosition;
            }
        }
    }

    void Start()
    {
        if (GameUtil.CheckGroundType(transform.position) == GroundType.water)
        {
            // Move the drops closer to the water surface
            transform.position += Vector3.down * 0.15f;
        }

        if (mesh)
        {
            // Tints the material by the level's shade value at this position while keeping it
            // fully opaque.
            Color meshColor = (Color.white * (LevelLoader.GetShadeValue(this.transform.position)));
            meshColor.a = 1f;
            mesh.material.color = meshColor;
        }
    }

    public void PlayDropAnimation(float speed = -1f)
    {
        spawned = true;

        if (lootCollider)
        {
            lootCollider.enabled = false;
        }

        dropAnimation = true;
        // A negative speed selects the default of 3.
        dropVerticalSpeed = (speed < 0f) ? dropSpeed : speed;
        dropTargetPosition = transform.position;

        RaycastHit hit;
        //Raise slightly to avoid triggered objects on the ground
        Physics.Raycast(transform.position + (Vector3.up * 0.25f), Vector3.down, out hit, 10f, (int)Defines.layers.solidCollision);

        if (hit.collider)
        {
            dropTargetPosition.y = hit.point.y;
        }

        SaveGame.RegisterDynamicSaveable(this);
    }

    public void PlayDropAnimation(Vector3 startPosition, Vector3 targetPosition, float speed = -1f)
    {
        // Runs the plain drop first to disable the collider, raycast and register the pickup, then
        // replaces the speed and the start and target points it set.
        PlayDropAnimation();

        dropVerticalSpeed = (speed < 0f) ? dropSpeed : speed;

        dropPosition = startPosition;
        dropTargetPosition = targetPosition;

        dropTravelPath = 0f;
        dropTravelAnimation = true;
    }

    public void Pick(Creature creature, Inventory inventory)
    {
        // A pickup still in the air cannot be collected.
        if (dropAnimation) return;

        //Loot
        if (info.type == PickupType.lore)
            Level.Player1.LootLoreScroll(param);

        // A divine power pickup is refused while the inventory is full, and any item the creature
        // declines to loot stays in place. A lore scroll is recorded before either of these
        // checks.
        if (info.type == PickupType.divinePower && inventory.DivinePowerFull)
            return;

        if (!creature.LootItem(info, inventory, countTowardsBonus))
            return;

        if (info.type == PickupType.bonus && LiveData.IsStudioLevel)
            ProfileManager.IncreaseStat(ZENVOTRO.StatisticType.bonusItems, 1u);

        creature.GetFader().Blink(info.blinkColor);

        //Sounds
        SoundPlayer.PlaySound(info.lootSound, UnityEngine.Random.Range(0.95f, 1.05f), 1f, SoundPlayer.SoundChannelType.pickups);

        ActivatePowerNodes();

        //Destroy, notify
        SaveGame.FlagSaveable(this);

        //Effect
        Vector3 effectLocation = (pickupFxLocator) ? pickupFxLocator.position : (transform.position + (Vector3.up * 0.25f));
        GameObject.Instantiate(Defines.entitiesBank.generalPrefabs.pickupEffect, effectLocation, Quaternion.identity);

        if (info.type == PickupType.pigleton)
        {
            Level.OnPiggletonCollected();
        }

        if (info.type == PickupType.divinePower)
        {
            inventory.AddDivinePower(info.amount);
            Hud.ShowDivineMeter(true);
        }

        // The object is deactivated rather than destroyed, so SaveObject_Dynamic can record it as
        // taken through activeSelf.
        gameObject.SetActive(false);
    }

    public string SaveObject()
    {
        return saveable.ID.ToString();
    }

    /// <summary>
    /// Loading any saved entry simply hides the object, which matches how Pick flags the pickup
    /// when it is collected.
    /// </summary>
    public void LoadObject(ref string[] val)
    {
        gameObject.SetActive(false);
    }

    public Saveable GetSaveable() { return saveable; }

    //Dynamic loading
    public string SaveObject_Dynamic()
    {
        // Fields are type, item uid, position, bonus flag and taken flag (1 when inactive). While
        // dropping, six drop fields follow, with speed and path stored as truncated hundredths, so
        // a speed of -2.345 saves as -234.
        string value = ((int)SaveGame.DynamicType.pickup).ToString() + "=" + info.uid.ToString() + "=" + SaveGame.Vector3ToString(transform.position, "*");

        value += "=" + ((countTowardsBonus) ? "1" : "0") + "=" + ((this.gameObject.activeSelf) ? "0" : "1");

        if (dropAnimation)
        {
            value += "=" + ((dropAnimation) ? "1" : "0") + "=" + ((dropTravelAnimation) ? "1" : "0") + "=" + ((int)(dropVerticalSpeed * 100)).ToString() + "=" + ((int)(dropTravelPath * 100)).ToString() + "=" + SaveGame.Vector3ToString(dropPosition, "*") + "=" + SaveGame.Vector3ToString(dropTargetPosition, "*");
        }

        return value;
    }

    public void LoadObject_Dynamic(ref string[] val)
    {
        SaveGame.RegisterDynamicSaveable(this);

        transform.position = SaveGame.StringToVector3(val[2], "*");
        countTowardsBonus = (val[3] == "1");

        if (val[4] == "1")
        {
            gameObject.SetActive(false);
            return;
        }

        // Five fields mean the pickup had landed. Indices 5 to 10 restore a drop in progress, with
        // the collider off until it lands.
        if (val.Length <= 5)
            return;

        dropAnimation = (val[5] == "1");
        dropTravelAnimation = (val[6] == "1");
        dropVerticalSpeed = int.Parse(val[7]) / 100f;
        dropTravelPath = int.Parse(val[8]) / 100f;
        dropPosition = SaveGame.StringToVector3(val[9], "*");
        lootCollider.enabled = false;
        dropTargetPosition = SaveGame.StringToVector3(val[10], "*");

        spawned = true;
    }

    public void IgnoreBonus()
    {
        countTowardsBonus = false;
    }
}
