/*
 * Models a breakable, optionally searchable world object whose health drives its visuals, loot,
 * sounds, particles and save state. Damage lowers health, CheckVisuals picks an atlas frame or
 * mesh animation through GetHealthFrame, and reaching zero runs Break. Break either hands off to a
 * linked gravity object or runs OnBreak, drops loot and spawned objects and fires OnBroken.
 * Searching goes through a callback registered on the Searchable, which drops the container's
 * items and then disables searching. SaveObject writes '='-separated fields that LoadObject reads
 * back by position, restoring health through UpdateVisualsFromHealth so no sounds, drops or
 * OnBroken replay.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

public class Destructable : MonoBehaviour, ISaveable {
    [Header("Settings")]
    [SerializeField]
    int health = 1;
    [SerializeField]
    string changeLayerOnDestroy;
    [SerializeField]
    bool destroyColliderOnEnd = true;
    [SerializeField]
    bool destroyOnBreak;
    [SerializeField]
    bool blinkOnDamage;
    [SerializeField]
    bool hideOnZeroHealthLoad;
    [SerializeField]
    float destroyDelay = 1;
    [SerializeField]
    Container lootContains;
    [SerializeField]
    LootContainer lootContainer;
    [SerializeField]
    bool useShakeInfoOnDestroy;
    [SerializeField]
    bool fragile;
    [SerializeField]
    bool countTowardsAchievement;
    [SerializeField]
    ShakeInfo destroyShake;
    [SerializeField]
    GameObject specialPrefab;
    [SerializeField]
    Searchable searchable;
    public bool canBePushed;

    [Header("Links")]
    [SerializeField]
    Collider objectCollider;
    [SerializeField]
    MeshRenderer meshRenderer;
    [SerializeField]
    MaterialType materialType;
    [Tooltip("Last one in the array is destroyed texture")]
    [SerializeField]
    MeshTextureAtlas meshTextureAtlas;
    [SerializeField]
    MeshAtlasAnimation meshTextureAnimation;
    /// <summary>
    /// An entry applies once health is at or below its atHealth; when several apply, GetHealthFrame
    /// uses the one with the smallest atHealth.
    /// </summary>
    public DamagedFrames[] damagedFrames;

    /// <summary>
    /// When meshAnimation is set and an animator is linked, it takes priority over atlasFrame;
    /// enableGameObject is switched on whenever the entry is chosen.
    /// </summary>
    [Serializable]
    public struct DamagedFrames {
        public int atHealth;
        public int atlasFrame;
        public string meshAnimation;
        public GameObject enableGameObject;
    };

    public bool Fragile {
        get {
            return fragile;
        }
    }

    public bool useNextMeshAtlasFrameOnDamage;
    [Tooltip("Eg. this can be loot or even enemy")]
    public GameObject[] dropOnDestroy;
    [Tooltip("What transform is the parent of the loot drop (can be null)")]
    [SerializeField]
    Transform dropParent;
    [SerializeField]
    Transform dropLocation;

    [Header("Audio")]
    [SerializeField]
    AudioClip damagedSound;
    [SerializeField]
    AudioClip destroySound;

    [Header("Particles")]
    [SerializeField]
    Transform particleDropLocator;
    [SerializeField]
    ParticleInfo damageParticleInfo;
    [SerializeField]
    ParticleInfo destroyParticleInfo;
    [SerializeField]
    int particlesOnDamage = 1;
    [SerializeField]
    int particlesOnDestroy = 2;
    [SerializeField]
    float particleHorizontalVariation;
    [SerializeField]
    float particleVerticalVariation;

    public Vector3 DropLocationPos {
        get {
            if (!dropLocation) return transform.position;
            return dropLocation.transform.position;
        }
    }

    public MaterialType MaterialType {
        get {
            return materialType;
        }
    }

    public int Health {
        get {
            return health;
        }
    }

    [SerializeField]
    Transform targetWall;
    /// <summary>
    /// Set by OnBreak, or directly by Break when a gravity object takes over; once true, Damage
    /// ignores hits and SpawnParticles uses the destroy settings.
    /// </summary>
    bool broken;
    /// <summary>
    /// Saved as the third field, but LoadObject restores it only while health is above zero.
    /// </summary>
    bool searched;
    public bool useDefaultShakeOnDestroy = true;

    [SerializeField]
    RetroLight lightSource;
    [SerializeField]
    GravityObject gravityObject;

    [Header("Callbacks")]
    [SerializeField]
    UnityEvent OnBroken;
    [SerializeField]
    UnityEvent OnLoad;
    [SerializeField]
    UnityEvent OnDamaged;
    /// <summary>
    /// Damage and OnSearched check Flagged before calling SaveGame.FlagSaveable, so only the first
    /// effect on the object flags it.
    /// </summary>
    Saveable saveable = new Saveable();

    /// <summary>
    /// Update mirrors this chunk's active state onto the renderer; with no chunk assigned,
    /// visibility is left alone.
    /// </summary>
    [NonSerialized]
    public Chunk chunk;

    /// <summary>
    /// An empty container means there is nothing to find, so searching is disabled up front; that
    /// also nulls searchable, so no use callback is registered afterwards.
    /// </summary>
    void Start() {
        Level.AddDestructable(this);

        if (lootContains) {
            if (lootContains.Empty) {
                searched = true;
                DisableSearchable();
            }
        }

        if (searchable) {
            searchable.RegisterOnUseAction(() => OnSearched());
        }
    }

    /// <summary>
    /// Drops the loot, picks the success or fail sound from whether anything dropped, blinks the
    /// object, then disables searching so it cannot be searched twice.
    /// </summary>
    void OnSearched() {
        //Only save object if this is the first time we have effect on this object
        if (!saveable.Flagged) SaveGame.FlagSaveable(this);

        if (DropItems()) {
            SoundPlayer.PlaySound(Game.Sounds.objectSearchSuccess, UnityEngine.Random.Range(0.9f, 1.10f), 0.7f);
        } else {
            SoundPlayer.PlaySound(Game.Sounds.objectSearchFail, UnityEngine.Random.Range(1.1f, 1.1f), 0.6f);
        }

        TransformAnimator.PlayBlinkAnimation(transform, 6, -0.05f);

        searched = true;
        DisableSearchable();
    }

    /// <summary>
    /// Clearing the container makes any later DropItems call (for example from Break) spawn
    /// nothing.
    /// </summary>
    void DisableSearchable() {
        searched = true;

        if (searchable) searchable.SetUsed();
        if (lootContains) lootContains.items.Clear();
        searchable = null;
    }

    /// <summary>
    /// Finds the applicable damage frame: with entries at 3 and 1 and health 2, only the 3 entry
    /// applies; at health 1 both apply and the 1 entry wins. Returns -1 when an animation was
    /// started or is already playing, so the caller keeps the current atlas frame.
    /// </summary>
    int GetHealthFrame() {
        int lowestHealthLimit = -1;
        int choosenFrame = -1;
        for (int i = 0; i < damagedFrames.Length; i++) {
            DamagedFrames df = damagedFrames[i];
            if (health <= df.atHealth && health <= df.atHealth) {
                if (lowestHealthLimit == -1 || lowestHealthLimit > df.atHealth) {
                    choosenFrame = i;
                    lowestHealthLimit = df.atHealth;
                }
            }
        }

        // Health is above every threshold, so no frame change is applied.
        if (choosenFrame == -1) return -1;

        var dmgFrame = damagedFrames[choosenFrame];

        if (dmgFrame.enableGameObject) {
            dmgFrame.enableGameObject.gameObject.SetActive(true);
        }

        if (health >= 0 && !string.IsNullOrEmpty(dmgFrame.meshAnimation) && meshTextureAnimation != null) {
            if (meshTextureAnimation.IsCurrentAnimation(dmgFrame.meshAnimation)) {
                //Let animation be played until it's over
            } else {
                meshTextureAnimation.PlayAnimation(dmgFrame.meshAnimation, null);
                return -1;
            }
        } else {
            // A plain atlas frame replaces any running animation, so the animation is stopped
            // before the frame is returned.
            if (meshTextureAnimation && meshTextureAnimation.Playing) meshTextureAnimation.Stop();
            return dmgFrame.atlasFrame;
        }
        

        return -1;
    }

    /// <summary>
    /// The destroy-sound cap of four is shared by every instance because soundsPlayed is static.
    /// </summary>
    void Break() {
        if (soundsPlayed < 4) {
            SoundPlayer.PlaySoundOnPosition(destroySound, transform.position, 1, UnityEngine.Random.Range(0.9f, 1.1f));
            soundsPlayed++;
        }

        // With a gravity object the object only starts falling: broken is set, but OnBreak, loot
        // drops, OnBroken and the other break steps below are skipped.
        if (gravityObject) {
            gravityObject.enabled = true;
            broken = true;
            return;
        }

        if (countTowardsAchievement && LiveData.IsStudioLevel) {
            ProfileManager.IncreaseTemporaryStat(ZENVOTRO.StatisticType.brokenObjects, 1);
        }

        OnBreak();

        if (lightSource) {
            lightSource.Disable();
        }

        DropItems();

        // Each object spawns at dropLocation or this object's position, is nudged 0.05 along
        // dropParent's forward when a parent exists, and is parented under it.
        if (dropOnDestroy.Length > 0) {
            foreach (GameObject dropItem in dropOnDestroy) {
                Vector3 spawnPos = transform.position;
                if (dropLocation) spawnPos = dropLocation.position;
                if (dropParent) spawnPos += dropParent.forward * 0.05f;

                GameObject objDropped = null;

                if (dropParent) objDropped = Instantiate<GameObject>(dropItem, spawnPos, Quaternion.identity, dropParent);
                else objDropped = Instantiate<GameObject>(dropItem, spawnPos, Quaternion.identity, dropParent);

                // Only spawned objects that carry a Pickup play the drop animation.
                var pickup = objDropped.GetComponent<Pickup>();
                if (pickup) pickup.PlayDropAnimation();
            }
        }

        // Runs after DropItems so the container is already emptied when it is cleared and the
        // searchable marked used.
        DisableSearchable();

        OnBroken.Invoke();

        if (useShakeInfoOnDestroy) {
            CameraShake.Shake(destroyShake, GameUtil.GetShakeFactor(transform.position, Level.GetPlayer(0).transform.position));
        }

        if (destroyOnBreak) {
            if (meshRenderer) meshRenderer.enabled = false;
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sets health without sounds, particles or drops; with updateHealth, a zero value still breaks
    /// the object through UpdateVisualsFromHealth.
    /// </summary>
    internal void SetHealth(int destHp, bool updateHealth = true) {
        health = destHp;
        if(updateHealth) UpdateVisualsFromHealth();
    }

    /// <summary>
    /// Spawns each container item at dropLocation, or 0.1 units from this object toward the player,
    /// plays its drop animation and clears the list so items drop once. Returns true only when
    /// something was spawned.
    /// </summary>
    bool DropItems() {
        if (lootContains != null) {
            if (lootContains.items.Count > 0) {

                foreach (var item in lootContains.items) {
                    Vector3 spawnPos = dropLocation != null ? dropLocation.position : transform.position + GameUtil.DirectionToPlayer(transform.position) * 0.1f;
                    var pickup = Instantiate<GameObject>(item.prefab, spawnPos, Quaternion.identity).GetComponent<Pickup>();
                    pickup.PlayDropAnimation();
                }
                lootContains.items.Clear();

                return true;
                
            }
        }
        return false;
    }

    /// <summary>
    /// The save flag is set even when already broken, because the check comes before the broken
    /// early return.
    /// </summary>
    public void Damage(int damage) {
        if (!saveable.Flagged) SaveGame.FlagSaveable(this);

        if (broken) return;
        health -= damage;
        // Clamps overkill: health 1 hit for 5 becomes 0, not -4, so the saved value never goes
        // negative.
        if (health < 0) health = 0;

        // Visuals update before Break so the final damage frame or animation is chosen first.
        CheckVisuals();

        if (health <= 0) {
            // Break sets broken in the gravity case, so returning here also skips SpawnParticles.
            bool procGravityBreaking = gravityObject != null;

            Break();
            if (procGravityBreaking) return; //Dont play any sounds if going into a gravity object (its playing on impact)
        } else {
            SoundPlayer.PlaySoundOnPosition(damagedSound, transform.position, 1f, UnityEngine.Random.Range(0.9f, 1.1f));

            if (blinkOnDamage) {
                TransformAnimator.PlayBlinkAnimation(transform, 6, -0.05f);
            }

            OnDamaged.Invoke();
        }

        // By now Break may have set broken, so a killing hit spawns the destroy particles instead
        // of the damage ones.
        SpawnParticles();
    }

    public static byte soundsPlayed;

    bool visible;
    /// <summary>
    /// The renderer is touched only when the chunk's active state changes, not every frame.
    /// </summary>
    void Update() {
        if (chunk == null) return;
        if (visible != chunk.IsActive()) {
            visible = chunk.IsActive();
            if (meshRenderer) meshRenderer.enabled = visible;
        }
    }

    /// <summary>
    /// With an atlas, either steps to the next frame regardless of health or uses the health frame;
    /// without one, GetHealthFrame still runs for its side effects on objects and animations.
    /// </summary>
    void CheckVisuals() {
        if (meshTextureAtlas) {
            int frame = useNextMeshAtlasFrameOnDamage ? meshTextureAtlas.CurrentFrame + 1 : GetHealthFrame();
            if (frame > -1) {
                meshTextureAtlas.SetTextureFrame(frame);
            }
        } else {
            GetHealthFrame(); 
        }

        // While a mesh animation is still playing the object stays visible so the animation can
        // finish.
        if (health <= 0) {
            //Hide on newer dest object load
            if (meshTextureAnimation == null || meshTextureAnimation.Playing == false) {
                if (destroyOnBreak || hideOnZeroHealthLoad) gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The count and ParticleInfo come from the destroy settings once broken, otherwise from the
    /// damage settings; a missing ParticleInfo spawns nothing.
    /// </summary>
    void SpawnParticles() {
        var pInfo = broken ? destroyParticleInfo : damageParticleInfo;
        if (pInfo == null) return;

        int particleCount = broken ? particlesOnDestroy : particlesOnDamage;
        for (int i = 0; i < particleCount; i++) {
            Vector3 particlePos = transform.position + Vector3.up * 0.4f;
            if (particleDropLocator) particlePos = particleDropLocator.position;
            // With a horizontal variation of 0.2, x and z each shift by a random amount in [-0.2,
            // 0.2].
            particlePos.x += UnityEngine.Random.Range(-particleHorizontalVariation, particleHorizontalVariation);
            particlePos.z += UnityEngine.Random.Range(-particleHorizontalVariation, particleHorizontalVariation);
            particlePos.y += UnityEngine.Random.Range(-particleVerticalVariation, particleVerticalVariation);
            ObjectsPool.Spawn_ParticleSmall(pInfo, particlePos);
        }
    }

    public bool IsDestroyed() {
        return broken;
    }

    public void SetTargetWall(Transform wallTransform) {
        targetWall = wallTransform;
    }

    /// <summary>
    /// Breaks without touching health, and deactivates the object even when destroyOnBreak is off
    /// or a gravity object ended Break early.
    /// </summary>
    public void ForceBreak() {
        Break();
        SpawnParticles();
        gameObject.SetActive(false);
    }

    public void RemoveObject() {
        Destroy(gameObject);
    }

    public void OnSpecialEvent() {
        Instantiate(specialPrefab, transform.position, Quaternion.identity);
    }

    /// <summary>
    /// Applies the lasting effects of destruction without sounds or loot, so the load path can
    /// reuse it.
    /// </summary>
    void OnBreak() {
        if (objectCollider) {
            // The layer only changes when the collider is kept; a destroyed collider is first
            // removed from the nav mesh build sources.
            if (!destroyColliderOnEnd && !string.IsNullOrEmpty(changeLayerOnDestroy)) {
                gameObject.layer = LayerMask.NameToLayer(changeLayerOnDestroy);
            }

            if (destroyColliderOnEnd) {
                LocalNavMeshBuilder.Instance.RemoveBuildSource(objectCollider);
                objectCollider.enabled = false;
                Destroy(objectCollider);
            }
        }

        // The minimap tile at the rounded wall x and z, floor of y plus 3, becomes a hole; the
        // reference is cleared so a second call does nothing.
        if (targetWall) {
            Level.GetPlayer(0).minimap.SetTileAndApply(Mathf.RoundToInt(targetWall.position.x), Mathf.RoundToInt(targetWall.position.z),
                Mathf.FloorToInt(targetWall.position.y) + 3, Minimap.TileType.hole);
            targetWall.gameObject.SetActive(false);
            targetWall = null;
        }

        if (meshTextureAnimation && !meshTextureAnimation.Playing) {
            meshTextureAnimation.enabled = false;
        }

        Level.RemoveDestructable(this);
        broken = true;
    }

    /// <summary>
    /// Format is ID=health=searched, plus gravity enabled, speed and height times 100 and active
    /// flag when a gravity object exists. Values are truncated: speed 1.234 is stored as 123.
    /// </summary>
    public string SaveObject() {
        string s = saveable.ID + "=" + health.ToString() + "=" + (searched ? "1" : "0");
        if (gravityObject) {
            s += "=" + (gravityObject.enabled ? "1" : "0");
            s += "=" + ((int)(gravityObject.Speed * 100)).ToString();
            s += "=" + ((int)(gravityObject.transform.position.y * 100)).ToString();
            s += "=" + (gameObject.activeSelf ? "1" : "0");
        }

        return s;
    }

    /// <summary>
    /// Load path: at zero health, breaks the object and switches off its light and mesh animation,
    /// then reapplies the damage visuals.
    /// </summary>
    void UpdateVisualsFromHealth() {
        if (health <= 0) {
            OnBreak();
            
            if (lightSource) {
                lightSource.Disable();
            }
            if(meshTextureAnimation) meshTextureAnimation.enabled = false;
        }

        CheckVisuals();
        if (health == 0 && hideOnZeroHealthLoad) gameObject.SetActive(false);
    }

    /// <summary>
    /// Reads the fields by the positions SaveObject writes them.
    /// </summary>
    public void LoadObject(ref string[] val) {
        health = int.Parse(val[1]);
        UpdateVisualsFromHealth();

        if (health > 0 && val[2] == "1") {
            DisableSearchable();
        }

        // Gravity fields are read only when more than three fields were saved; a stored speed of 0
        // leaves the current speed, and a height of 250 becomes y 2.5.
        if (gravityObject && val.Length > 3) {
            gravityObject.enabled = val[3] == "1";
            if (val[4] != "0") {
                gravityObject.SetSpeed(int.Parse(val[4]) / 100f);
            }
            var pos = gravityObject.transform.position;
            pos.y = int.Parse(val[5]) / 100f;
            gravityObject.transform.position = pos;
            if (val[6] == "0") gameObject.SetActive(false);
        }

        // Fires after all state is restored so listeners see the loaded values.
        OnLoad.Invoke();
    }

    public Saveable GetSaveable() {
        return saveable;
    }
}
