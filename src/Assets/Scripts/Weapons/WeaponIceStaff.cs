/*
 * Held-trigger ice staff with a Shatter secondary. OnFire only marks the staff as firing and
 * starts the animation. OnUpdate then fires one shot each time the cooldown timer passes
 * fireSpeed, so the first shot comes one interval after the press. The secondary spends 10 shards
 * to shatter frozen creatures through the OnShatter and OnSecondaryEnded callbacks, and it blocks
 * the primary until OnSecondaryEnded runs.
 */
using UnityEngine;

public class WeaponIceStaff : Weapon
{
    [Header("Ice Staff")]
    public Animator animator;
    public AudioClip fireSound;
    public AudioClip shatterSound;
    public AudioSource audioSource;
    public Transform directionTransform;
    public float yProjectileSpawnOffset;
    public float fireSpeed = 0.2f;
    public Color colorSecondaryGlow;
    private float cooldownTimer;
    private bool firing;
    private Inventory inventory;

    public override bool HasSecondary { get { return true; } }
    public override Animator WeaponAnimator { get { return animator; } }

    public override bool OnFire(Inventory inventory, Creature creature)
    {
        // While Shatter runs, the primary returns false, which clears Firing in the base Fire.
        if (secondaryUsed)
            return false;

        extraBrightness = 1f;
        
        
        this.inventory = inventory;
        // This only checks ammo; OnUpdate spends it one shot at a time.
        if (!inventory.HasAmmo(Info.ammoType))
        {
            animator.Play("idle");
            Notification.Show("Not enough ice shards!",Notification.Type.warning, 1f);
            StopFiring();
            return false;
        }

        if (!firing)
        {
            firing = true;
            animator.Play("fire");
        }

        return true;
    }

    public override bool OnSecondary(Inventory inventory, Creature creature)
    {
        if (Level.FrozenCreaturesCount() == 0)
            return false;

        this.inventory = inventory;
        // Shatter needs at least one frozen creature and at least 10 shards, its cost.
        if (inventory.GetAmmo(Info.ammoType) < 10)
        {
            animator.Play("idle");
            Notification.Show("Not enough ice shards to Shatter!",Notification.Type.warning, 1f);
            StopFiring();
            return false;
        }

        // Shatter can't start while the primary is firing, and the false return leaves
        // secondaryUsed clear.
        if (!firing)
        {
            inventory.TakeAmmo(Info.ammoType, 10);
            animator.Play("secondary");
            UpdateAmmoLabel(inventory);
            return true;
        }
        return false;
    }

    public void OnShatter()
    {
        GameUtil.Blink(colorSecondaryGlow,true);
        SoundPlayer.PlaySound(shatterSound);
        Level.ShatterFrozenCreatures(ownerTransform.position, 10);
    }

    public void OnSecondaryEnded()
    {
        secondaryUsed = false;
        if (player.weapons.NextWeaponQueued)
        {
            firing = false;
            player.weapons.SwitchToNextWeapon();
            return;
        }
    }

    public override void OnStopFiring()
    {
        // Acts only while firing, returning the animation to idle and clearing the cooldown once.
        if (firing)
        {
            firing = false;
            animator.Play("idle");
            ClearWeaponCooldown();
        }
    }


    protected override void OnUpdate()
    {
        if (extraBrightness > 0)
        {
            extraBrightness -= Time.deltaTime * 3.5f;
        }

        if (!firing)
            return;

        // The timer advances only while fireCooldown is set, and the base Fire sets it again on
        // each successful call. So shots continue only while Fire keeps being called.
        if (fireCooldown)
        {
            cooldownTimer += Time.deltaTime;

            float adjustedFireSpeed = fireSpeed;

            if (player.consumableInterface.Spellhasten)
            {
                // Haste shortens the interval: with fireSpeed 0.2 and a haste value of 2, it
                // becomes 0.1 seconds.
                adjustedFireSpeed *= 1f / ConsumableInterface.SpellHastenValue;
            }

            if (cooldownTimer >= adjustedFireSpeed)
            {
                // Clearing the cooldown first lets the next Fire call re-arm the timer, and
                // clearing it even on empty ammo leaves the staff ready to fire again.
                ClearWeaponCooldown();
                if(!inventory.TryToTakeAmmo(Info.ammoType, Info.ammoConsumedPerShot))
                {
                    Notification.Show("Not enough ice shards!",Notification.Type.warning, 1f);
                    OnStopFiring();
                    return;
                }
                ShootProjectile();
                cooldownTimer = 0;

                if (player.weapons.NextWeaponQueued)
                {
                    player.weapons.SwitchToNextWeapon();
                    return;
                }
            }
        }
    }

    private void ShootProjectile()
    {
        audioSource.Stop();
        audioSource.clip = fireSound;
        audioSource.pitch = Random.Range(0.9f, 1.1f);
        audioSource.Play();

        Vector3 origin = player.WeaponCenter.position + Vector3.up * (0.4f+yProjectileSpawnOffset) + directionTransform.forward * 0.2f;

        GameUtil.SpawnProjectile(info.projectile, origin, directionTransform.forward, Team.Enemy, Info.damage * (player.consumableInterface.WeaponPower ? 2 : 1));
        UpdateAmmoLabel(inventory);
    }

    public void OnFireEvent()
    {

    }
}
