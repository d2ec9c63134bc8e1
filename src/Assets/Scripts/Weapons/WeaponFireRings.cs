/*
 * Two-handed fire weapon. The primary alternates hands and spawns a projectile offset to that
 * hand's side, with damage doubled under weapon power. The secondary is a held flame: OnSecondary
 * only checks ammo and starts the effects. FixedUpdate then charges ammo and sweeps a short
 * damaging sphere each interval, and OnUpdate ends the flame when the secondary key is released.
 * StopAltFiring resets secondaryUsed so the base Secondary can start the flame again.
 */
using UnityEngine;

public class WeaponFireRings : Weapon
{
    [Header("Weapon Hands")]
    [SerializeField] private Animator leftHandAnimator;
    [SerializeField] private Animator rightHandAnimator;
    [SerializeField] private AudioClip[] fireSound;
    [SerializeField] private Transform directionTransform;
    [SerializeField] private Vector3 fireballSpawnOffset = new Vector3(0.225f,0.4f,0.2f);
    [SerializeField] private ParticleSystem particlesFire;

    [Header("Fire Breather")]
    [SerializeField] private AudioSource altFireSource;
    [SerializeField] private float altDamageInterval = 0.1f;
    private float altDamageTimer;
    private bool secondaryInAction;

    /// <summary>
    /// Which hand fires next; it flips after each shot.
    /// </summary>
    bool leftHand = true;

    public override bool OnFire(Inventory inventory, Creature creature)
    {
        // A queued weapon switch takes the trigger press instead of firing.
        if(player.weapons.NextWeaponQueued)
        {
            player.weapons.SwitchToNextWeapon();
            return false;
        }

        if (!inventory.TryToTakeAmmo(info.ammoType, info.ammoConsumedPerShot))
        {
            Notification.Show(info.noAmmoMessage, Notification.Type.warning, 1.5f);
            return false;
        }
        
        
        // Example with the default offset (0.225, 0.4, 0.2): the origin sits 0.4 above and 0.2
        // ahead of the weapon center, then moves 0.225 to the left for the left hand or to the
        // right for the right hand.
        Vector3 origin = player.WeaponCenter.position + Vector3.up * fireballSpawnOffset.y + directionTransform.forward * fireballSpawnOffset.z;
        if (leftHand)
        {
            leftHandAnimator.Play("fire-left");
            origin -= directionTransform.right * fireballSpawnOffset.x;
            extraBrightness = 1f;
        }
        else
        {
            rightHandAnimator.Play("fire-right");
            origin += directionTransform.right * fireballSpawnOffset.x;
            extraBrightness = 1f;
        }

        if(fireSound.Length > 0)
            SoundPlayer.PlaySound(creature.audioSource, fireSound[Random.Range(0, fireSound.Length)]);

        int damage = info.damage * (player.consumableInterface.WeaponPower ? 2 : 1);

        GameUtil.SpawnProjectile(info.projectile, origin, directionTransform.forward, Team.Enemy, damage);
        leftHand = !leftHand;
        UpdateAmmoLabel(inventory);
        return true;
    }

    /// <summary>
    /// With takeAmmo true this spends one shot's ammo; with false it only checks that some ammo
    /// remains. Either failure shows the no-ammo message.
    /// </summary>
    private bool CheckAmmo(Inventory inventory, bool takeAmmo = true)
    {
        if (takeAmmo && !inventory.TryToTakeAmmo(info.ammoType, info.ammoConsumedPerShot))
        {
            Notification.Show(info.noAmmoMessage, Notification.Type.warning, 1.5f);
            return false;
        }

        if (!takeAmmo && !inventory.HasAmmo(info.ammoType))
        {
            Notification.Show(info.noAmmoMessage, Notification.Type.warning, 1.5f);
            return false;
        }
        return true;
    }

    public override bool OnSecondary(Inventory inventory, Creature creature)
    {
        // Check only: the flame pays per damage tick in FixedUpdate.
        if (!CheckAmmo(inventory,false))
            return false;


        particlesFire.Play();

        secondaryInAction = true;
        leftHandAnimator.SetBool("altLeft", true);
        rightHandAnimator.SetBool("altRight", true);

        altFireSource.Play();

        return true;
    }

    private void FixedUpdate()
    {
        if (!secondaryInAction)
            return;

        // The timer must exceed altDamageInterval and then resets to 0, so time past the interval
        // is not carried into the next tick.
        altDamageTimer += Time.deltaTime;
        if (altDamageTimer > altDamageInterval)
        {
            // Each tick costs twice the per-shot ammo, and running out ends the flame.
            if (!player.Inventory.TryToTakeAmmo(info.ammoType, info.ammoConsumedPerShot*2))
            {
                Notification.Show(info.noAmmoMessage, Notification.Type.warning, 1.5f);
                StopAltFiring();
                return;
            }

            UpdateAmmoLabel(player.Inventory);

            altDamageTimer = 0;

            int damage = info.altDamage * (Level.Player1.consumableInterface.WeaponPower ? 2 : 1);

            // Sweeps a sphere of radius 0.5 for 1.5 units along the view direction, starting just
            // above the weapon center. Colliders tagged Player are skipped, so the flame doesn't
            // hit its user.
            RaycastHit[] hits = Physics.SphereCastAll(player.weaponCenter.position + Vector3.up*0.4f, 0.5f, player.fader.transform.forward, 1.5f, (int)Game.Defines.layers.objects);
            foreach (var hit in hits)
            {
                if (hit.collider.tag == "Player")
                {
                    continue;
                }

                Creature creature = hit.collider.GetComponent<Creature>();
                // Creatures take burn-element damage and start burning. Anything else with a
                // Destructable takes plain damage.
                if (creature)
                {
                    creature.Damage(damage, player.transform.position, ElementalEffect.burn, true, null, null);
                    creature.ApplyBurning();
                }
                else
                {
                    Destructable destructable = hit.collider.GetComponent<Destructable>();
                    if (destructable)
                    {
                        destructable.Damage(damage);
                    }
                }
            }

            // A queued weapon switch is checked only on damage ticks.
            if (player.weapons.NextWeaponQueued)
            {
                StopAltFiring();
                player.weapons.SwitchToNextWeapon();
                return;
            }
        }

    }

    protected override void OnUpdate()
    {
        if (extraBrightness > 0)
        {
            // Decays at 2.5 per second, so a shot's full glow fades in 0.4 seconds.
            extraBrightness -= Time.deltaTime * 2.5f;
        }

        if (secondaryInAction)
        {
            if (!player.SecondaryKeyHeld)
            {
                StopAltFiring();
            }
        }

        leftHandAnimator.SetFloat("haste", player.consumableInterface.Spellhasten ? 2 : 1);
        rightHandAnimator.SetFloat("haste", player.consumableInterface.Spellhasten ? 2 : 1);
    }

    void StopAltFiring()
    {
        leftHandAnimator.SetBool("altLeft", false);
        rightHandAnimator.SetBool("altRight", false);
        secondaryInAction = false;
        secondaryUsed = false;
        particlesFire.Stop();
        altFireSource.Stop();
    }
}
