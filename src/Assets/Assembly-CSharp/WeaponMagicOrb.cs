/*
 * Throws a physics orb as a consumable weapon. OnFire spends ammo up front and starts the throw
 * animation. The animation then calls AnimationEvent_OnThrow to spawn the orb and
 * AnimationEvent_OnThrowEnd to end firing and clear the cooldown, so the orb appears only at the
 * throw frame. While the weapon power consumable is active, the orb's bomb damage factor is set to
 * 2.
 */
using ZENVOTRO;
using UnityEngine;
using UnityEngine.UI;

public class WeaponMagicOrb : Weapon
{
    [Header("Weapon Magic Orb")]
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private Image image;
    [SerializeField]
    private Transform directionTransform;
    [SerializeField]
    private GameObject orbPrefab;
    [SerializeField]
    private Vector3 throwForce;

    public bool useIdleAnimation = true;

    [Header("Audio")]
    [SerializeField]
    private AudioClip attackSound;
    [SerializeField]
    private AudioClip hitEmpty;
    [SerializeField]
    private AudioClip[] hitMeat;

    public override Animator WeaponAnimator => animator;

    public override void UpdateInactive()
    {
        if (Level.GetPlayer(0).ActiveWeapon == this) return;
    }

    protected override void OnUpdate()
    {
        
    }

    public override bool OnFire(Inventory inventory, Creature creature)
    {
        // Ammo is taken before the animation plays, so a refused throw costs nothing and an
        // accepted one is paid before the orb exists.
        if (!inventory.TryToTakeAmmo(info.ammoType, info.ammoConsumedPerShot))
        {
            // Display no ammo message
            ShowNoAmmoMessage();
            return false;
        }
        
        // Restarts "throw" from its first frame, even in the middle of a throw.
        animator.Play("throw", -1, 0f);
        SoundPlayer.PlaySoundOnce(creature.audioSource, attackSound, 0.5f, Random.Range(0.9f, 1f));

        UpdateAmmoLabel(inventory);
        Hud.RefreshBombs();
        
        return true;
    }

    public override void ShowNoAmmoMessage()
    {
        Notification.Show("Not enough Magic Orbs!", Notification.Type.warning);
    }

    public void AnimationEvent_OnThrow()
    {
        ThrowBomb();
    }
    
    private void ThrowBomb()
    {
        // The orb spawns half a unit above the owner and half a unit ahead along the aim
        // direction.
        var orbObject = Instantiate(orbPrefab,
            ownerTransform.position + Vector3.up * 0.5f + directionTransform.forward * 0.5f,
            Quaternion.identity);

        orbObject.GetComponent<Body3D>().AddForce(directionTransform.forward * throwForce.z + directionTransform.up * throwForce.y);

        if (player.consumableInterface.WeaponPower)
        {
            orbObject.GetComponent<Bomb>().SetDamageFactor(2);
        }
    }

    public void AnimationEvent_OnThrowEnd()
    {
        StopFiring();
        ClearWeaponCooldown();
    }

    public override void OnWeaponSwitch()
    {
        
    }
}
