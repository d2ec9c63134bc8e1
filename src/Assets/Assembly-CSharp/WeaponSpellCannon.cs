/*
 * Implements a spread-firing spell cannon with a secondary projectile that can be detonated.
 * OnFire spends ammo and spawns raycastCount Rail projectiles fanned horizontally. OnSecondary
 * spends ammo and launches one projectile at triple damage, keeping it in liveProjectile. While
 * that projectile lives, OnSecondaryPassive detonates it into area damage plus six visual rails,
 * and OnUpdate forgets it once it is disabled. ShootProjectile sets fireCooldown, which stays set
 * until the reload animation calls AnimationEvent_OnReloadingEnd.
 */
using UnityEngine;

public class WeaponSpellCannon : Weapon
{
	[Header("Spell Cannon")]
	public Animator animator;
	public AudioClip fireSound;
	public AudioClip reloadSound;
	public AudioSource audioSource;
	public Transform directionTransform;
	
	[Header("Secondary Attack")]
	public AudioClip altFireSound;
	public GameObject prefabProjectile;
	public AudioClip soundArcaneExplosion;
	public GameObject visualRail;

	public float fireSpeed = 0.2f;
	public int raycastCount = 3;
	/// <summary>
	/// Only x is read: a horizontal angle in degrees that sets how wide the rails after the first
	/// fan out.
	/// </summary>
	public Vector2 spread = new Vector2(10f, 0f);
	public Vector3 fireOffset = Vector3.zero;
	bool canFire = true;
	Inventory inventory;

	/// <summary>
	/// Only one secondary projectile may exist at a time; OnSecondary refuses to fire while this is
	/// set.
	/// </summary>
	Projectile liveProjectile;

	public override Animator WeaponAnimator => animator;


    public override bool OnSecondaryPassive()
    {
	    // Detonates only while the projectile still exists and is enabled; returning true tells
	    // the caller the passive action was used.
	    if (liveProjectile && liveProjectile.isActiveAndEnabled)
	    {
		    SoundPlayer.PlaySoundOnPosition(soundArcaneExplosion, liveProjectile.transform.position, 1f, 1f, 10f);
		    
		    liveProjectile.ForceBreak();

		    // The area damage is centred on the projectile's last position, which is read before
		    // the reference is cleared.
		    var areaOfDamage = Instantiate(Game.Defines.areaOfDamagePrefab, liveProjectile.transform.position, Quaternion.identity);
		    areaOfDamage.GetComponent<AreaDamage>().Setup(info.baseAoeDamage, 1.1f, 2.5f);
		    areaOfDamage.GetComponent<AreaDamage>().IgnoreDamageDistribution();

		    // The six rails fly in random directions and only look like damage, because each one
		    // is told to ignore damage.
		    for (int i = 0; i < 6; i++)
		    {
			    var pos = liveProjectile.transform.position;
			    var visualRailObject = Instantiate(visualRail, pos, Quaternion.identity);
			    var rand = GameUtil.RandomDirecton3D();
			    visualRailObject.GetComponent<Rail>().IgnoreDamage();
			    visualRailObject.GetComponent<Rail>().Setup(pos, rand, 0);
		    }
		    
		    // Clearing the reference lets the next secondary shot fire.
		    liveProjectile = null;
		    
		    return true;
	    }

	    return false;
    }

    public override bool OnSecondary(Inventory inventory, Creature creature)
    {
	    // Skip alt action if we already have a live projectile
	    if (liveProjectile) return false;
	    
	    this.inventory = inventory;
	    
		if (!inventory.HasAmmo(Info.ammoType))
		{
			StopFiring();
			animator.Play("idle");
			Notification.Show("Not enough Arcane Rocks!", Notification.Type.warning);
			return false;
		}

		inventory.TryToTakeAmmo(Info.ammoType, Info.ammoConsumedPerShot);
		
		CameraShake.Shake(0.035f, 0.05f, 0.23f);
		animator.Play("alt", -1, 0);
		ShootProjectile(true);
		extraBrightness = 1f;

		// The secondary muzzle sits 0.05 units further forward than the primary offset.
		var fireOffsetVector =
			player.fader.transform.right * fireOffset.x + player.fader.transform.up * fireOffset.y +
			player.fader.transform.forward * (fireOffset.z + 0.05f);
		
		Vector3 weaponCenter = player.WeaponCenter.position + Vector3.up * 0.4f + fireOffsetVector;
		// Aims at a point 20 units ahead of the player along the view, so the direction runs from
		// the offset muzzle toward that point.
		var forwardTarget = player.transform.position + player.fader.transform.forward * 20f + Vector3.up * 0.4f;
		Vector3 finalDirection = forwardTarget - weaponCenter;

		// Deals triple base damage, without the weapon power doubling that primary rails get.
		liveProjectile = GameUtil.SpawnProjectile(prefabProjectile, weaponCenter, finalDirection.normalized, Team.Player,
			info.damage * 3);
		
		UpdateAmmoLabel(inventory);
		
		return true;
	}
	
	public override bool OnFire(Inventory inventory, Creature creature)
    {
	    this.inventory = inventory;
	    
		if (!inventory.HasAmmo(Info.ammoType))
		{
			StopFiring();
			animator.Play("idle");
			Notification.Show("Not enough Arcane Rocks!", Notification.Type.warning);
			return false;
		}
    	
    	inventory.TryToTakeAmmo(Info.ammoType, Info.ammoConsumedPerShot);
    	
        CameraShake.Shake(0.035f, 0.05f, 0.23f);
		animator.Play("fire", -1, 0);
		ShootProjectile();
		extraBrightness = 1f;

		var fireOffsetVector =
			player.fader.transform.right * fireOffset.x + player.fader.transform.up * fireOffset.y +
			player.fader.transform.forward * fireOffset.z;
		
        // Ray 0 deviates up to 1 degree either way, ray 1 falls between -spread.x and -1 degree,
        // ray 2 between 1 and spread.x, and later rays anywhere within plus or minus spread.x;
        // e.g. spread.x 10 puts ray 1 in [-10, -1].
        for (int b = 0; b < raycastCount; b++)
        {
            Vector3 origin = player.WeaponCenter.position + Vector3.up * 0.4f;
            Quaternion rRot = Quaternion.AngleAxis(Random.Range(-1f, 1f), Vector3.up);
            if(b == 1)
            {
                // Min and Max keep the range valid when spread.x is below 1, pinning these rays at
                // exactly 1 degree off centre.
                rRot = Quaternion.AngleAxis(Random.Range(Mathf.Min(-spread.x, -1f), -1f), Vector3.up);
            }
            if(b == 2)
            {
                rRot = Quaternion.AngleAxis(Random.Range(1f, Mathf.Max(1f, spread.x)), Vector3.up);
            }
            else if(b > 2)
            {
                rRot = Quaternion.AngleAxis(Random.Range(-spread.x, spread.x), Vector3.up);
            }
            Vector3 drDir = rRot * player.fader.transform.forward;
            // The rotated view direction is then converted from this weapon's local space into
            // world space.
            Vector3 dir = transform.TransformDirection(drDir);

            var railObject = Instantiate(info.projectile, origin + fireOffsetVector, Quaternion.identity);
            var rail = railObject.GetComponent<Rail>();
            // Each rail deals base damage, doubled while the weapon power consumable is active.
            rail.Setup(origin + fireOffsetVector, dir, (info.damage * (player.consumableInterface.WeaponPower ? 2 : 1)));
            Debug.DrawLine(origin + fireOffsetVector, origin + fireOffsetVector + dir * 10, Color.white, 3);
            UpdateAmmoLabel(inventory);
        }
        return true;
    }


    protected override void ResetToIdle()
    {
	    StopFiring();
	    ClearWeaponCooldown();
	    animator.Play("idle");
    }

	/// <summary>
	/// Sets fireCooldown, which stays set until the reload-end animation event clears it, and plays
	/// the primary or alternate fire sound.
	/// </summary>
	void ShootProjectile(bool alt = false)
	{
		fireCooldown = true;

		audioSource.PlayOneShot(alt ? altFireSound : fireSound);
		audioSource.pitch = Random.Range(.9f, 1.1f);
		UpdateAmmoLabel(inventory);
	}

	/// <summary>
	/// Called when the reload animation finishes; it re-enables both primary and secondary fire and
	/// hands over to a queued weapon if there is one.
	/// </summary>
	public void AnimationEvent_OnReloadingEnd()
	{
		secondaryUsed = false;
		fireCooldown = false;
		OnStopFiring();
		
		if (player.weapons.NextWeaponQueued)
		{
			player.weapons.SwitchToNextWeapon();
			return;
		}
	}
	public void AnimationEvent_ReloadSound()
	{
		audioSource.pitch = Random.Range(.9f, 1.1f);
		audioSource.PlayOneShot(reloadSound);
	}
	
    protected override void OnUpdate()
    {
        // The brightness set to 1 on each shot fades at 2.5 per second, so it is used up in about
        // 0.4 seconds.
        if (extraBrightness > 0f)
        {
            extraBrightness -= Time.deltaTime * 2.5f;
        }

        // Drops the reference once the projectile is disabled, so a new secondary can fire and the
        // passive detonation no longer applies.
        if (liveProjectile && !liveProjectile.isActiveAndEnabled)
        {
	        liveProjectile = null;
        }
    }
}
