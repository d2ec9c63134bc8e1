/*
 * Drives a continuous lightning beam with a hold-to-lock secondary attack. OnFire starts the beam
 * through SetFiring. From then on OnUpdate calls MainUpdate every frame, which spends one storm
 * ammo per tick and damages the Destructable or Creature picked by raycasts along the camera
 * forward. When nothing is targeted but the beam touched water, it shocks water-standing enemies
 * instead. While the secondary key is held, creatures are locked one per marker. On release, if
 * more than one creature is locked, a link is spawned for ten ammo per target. OnFire will not
 * start the beam while the secondary is in use or flagged as used.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponStormGauntlets : Weapon
{
    [Header("Storm Gauntlets")]
    public Animator animator;
    public AudioSource audioSource;
    public Transform directionTransform;
    public LightningLine[] lightningLines;

    public ParticleSystem hitFxParticles;

    public AudioClip soundCrackle;
    public AudioClip soundTarget;
    public AudioClip soundAltFire;

    public Transform     rootTargetLockers;
    public LayerMask     maskTargetCheck;
    public GameObject    prefabLink;
    public Color         altBlinkColor;
    public float         fireSpeed = 0.1f;
    public float         distance = 3f;
    public float         secondaryTargetDistance = 10f;

    private bool        firing;
    private Inventory   inventory;
 
    private float       timerDamage;
    private Destructable targetDest;
    private Creature targetCreature;
    private List<Creature> targets = new List<Creature>();
    private List<Transform> targetLocks = new List<Transform>();
    /// <summary>
    /// Distance band, 2 to 8 units, over which a lock marker's scale grows from 1 to 1.5 in
    /// UpdateSecondary.
    /// </summary>
    private RangeFloat distanceRange = new RangeFloat(2, 8);

    /// <summary>
    /// Set by the beam raycast after the damage tick in MainUpdate, so each tick reads the previous
    /// frame's water result.
    /// </summary>
    private bool liquidHit;

    private bool secondaryInAction;
    
    public override Animator WeaponAnimator { get { return animator; } }
    public override bool HasSecondary { get { return true; } }

    public override void OnSwitchOff()
    {
        SetFiring(false);
    }

    protected override void OnStart()
    {
        // Each direct child of rootTargetLockers becomes one lock marker, and their count caps how
        // many creatures the secondary can lock.
        foreach (Transform tr in rootTargetLockers)
        {
            targetLocks.Add(tr);
        }
    }

    public override bool OnFire(Inventory inventory, Creature creature)
    {
        if (secondaryUsed || secondaryInAction)
            return false;

        // Decays in OnUpdate at 3.5 per second, so this flash fades out in about 0.29 seconds.
        extraBrightness = 1f;
        
        this.inventory = inventory;
        if (!inventory.HasAmmo(Info.ammoType))
        {
            SetFiring(false);
            Notification.Show("Not enough Storm Essence!", Notification.Type.warning, 1f);
            return false;
        }
        SetFiring(true);
        return true;
    }

    /// <summary>
    /// Only a change of target acts: a new target is damaged at once and the tick timer restarts,
    /// and clearing the creature keeps at most one target set.
    /// </summary>
    private void SetTarget_Dest(Destructable target)
    {
        if (targetDest== target)
            return;
        targetDest = target;
        targetCreature = null;
        if (targetDest)
            DamageTarget();
    }

    private void SetTarget_Creature(Creature target)
    {
        if (targetCreature == target)
            return;
        targetCreature = target;
        targetDest = null;
        if (targetCreature)
            DamageTarget();
    }

    /// <summary>
    /// Resets the tick timer and hits the creature first, else the destructable; returns false with
    /// no target so MainUpdate can fall back to the water shock.
    /// </summary>
    private bool DamageTarget()
    {   
        timerDamage = 0f;
        // WeaponPower doubles damage, for example 5 becomes 10.
        int dmg = info.damage * (Level.Player1.consumableInterface.WeaponPower ? 2 : 1);

        if (targetCreature)
        {
            targetCreature.Damage(dmg, ownerTransform.position, ElementalEffect.electricity, true, null, player);
            if (targetCreature.Alive) targetCreature.ApplyElectrified();
            return true;
        }
        else if (targetDest)
        {
            targetDest.Damage(dmg);
            return true;
        }
        return false;
    }

    void MainUpdate()
    {
        if (firing)
        {
            timerDamage += Time.deltaTime;

            
            // With Spellhasten the interval is divided by SpellHastenValue; if that value were 2,
            // a 0.1 s interval would become 0.05 s.
            float tickDamage = fireSpeed;
            if (player.consumableInterface.Spellhasten) {
                tickDamage *= 1/ConsumableInterface.SpellHastenValue;
            }

            if (timerDamage > tickDamage)
            {
                // Ammo is only checked at tick time, so the beam stops on the first tick that
                // finds none.
                if (!inventory.HasAmmo(Info.ammoType))
                {
                    SetFiring(false);
                    Notification.Show("Not enough Storm Essence!", Notification.Type.warning, 1f);
                    return;
                }
                player.Inventory.TakeAmmo(AmmoType.storm, 1);
                UpdateAmmoLabel(player.Inventory);

                if (!DamageTarget())
                {
                    if (liquidHit)
                    {
                        // Water shock deals half damage with integer division, so 5 becomes 2.
                        int dmg = info.damage * (Level.Player1.consumableInterface.WeaponPower ? 2 : 1);
                        for (int i = 0, l = player.EnemyScanner.ObjectsCount; i < l; i++)
                        {
                            Creature c = player.enemyScanner.objects[i].GetComponent<Creature>();
                            if (c && c.Alive && c.GroundType == GroundType.water)
                            {
                                c.Damage(dmg/2, ownerTransform, player);
                                // Creatures killed by the water shock count toward the
                                // electrocuted statistic.
                                if (c.Alive) c.ApplyElectrified(); else ProfileManager.IncreaseStat(ZENVOTRO.StatisticType.electrocuted, 1u);
                            }
                        }
                    }
                }
                // A queued weapon switch is honoured only at a tick, after that tick's ammo and
                // damage.
                if (player.weapons.NextWeaponQueued)
                {
                    player.weapons.SwitchToNextWeapon();
                    return;
                }
            }

            
            // The beam starts 0.6 above the weapon centre but aims along the camera, not the
            // weapon.
            Vector3 origin = player.WeaponCenter.position + Vector3.up * 0.6f;
            Vector3 direction = Camera.main.transform.forward;
            Vector3 targetPoint = origin + direction * distance;

            Debug.DrawLine(origin, origin + direction * distance, Color.red);
            RaycastHit hit;
            liquidHit = false;
            // This ray only sets the water flag, the beam end and the hit particles; particles
            // stop only when it hits nothing at all.
            if (Physics.Raycast(origin, direction, out hit, distance, Game.Defines.layers.solidCollision))
            {
                if (hit.collider.tag == "Water")
                {
                    liquidHit = true;
                }
                if (hit.collider.tag == "Enemy")
                {
                    targetPoint = hit.point;

                    hitFxParticles.transform.parent.position = hit.point;
                    hitFxParticles.transform.parent.forward = hit.normal;
                    if (!hitFxParticles.isPlaying && !liquidHit)
                        hitFxParticles.Play();
                }
            }
            else
            {
                if (hitFxParticles.isPlaying)
                    hitFxParticles.Stop();
            }

            RaycastHit hitDestructable;
            // A second ray on the objects layer chooses the damage target, preferring a
            // Destructable and falling back to a Creature on the same collider.
            if (Physics.Raycast(origin, direction, out hitDestructable, distance, Game.Defines.layers.objects))
            {
                targetPoint = hitDestructable.point;

                Destructable dest = hitDestructable.collider.GetComponent<Destructable>();
                SetTarget_Dest(dest);
                if (dest == null)
                {
                    Creature creature = hitDestructable.collider.GetComponent<Creature>();
                    SetTarget_Creature(creature);
                }
            }
            else
            {
                SetTarget_Creature(null);
                SetTarget_Dest(null);
            }

            foreach (LightningLine line in lightningLines)
            {
                line.SetTarget(targetPoint);
            }
        }
    }

    /// <summary>
    /// Stopping also clears the weapon cooldown and hides the lightning lines; hit particles stop
    /// in both cases.
    /// </summary>
    void SetFiring(bool set)
    {
        firing = set;

        animator.SetBool("firing", set);

        audioSource.enabled = set;
        audioSource.Play();
        audioSource.volume = 1f;
        if (!set)
            ClearWeaponCooldown();
        foreach (LightningLine line in lightningLines)
            line.gameObject.SetActive(set);

        if (hitFxParticles.isPlaying) hitFxParticles.Stop();
    }

    /// <summary>
    /// Only enters lock mode with half volume audio; locking and release are handled each frame in
    /// OnUpdate.
    /// </summary>
    public override bool OnSecondary(Inventory inventory, Creature creature)
    {
        secondaryInAction = true;
        animator.SetBool("alt", true);
        audioSource.enabled = true;
        audioSource.Play();
        audioSource.volume = 0.5f;
        return false;
    }

    /// <summary>
    /// Clears secondaryUsed, which OnFire checks before allowing the beam.
    /// </summary>
    public void OnSecondaryEnded()
    {
        secondaryUsed = false;
    }

    public void PlayCrackle()
    {
        SoundPlayer.PlaySound(soundCrackle, Random.Range(0.85f, 1.15f), Random.Range(0.1f, 0.2f));
    }

    /// <summary>
    /// Target clearing only happens if the beam was active, but SetFiring(false) runs either way.
    /// </summary>
    public override void OnStopFiring()
    {
        if (firing)
        {
            firing = false;
            ClearWeaponCooldown();
            SetTarget_Creature(null);
            SetTarget_Dest(null);
        }
        SetFiring(false);
    }

    void UpdateSecondary()
    {
        // A new lock is tried only while a free marker remains, casting from 0.3 ahead of the
        // fader up to secondaryTargetDistance.
        if (targets.Count < targetLocks.Count)
        {
            Vector3 dir = player.fader.transform.forward;
            RaycastHit hit;
            if (Physics.Raycast(player.fader.transform.position + dir * 0.3f, dir, out hit, secondaryTargetDistance, maskTargetCheck))
            {
                Creature creature = hit.collider.GetComponent<Creature>();
                if (creature)
                {
                    if (!targets.Contains(creature))
                    {
                        targets.Add(creature);
                        // The n-th locked creature always uses the n-th marker, so list and marker
                        // indices match.
                        targetLocks[targets.Count - 1].gameObject.SetActive(true);
                        TransformAnimator.PlayBlinkAnimation(targetLocks[targets.Count - 1].GetChild(0), 6f, 0.25f);
                        SoundPlayer.PlaySound(soundTarget, Random.Range(0.95f, 1.05f), 1f);
                    }
                }
            }
        }

        int i = 0;
        foreach (Creature c in targets)
        {

            Transform tr = targetLocks[i];

            Vector3 direction = c.transform.position - player.transform.position;
            float distance = direction.magnitude;

            direction.Normalize();
            // Marker sits 0.35 above the creature and 0.15 back toward the player.
            tr.transform.position = c.transform.position + Vector3.up * 0.35f - direction * 0.15f;

            float sizeMul = 0.5f;
            // Closer than 2 keeps scale 1, beyond 8 gives 1.5, and between them scale rises
            // linearly from the minimum distance.
            if (distance < distanceRange.min)
            {
                tr.localScale = Vector3.one;
            }
            else if (distance > distanceRange.max)
            {
                tr.localScale = Vector3.one * (1f + sizeMul);
            }
            else
            {
                tr.localScale = Vector3.one * (1f + sizeMul * ((distance - distanceRange.min) / distanceRange.Range));
            }

            i++;
        }
    }

    protected override void OnUpdate()
    {
        MainUpdate();

        if (extraBrightness > 0f)
        {
            extraBrightness -= Time.deltaTime * 3.5f;
        }

        // Holding the key keeps locking; the first frame after release resolves the attack.
        if (secondaryInAction && player.SecondaryKeyHeld)
        {
            UpdateSecondary();
        }
        else if (secondaryInAction && !player.SecondaryKeyHeld)
        {
            // Needs at least two targets and costs 10 ammo each, so three targets cost 30; the
            // link spawns at their average position.
            if (targets.Count > 1)
            {
                int l = targets.Count * 10;
                if (player.Inventory.GetAmmo(AmmoType.storm) >= l)
                {
                    Vector3 position = Vector3.zero;
                    foreach (Creature c in targets)
                    {
                        position += c.transform.position;
                    }
                    position /= targets.Count;
                    Object.Instantiate(prefabLink, position, Quaternion.identity).GetComponent<LightningLink>().Setup(targets);

                    SoundPlayer.PlaySound(soundAltFire, 1f, 1f);
                    animator.Play("alt-fire");

                    player.fader.Blink(altBlinkColor, false);
                    player.Inventory.TryToTakeAmmo(AmmoType.storm, l);
                }
                else Notification.Show("Not enough Storm!", Notification.Type.warning, 1f);
            }

            // Release always hides the markers, clears targets and stops audio, whether or not the
            // link fired.
            animator.SetBool("alt", false);
            secondaryInAction = false;
            foreach (Transform t in targetLocks)
                t.gameObject.SetActive(false);
            targets.Clear();

            audioSource.Stop();
            audioSource.enabled = false;
        }
    }

    /// <summary>
    /// Has no body, so calling it does nothing.
    /// </summary>
    public void OnFireEvent()
    {
    }
}
