/*
 * Implements a melee mace whose damage is applied from animation events, not from the fire call
 * itself. OnFire only starts the swing, or declines while the alternate key is held. OnUpdate
 * feeds that key state into the animator's "alt" flag, and the animation then calls
 * OnFireAnimationEvent for a single ray strike or OnAltFireAnimationEvent for a sphere sweep. Both
 * strikes use CheckForDestructible and the Damage property, which doubles while raw mana is held,
 * and both spend raw mana when they hit creatures. Creature hits raise a blood level shown as a
 * sprite, which drops one step per interval while the mace is not the first player's active
 * weapon.
 */
using ZENVOTRO;
using UnityEngine;
using UnityEngine.UI;

public class WeaponMace : Weapon
{
    [Header("Weapon Mace")]
    [SerializeField]
    private Animator rightHandAnimator;
    [SerializeField]
    private GameObject hitFxPrefab;
    [SerializeField]
    private GameObject hitFxBigPrefab;
    [SerializeField]
    private Sprite[] bloodySprites;
    [SerializeField]
    private Image image;
    [SerializeField]
    private Transform directionTransform;
    [SerializeField]
    private Transform magicGlow;

    [SerializeField]
    private float bloodLevelDecreaseInterval = 4f;
    public bool useIdleAnimation = true;

    [Header("Audio")]
    [SerializeField]
    private AudioClip attackSound;
    [SerializeField]
    private AudioClip attackSoundStrong;
    [SerializeField]
    private AudioClip hitEmpty;
    [SerializeField]
    private AudioClip hitMagic;
    [SerializeField]
    private AudioClip[] hitMeat;

    [SerializeField]
    private GameObject magicFX;

    private Creature creatureWielder;

    /// <summary>
    /// Current index into bloodySprites, kept between 0 and maxBloodLevel by OnCreatureHit and
    /// UpdateInactive.
    /// </summary>
    private int bloodLevel;
    private int maxBloodLevel;
    private float bloodLevelDecreaseTimer;
    /// <summary>
    /// Set by OnFire and cleared once fireCooldown drops; while it is set, OnUpdate leaves the
    /// "alt" animator flag untouched.
    /// </summary>
    private bool primaryAttackInAction;

    public override Animator WeaponAnimator => rightHandAnimator;
    /// <summary>
    /// Last raw mana count seen by OnUpdate; starting at -10 means the first update sees a change
    /// from any non-negative count and refreshes the glow and HUD.
    /// </summary>
    private int lastAmmo = -10;

    protected override void OnStart()
    {
        // With N sprites the highest usable index is N - 1, e.g. 4 sprites allow blood levels 0 to
        // 3.
        maxBloodLevel = bloodySprites.Length - 1;
        // The wielder defaults to the first player until OnFire or OnSecondary passes the actual
        // creature; hit sounds play on its audio source.
        creatureWielder = Level.Player1;
        base.OnStart();
    }

    public override void UpdateInactive()
    {
        // The blood level drops only while this is not the first player's active weapon, so it
        // stays put while the mace is in hand.
        if (Level.GetPlayer(0).ActiveWeapon == this) return;
        
        if (bloodLevel > 0)
        {
            bloodLevelDecreaseTimer -= Time.deltaTime;
            if (bloodLevelDecreaseTimer < 0)
            {
                // Resetting the timer makes each step wait a full interval; with the default 4
                // seconds, level 3 falls back to 0 after about 12 seconds.
                bloodLevelDecreaseTimer = bloodLevelDecreaseInterval;
                
                --bloodLevel;

                UpdateBloodLevel();
            }
        }
    }

    public override bool OnSecondary(Inventory inventory, Creature creature)
    {
        // Only records the wielder; returning false means the press itself fires nothing, because
        // the alternate strike is driven by the held key through altKeyHeld.
        creatureWielder = creature;
        return false;
    }

    /// <summary>
    /// True while a secondary is available and the first player holds either the secondary key or
    /// the quick mace key.
    /// </summary>
    private bool altKeyHeld => SecondaryAvailable && (Level.Player1.SecondaryKeyHeld || Level.Player1.QuickActionMaceKeyHeld);

    protected override void OnUpdate()
    {
        int ammo = player.Inventory.GetAmmo(AmmoType.rawMana);
        // The glow, ammo UI and HUD ammo label are refreshed only when the raw mana count changes,
        // not every frame.
        if (lastAmmo != ammo)
        {
            lastAmmo = ammo;
            bool mustBeActive = ammo > 0;
            if (this.magicGlow.gameObject.activeSelf != mustBeActive)
            {
                this.magicGlow.gameObject.SetActive(mustBeActive);
            }
            UpdateUi(player.Inventory);

            player.hud.bitLabelAmmo.gameObject.SetActive(ammo != 0);
        }

        // Once the fire cooldown ends, the swing counts as finished, which lets the next block
        // drive the alt flag again.
        if (primaryAttackInAction && !fireCooldown)
        {
            primaryAttackInAction = false;
        }

        if (!primaryAttackInAction)
        {
            WeaponAnimator.SetBool("alt", altKeyHeld);
        }
    }
    
    private void UpdateBloodLevel()
    {
        // Relies on callers to keep bloodLevel within 0 to maxBloodLevel.
        image.sprite = bloodySprites[bloodLevel];
    }

    public override bool OnFire(Inventory inventory, Creature creature)
    {
        creatureWielder = creature;

        // While the alt key is held, a primary press clears the animator's "alt" flag and reports
        // that no primary shot was fired.
        if (altKeyHeld)
        {
            WeaponAnimator.SetBool("alt", false);
            return false;
        }
        
        rightHandAnimator.Play("mace-swing");
        SoundPlayer.PlaySoundOnce(creature.audioSource, attackSound, 0.5f, Random.Range(0.9f, 1f));
        primaryAttackInAction = true;
        return true;
    }

    /// <summary>
    /// Base damage is doubled while any raw mana is held and doubled again under the weapon power
    /// consumable; e.g. base 10 gives 10, 20 or 40.
    /// </summary>
    private int Damage => info.damage * (player.Inventory.GetAmmo(AmmoType.rawMana) > 0 ? 2 : 1)
        * (player.consumableInterface.WeaponPower ? 2 : 1);
    
    /// <summary>
    /// Returns true when the collider was handled as a shootable switch or a destructible, and
    /// callers then skip their own wall effects. damageMultiplier scales Damage and the product is
    /// truncated to int, e.g. Damage 20 times 2 gives 40.
    /// </summary>
    private bool CheckForDestructible(ref RaycastHit hit, float damageMultiplier = 1f)
    {
        // Colliders with the "ss" tag are handled as a ShootableSwitch and take no damage.
        if (hit.collider.tag == "ss")
        {
            hit.collider.GetComponent<ShootableSwitch>().Hit();

            // Effects spawn 0.1 units back along the swing direction, so they appear in front of
            // the struck surface.
            Instantiate(hitFxPrefab, hit.point - directionTransform.forward * 0.1f, Quaternion.identity);
		
            SoundPlayer.PlaySound(creatureWielder.audioSource, hitEmpty);
		
            CameraShake.Shake(0.02f, 0.05f, 0.2f);
            return true;
        }

        var destructable = hit.collider.GetComponent<Destructable>();
        if (destructable == null) return false;
        
        destructable.Damage((int)(Damage * damageMultiplier));

        // The magic hit sound plays whenever any raw mana is held, whether or not this hit spends
        // mana.
        if (player.Inventory.HasAmmo(AmmoType.rawMana))
        {
            creatureWielder.audioSource.PlayOneShot(hitMagic);    
        }

        if (destructable.MaterialType == MaterialType.meat)
        {
            SoundPlayer.PlaySound(creatureWielder.audioSource, ref hitMeat);
            Instantiate(Game.Defines.hitBloodObjectFx, hit.point - directionTransform.forward * 0.1f * Random.Range(-0.1f, 0.1f), Quaternion.identity);
        }
        else if (destructable.MaterialType == MaterialType.bones)
        {
            SoundPlayer.PlaySound(creatureWielder.audioSource, ref hitMeat);
            Instantiate(Game.Defines.hitSkeletonObjectFx, hit.point - directionTransform.forward * 0.1f * Random.Range(-0.1f, 0.1f), Quaternion.identity);
        }
        else
        {
            Instantiate(hitFxPrefab, hit.point - directionTransform.forward * 0.1f, Quaternion.identity);
            SoundPlayer.PlaySound(creatureWielder.audioSource, hitEmpty);
        }
        
        // The stronger shake is used only when the hit destroyed the object and the object has
        // opted into the default destroy shake.
        if (destructable.IsDestroyed() && destructable.useDefaultShakeOnDestroy)
        {
            CameraShake.Shake(0.02f, 0.05f, 0.2f);
        }
        else
        {
            CameraShake.Shake(0.015f, 0.04f, 0.1f);
        }
        
        return true;
    }
    

    /// <summary>
    /// Called by the alternate swing animation. It sweeps a sphere ahead of the player and damages
    /// each creature not on the player team that no solid wall hides. If any creature was hit, it
    /// charges raw mana once. Otherwise it falls back to a single ray against solid geometry.
    /// </summary>
    public void OnAltFireAnimationEvent()
    {
        // The strike origin sits 0.55 units above the weapon center; the primary strike uses the
        // same offset.
        Vector3 weaponOwnerCenter = player.WeaponCenter.position + Vector3.up * 0.55f;
        // Mana is read before the cost is taken, so the magic effect below still shows when this
        // strike spends the last mana.
        int ammo = player.Inventory.GetAmmo(AmmoType.rawMana);
        RaycastHit hit;
        bool fireWasTriggered = false;

        // The sphere radius is 80% of hitRange and the sweep distance 50%; e.g. hitRange 2 gives a
        // radius of 1.6 swept 1 unit.
        var hits = Physics.SphereCastAll(weaponOwnerCenter, info.hitRange * 0.8f, directionTransform.forward, 
            info.hitRange * 0.5f, Game.Defines.layers.objects);

        // The mana bonus is decided once, before the loop: at least 10 mana gives push strength
        // 1.2 to every creature in this sweep, otherwise 0.5.
        var ammoCost = 10;
        
        //Check if there are more close by Creatures and destructibles at the same time
        bool alwaysWithManaBonus = player.Inventory.GetAmmo(AmmoType.rawMana) >= ammoCost;
        foreach (var h in hits)
        {
            RaycastHit hit2;
            // A solid collider nearer along the forward ray than this hit hides it, so a wall
            // between the player and a target shields that target.
            var wallBlocking = Physics.Raycast(weaponOwnerCenter, directionTransform.forward, out hit2, h.distance, Game.Defines.layers.solidCollision);
            if (wallBlocking && hit2.distance < h.distance) continue;
            
            RaycastHit hitD = h;
            // Each swept collider is first offered to CheckForDestructible at double damage; the
            // creature handling below runs whatever that check returns.
            bool hitDestructible = CheckForDestructible(ref hitD, 2);

            Creature creature = hitD.collider.GetComponent<Creature>();
            if (creature == null || creature.Team == Team.Player) continue;
            
            Vector3 dir = (creature.transform.position + Vector3.up * 0.5f) - (directionTransform.position + Vector3.up * 0.5f);
            Vector3 spread = new Vector3(dir.z, dir.y + Random.Range (-0.1f, 0.1f), dir.x).normalized;
            if (creature.info.fxHit != null)
            {
                Instantiate(creature.info.fxHit,
                    (creature.transform.position + Vector3.up*0.5f) + dir*0.1f + spread * Random.Range(-0.1f, 0.1f), Quaternion.identity);
            }
            
            // Creatures take twice Damage here, e.g. 40 when Damage is 20, with the hit source
            // placed 0.8 units above the strike origin.
            creature.Damage(Damage*2, weaponOwnerCenter + Vector3.up * 0.8f, ElementalEffect.none);

            float strength = alwaysWithManaBonus ? 1.2f : 0.5f;
            if (creature.CanBePushed)
            {
                var forward = directionTransform.forward;
                // With the bonus, strength 1.2 gives push values 0.54 and 3.6; without it, 0.5
                // gives 0.4 and 3.25.
                PushManager.Push(creature.transform,0.3f + 0.2f * strength, 3f + 0.5f * strength, forward, 0.3f);
            }
                
            UpdateAmmoLabel(player.Inventory);
            // The magic sound is skipped when CheckForDestructible has already handled this
            // collider.
            if (!hitDestructible && alwaysWithManaBonus)
            {
                creatureWielder.audioSource.PlayOneShot(hitMagic);    
            }

            if (hitMeat.Length > 0)
            {
                int index = Random.Range(0, hitMeat.Length);
                SoundPlayer.PlaySound(creatureWielder.audioSource, hitMeat[index]);
            }
                
            // Killing blows shake harder and, on studio levels, add to the enemies-maced
            // statistic.
            if (!creature.Alive)
            {
                CameraShake.Shake(0.03f, 0.05f, 0.2f);
                if (LiveData.IsStudioLevel)
                    ProfileManager.IncreaseStat(StatisticType.enemiesMaced, 1u);
            }
            else
            {
                CameraShake.Shake(0.015f, 0.04f, 0.1f);
            }
            
            OnCreatureHit();
            hitDestructible = true;
            fireWasTriggered = true;
        }

        // Mana is taken once per sweep, not once per creature, and only if at least one creature
        // was hit.
        if (fireWasTriggered)
        {
            player.Inventory.TakeAmmo(AmmoType.rawMana, ammoCost);
            
            if (ammo > 0)
            {
                ObjectsPool.GetPooledObject(magicFX).transform.position = weaponOwnerCenter + directionTransform.forward * 0.25f;
            }

            return;
        }
        

        // With no creature hit, the strike becomes a plain ray over the full hitRange against
        // solid geometry; hit stays default when nothing is struck, so the collider check guards
        // the rest.
        Physics.Raycast(weaponOwnerCenter, directionTransform.forward, out hit, info.hitRange, Game.Defines.layers.solidCollision);
        if (hit.collider)
        {
            if (CheckForDestructible(ref hit))
            {
                return;
            }
            
            GameWall wall = hit.collider.GetComponentInChildren<GameWall>();
            // Only breakable fence walls break; any other surface gets a small smoke splash.
            if (wall != null && wall.FenceType && wall.Breakable)
            {
                wall.BreakGlass(hit.normal);
                SoundPlayer.PlaySound(creatureWielder.audioSource, hitEmpty);
            }
            else
            {
                Instantiate(Game.Defines.smokeSplashSmallFx, hit.point - directionTransform.forward * 0.15f, 
                    Quaternion.identity);
		
                SoundPlayer.PlaySound(creatureWielder.audioSource, hitEmpty);
            }
            
            CameraShake.Shake(0.015f, 0.04f, 0.1f);
        }
    }

    /// <summary>
    /// Called by the primary swing animation. It casts one ray against solid geometry and one
    /// against objects, and strikes the object when it lies nearer than any wall. Otherwise the
    /// wall hit is handled the same way as the alternate strike's fallback.
    /// </summary>
    public void OnFireAnimationEvent()
    {
        Vector3 weaponOwnerCenter = player.WeaponCenter.position + Vector3.up * 0.55f;
        
        //Check if there is any wall ahead, that blocks the enemy
        RaycastHit hitWall;
        RaycastHit hitTarget;
        Physics.Raycast(weaponOwnerCenter, directionTransform.forward, out hitWall, info.hitRange, Game.Defines.layers.solidCollision);
        Physics.Raycast(weaponOwnerCenter, directionTransform.forward, out hitTarget, info.hitRange, Game.Defines.layers.objects);
        // A target counts when there is no wall hit or the wall lies farther away; e.g. a wall at
        // 1.5 and a target at 1.0 strikes the target.
        bool hitCreatureFound =
            hitWall.collider == null && hitTarget.collider != null ||
            hitWall.collider != null && hitTarget.collider != null && hitWall.distance > hitTarget.distance;

        // Each primary creature hit tries to take 5 mana; the push and the magic sound happen only
        // when that take succeeds.
        int ammoCost = 5;
        int ammo = player.Inventory.GetAmmo(AmmoType.rawMana);
        
        if (hitCreatureFound && hitTarget.collider)
        {
            RaycastHit hitD = hitTarget;
            bool hitDestructible = CheckForDestructible(ref hitD);
            
            Creature creature = hitD.collider.GetComponent<Creature>();
            if (creature != null && creature.Team != Team.Player)
            {
                Vector3 dir = hitD.point - directionTransform.forward;
                Vector3 spread = new Vector3(dir.z, dir.y + Random.Range (-0.1f, 0.1f), dir.x).normalized;
                if (creature.info.fxHit != null)
                {
                    Instantiate(creature.info.fxHit,
                        hitD.point + directionTransform.forward*0.1f + spread * Random.Range(-0.1f, 0.1f), Quaternion.identity);
                }
                
                // Unlike the alternate strike, creatures take Damage once here, not doubled.
                creature.Damage(Damage, weaponOwnerCenter + Vector3.up * 0.8f, ElementalEffect.none);
                bool magicDamage = player.Inventory.TakeAmmo(AmmoType.rawMana, ammoCost);
                    
                if (magicDamage)
                {
                    if (creature.CanBePushed)
                    {
                        var forward = directionTransform.forward;
                        PushManager.Push(creature.transform,0.3f, 3f, forward, 0.3f);
                    }
                    
                    UpdateAmmoLabel(player.Inventory);
                    if (!hitDestructible)
                    {
                        creatureWielder.audioSource.PlayOneShot(hitMagic);    
                    }
                }

                if (hitMeat.Length > 0)
                {
                    int index = Random.Range(0, hitMeat.Length);
                    SoundPlayer.PlaySound(creatureWielder.audioSource, hitMeat[index]);
                }
                    
                if (!creature.Alive)
                {
                    CameraShake.Shake(0.03f, 0.05f, 0.2f);
                    if (LiveData.IsStudioLevel)
                        ProfileManager.IncreaseStat(StatisticType.enemiesMaced, 1u);
                }
                else
                {
                    CameraShake.Shake(0.015f, 0.04f, 0.1f);
                }
                
                OnCreatureHit();
                hitDestructible = true;
            }
            
            // The magic effect shows when a destructible or creature was struck and mana was held
            // before the swing.
            if (hitDestructible && ammo > 0)
            {
                ObjectsPool.GetPooledObject(magicFX).transform.position = hitD.point - directionTransform.forward * 0.15f;
            }
        }
        else if (hitWall.collider)
        {
            // A wall that is itself a destructible or a switch ends the strike after
            // CheckForDestructible's own effects and shake.
            if (CheckForDestructible(ref hitWall))
            {
                return;
            }
            
            GameWall wall = hitWall.collider.GetComponentInChildren<GameWall>();
            if (wall != null && wall.FenceType && wall.Breakable)
            {
                wall.BreakGlass(hitWall.normal);
                SoundPlayer.PlaySound(creatureWielder.audioSource, hitEmpty);
            }
            else
            {
                Instantiate(hitFxPrefab, hitWall.point - directionTransform.forward * 0.15f, Quaternion.identity);
		
                SoundPlayer.PlaySound(creatureWielder.audioSource, hitEmpty);
            }
            
            CameraShake.Shake(0.015f, 0.04f, 0.1f);
        }
    }

    /// <summary>
    /// Raises the blood level by one step, up to the last sprite, and restarts the drop timer; at
    /// the maximum the timer is left unchanged.
    /// </summary>
    private void OnCreatureHit()
    {
        if(bloodLevel < maxBloodLevel)
        {
            ++bloodLevel;

            bloodLevelDecreaseTimer = bloodLevelDecreaseInterval;
            UpdateBloodLevel();
        }
    }

    public override void OnWeaponSwitch()
    {
        
    }

    /// <summary>
    /// Called at the end of the swing animation; switches to the queued weapon if one is waiting.
    /// </summary>
    public void OnAttackEnd()
    {
        if (player.weapons.NextWeaponQueued)
        {
            player.weapons.SwitchToNextWeapon();
            return;
        }
    }
}
