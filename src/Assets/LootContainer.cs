/*
 * A container that can be opened once and gives its items either straight into an inventory or by
 * dropping them on the floor. Use runs the checks first: whether the chest is already open,
 * whether it is destroyed, whether the player holds the treasure key, and whether the first item's
 * stat is full. It then loots, plays its effects and marks itself opened. In floor mode, Update
 * spawns one item on each timer tick at a point picked at random from a row in front of the chest.
 * SaveObject writes the opened flag, the spawn count and the timer time, and LoadObject reapplies
 * the visuals of being opened.
 */
using UnityEngine;

public class LootContainer : Interactable, ISaveable
{
    [SerializeField] private Color blinkColor = Color.white;
    [SerializeField] private KeyType keyRequirement = KeyType.none;
    /// <summary>
    /// -1 leaves the atlas unchanged; any value above -1 is the frame set on textureAtlas when
    /// opened, both in Use and on load.
    /// </summary>
    [SerializeField] private int atlasFrameOnOpend = -1;

    private Saveable saveable = new Saveable();

    [Header("Settings")]
    [SerializeField] private bool blinkOnLoot;
    [SerializeField] private bool useLootBlinkColor;
    [SerializeField] private bool dropItemsOnFloor;
    [SerializeField] private bool animationOnLoot;

    [Header("Audio")]
    [SerializeField] private AudioClip lootSound;
    [SerializeField] private AudioClip lootSpitSound;

    [Header("Links")]
    [Tooltip("If destructable is set, it will check if object is destroyed before trying to loot")]
    [SerializeField] private Destructable destructable;
    [SerializeField] private Container container;
    [SerializeField] private ParticleSystem particles;

    [Header("Material Texture Atlas")]
    [SerializeField] private MeshTextureAtlas textureAtlas;

    private bool opened;
    /// <summary>
    /// Built lazily and used up as items drop, so no two items land on the same point. After five
    /// drops the list is empty and Update builds a fresh row.
    /// </summary>
    private System.Collections.Generic.List<Vector3> dropLocations = null;
    private IntervalTimer dropTimer;
    private int itemsSpawned = 0;

    private void Start()
    {
        dropTimer = new IntervalTimer();
        // Paces the floor drops in Update; its current time is also saved.
        dropTimer.Initialize(0.25f, 0.1f);

        if(keyRequirement == KeyType.treasure)
        {
            Minimap.PaintPixel(
                transform.position.x, 
                transform.position.z, 
                Mathf.RoundToInt(transform.position.y) + 3,
                opened ? Minimap.PixelType.white : Minimap.PixelType.treasureChestGold);

            Level.AddGoldenChest();
        }
    }

    void GenerateDropLocations()
    {
        // Keeps an unused row so reopening or loading does not reset points already in use.
        if (dropLocations != null && dropLocations.Count > 0)
            return;

        dropLocations = new System.Collections.Generic.List<Vector3>();

        float rectSize = 1.0f;
        int locCount = 5;
        // With size 1 and count 5 the spacing is 0.2, so the sideways offsets are -0.5, -0.3,
        // -0.1, 0.1 and 0.3 along transform.right, each 0.35 ahead of the chest.
        float locSperation = rectSize / locCount;

        for (int i = 0; i < locCount; i++)
        {
            Vector3 loc = transform.position + transform.forward * 0.35f;
            loc += (-rectSize * 0.5f + locSperation * i) * transform.right;
            dropLocations.Add(loc);
        }
    }

    public override bool Use(Creature creature, Inventory targetInventory)
    {
        // Once opened, every later Use fails and the action label is hidden.
        if (opened)
            return false;

        if (destructable)
        {
            if (destructable.IsDestroyed())
                return false;
        }

        if (keyRequirement == KeyType.treasure)
        {
            if (!Level.GetPlayer(0).Inventory.HasKey(KeyType.treasure))
            {
                Notification.Show("You need a <color=#FFBB00>Treasure Key</color>", Notification.Type.warning, 1.5f);
                return false;
            }
        }

        if(dropItemsOnFloor)
            GenerateDropLocations();

        if(animationOnLoot)
            TransformAnimator.PlayBlinkAnimation(transform, 7f, -0.05f);

        if (targetInventory != null)
        {
            // An empty container still opens, plays its effects and counts as a treasure unlock.
            if(container.items.Count > 0)
            {
                // Floor mode skips the full-stat check because items are not handed over directly.
                if (!dropItemsOnFloor)
                {
                    //check first item. If it needs full progress and creature is full...
                    bool process = true;

                    // Only the first item decides. A refusal leaves the chest closed, so it can be
                    // used again once the stat drops.
                    if (container.items[0].type == PickupType.health && creature.FullHealth)
                    {
                        Notification.Show("Health is full", Notification.Type.warning);
                        process = false;
                    }
                    else if (container.items[0].type == PickupType.healthExtra && creature.FullHealthExtra)
                    {
                        Notification.Show("Health is full", Notification.Type.warning);
                        process = false;
                    }
                    else if (container.items[0].type == PickupType.armor && creature.FullArmor)
                    {
                        Notification.Show("Armor is full", Notification.Type.warning);
                        process = false;
                    }
                    else if (container.items[0].type == PickupType.armorExtra && creature.FullArmorExtra)
                    {
                        Notification.Show("Armor is full", Notification.Type.warning);
                        process = false;
                    }

                    if (!process)
                    {
                        SoundPlayer.PlaySound(Game.Sounds.invalidUse, SoundPlayer.SoundChannelType.ui, 1f);
                        return false;
                    }
                }

                if (blinkOnLoot)
                {
                    if(useLootBlinkColor)
                    {
                        CameraFader fader = creature.GetFader();
                        fader.Blink(container.items[0].blinkColor, false);
                    }
                    else
                    {
                        CameraFader fader = creature.GetFader();
                        fader.Blink(blinkColor, false);
                    }
                }

                if (!dropItemsOnFloor)
                {
                    // Every item is looted at once, including later items whose stat may already
                    // be full.
                    foreach (var item in container.items)
                        creature.LootItem(item, targetInventory, true);
                }
            }
        }

        if (keyRequirement == KeyType.treasure)
        {
            Level.OnGoldenChestUnlocked();

            Minimap.PaintPixel(
                transform.position.x, 
                transform.position.z, 
                Mathf.RoundToInt(transform.position.y) + 3,
                Minimap.PixelType.white);

            if (Level.AllGoldenChestsOpend)
                ZENVOTRO.Achievements.AchieveSafe("fortunefinder");
        }

        if(particles)
            particles.gameObject.SetActive(true);

        // Set before flagging the save so the open state is what gets saved. It also lets Update
        // start dropping items.
        opened = true;

        SaveGame.FlagSaveable(this);

        if (atlasFrameOnOpend > -1)
            textureAtlas.SetTextureFrame(atlasFrameOnOpend);

        SoundPlayer.PlaySound(lootSound, 1f);

        return true;
    }

    private void Update()
    {
        // Drops happen only after opening and only in floor mode.
        if (!opened || !dropItemsOnFloor)
            return;

        if (!dropTimer.Ticks())
            return;

        // At most one item spawns per timer tick.
        if (itemsSpawned < container.items.Count)
        {
            if (dropLocations == null || dropLocations.Count == 0)
                GenerateDropLocations();

            TransformAnimator.PlayBlinkAnimation(transform, 5f, 0.15f);

            int locationIndex = Random.Range(0, dropLocations.Count);

            // An item with no prefab still uses up a drop point and counts as spawned.
            if(container.items[itemsSpawned].prefab)
            {
                GameObject obj = Instantiate(container.items[itemsSpawned].prefab, transform.position, Quaternion.identity);
                Pickup pickup = obj.GetComponent<Pickup>();
                pickup.PlayDropAnimation(transform.position, dropLocations[locationIndex]);
            }

            dropLocations.RemoveAt(locationIndex);

            itemsSpawned++;

            // Disabling the component stops Update once the last item is out.
            if (itemsSpawned >= container.items.Count)
                enabled = false;

            SoundPlayer.PlaySoundOnPosition(lootSpitSound, transform.position, 1f, Random.Range(0.9f, 1.1f));
        }
    }

    internal override bool CanShowActionLabel()
    {
        if (opened)
            return false;

        return true;
    }

    public string SaveObject()
    {
        // For example, ID "c7", opened, 2 items spawned and a timer time of 0.378 give
        // "c7=1=2=37". The time is stored in hundredths, with the remainder cut off by the int
        // cast.
        return
            saveable.ID + "="
            + (opened ? "1" : "0") + "="
            + itemsSpawned.ToString() + "="
            + ((int) (dropTimer.CurrentTime*100)).ToString()
            ;
    }

    public void LoadObject(ref string[] val)
    {
        // val[1] is the opened flag written by SaveObject.
        if (val[1] == "1")
        {
            if (atlasFrameOnOpend > -1)
                textureAtlas.SetTextureFrame(atlasFrameOnOpend);

            if (keyRequirement == KeyType.treasure)
            {
                Minimap.PaintPixel(
                    transform.position.x, 
                    transform.position.z, 
                    Mathf.RoundToInt(transform.position.y) + 3,
                    Minimap.PixelType.white);

                Level.OnGoldenChestUnlocked();
            }

            opened = true;

            if(dropItemsOnFloor)
                GenerateDropLocations();
        }

        // Restoring the count makes Update continue from the next item that has not dropped yet.
        itemsSpawned = int.Parse(val[2]);

        // A string with only three fields leaves the timer as it is.
        if(val.Length >= 4)
            dropTimer.SetTime(int.Parse(val[3]) / 100f);
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }
}
