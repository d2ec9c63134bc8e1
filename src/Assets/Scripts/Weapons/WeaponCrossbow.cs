/*
 * Crossbow that fires one instant line shot per trigger. OnFire spends ammo, plays the fire
 * animation and spawns the projectile, whose Rail component does the hit scan. fireCooldown then
 * stays set until OnReloadEvent or ClearWeaponCooldown clears it.
 */
using UnityEngine;

public class WeaponCrossbow : Weapon
{
    [Header("Crossbow")]
    public Animator animator;
    public AudioClip fireSound;
    public AudioSource audioSource;
    public Transform directionTransform;
    public float fireSpeed = 0.2f;
    private float cooldownTimer;
    private bool firing;
    private Inventory inventory;
    private bool canFire = true;

    public override Animator WeaponAnimator { get { return animator; } }

    public override bool OnFire(Inventory inventory, Creature creature)
    {
        this.inventory = inventory;
        if (!inventory.HasAmmo(Info.ammoType))
        {
            animator.Play("idle");
            Notification.Show("Not enough ice shards!",Notification.Type.warning, 1f);
            return false;
        }

        inventory.TryToTakeAmmo(Info.ammoType, Info.ammoConsumedPerShot);
        animator.Play("fire",-1,0);
        ShootProjectile();
        return true;
    }

    private void ShootProjectile()
    {
        fireCooldown = true;
        audioSource.Stop();
        audioSource.clip = fireSound;
        audioSource.pitch = Random.Range(0.9f, 1.1f);
        audioSource.Play();

        // The spawn position is replaced: Rail.Setup moves the object to the weapon center raised
        // by 0.4 and aims it along the fader's forward direction.
        GameObject p = Instantiate(info.projectile, player.transform.position, Quaternion.identity);
        p.GetComponent<Rail>().Setup(player.WeaponCenter.position + Vector3.up * 0.4f, player.fader.transform.forward, info.damage);
        UpdateAmmoLabel(inventory);
    }

    public void OnFireEvent()
    {

    }

    public void OnReloadEvent()
    {
        fireCooldown = false;
    }

}
