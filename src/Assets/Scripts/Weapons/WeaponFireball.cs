/*
 * Hand fire weapon whose shots are split between the trigger methods and public callbacks. OnFire
 * and OnSecondary spend ammo, play the fire or alt animation and add glow. ShootProjectile and
 * ShootAlternative spawn the projectile and the orb, and OnCooldown clears both flags that block
 * the next shot. Within this class, nothing calls those callbacks.
 */
using UnityEngine;

public class WeaponFireball : Weapon
{
    [Header("Weapon Hands")]
    [SerializeField] private Animator weaponAnimator;
    [SerializeField] private AudioClip[] fireSound;
    [SerializeField] private AudioClip reloadSound;
    [SerializeField] private Transform directionTransform;
    [SerializeField] private float yProjectileSpawnOffset;
    /// <summary>
    /// Remembered from the last fire or secondary call so Reload has an audio source; Reload stays
    /// silent before then.
    /// </summary>
    private Creature ownerCreature;

    public override Animator WeaponAnimator { get {return weaponAnimator;} }

    public override bool OnFire(Inventory inventory, Creature creature)
    {
        ownerCreature = creature;

        if (!inventory.TryToTakeAmmo(info.ammoType, info.ammoConsumedPerShot))
        {
            StopFiring();
            Notification.Show("Not enough mana!",Notification.Type.warning, 1f);
            return false;
        }

        weaponAnimator.Play("fire");
        extraBrightness = 1f;
        if (fireSound.Length > 0)
            SoundPlayer.PlaySound(creature.audioSource, fireSound[Random.Range(0, fireSound.Length)]);
        UpdateAmmoLabel(inventory);
        // Stays set until OnCooldown clears it.
        fireCooldown = true;
        return true;
    }

    public override bool OnSecondary(Inventory inventory, Creature creature)
    {
        ownerCreature = creature;

        // The secondary spends the alt ammo amount and doesn't set fireCooldown; the base
        // Secondary sets secondaryUsed from the true return.
        if (!inventory.TryToTakeAmmo(info.ammoType, info.ammoConsumedPerShotAlt))
        {
            StopFiring();
            Notification.Show("Not enough mana!",Notification.Type.warning, 1f);
            return false;
        }

        weaponAnimator.Play("alt");
        extraBrightness = 1f;
        if (fireSound.Length > 0)
            SoundPlayer.PlaySound(creature.audioSource, fireSound[Random.Range(0, fireSound.Length)]);
        UpdateAmmoLabel(inventory);
        return true;
    }

    protected override void OnUpdate()
    {
        if(extraBrightness > 0)
        {
            extraBrightness -= Time.deltaTime * 2.5f;
        }
    }

    public void ShootAlternative()
    {
        // The origin is 0.4 plus yProjectileSpawnOffset above the weapon center and 0.2 ahead
        // along the aim.
        Vector3 origin = player.WeaponCenter.position + Vector3.up * (0.4f+yProjectileSpawnOffset) + directionTransform.forward * 0.2f;
        var go = Instantiate(info.projectileSecondary, origin, Quaternion.identity);
        go.GetComponent<ScorchlashOrb>().Setup(Team.Player, 0, origin);
        go.GetComponent<ScorchlashOrb>().SetDirection(directionTransform.forward);
    }

    public void ShootProjectile()
    {
        Vector3 origin = player.WeaponCenter.position + Vector3.up * (0.4f+yProjectileSpawnOffset) + directionTransform.forward * 0.2f;

        // Weapon power doubles damage, so 10 becomes 20.
        int damage = Info.damage * (player.consumableInterface.WeaponPower ? 2 : 1);

        GameUtil.SpawnProjectile(info.projectile, origin, directionTransform.forward, Team.Enemy, damage).SetWeaponInfo(info);
    }

    public void Reload()
    {
        if(ownerCreature)            
            SoundPlayer.PlaySound(ownerCreature.audioSource, reloadSound);
    }

    public void OnCooldown()
    {
        secondaryUsed = false;
        fireCooldown = false;
        OnStopFiring();
    }
}
