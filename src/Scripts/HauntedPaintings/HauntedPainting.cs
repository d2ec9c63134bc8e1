/*
 * A powered wall painting that shoots at the player. Update counts its timer down only while the
 * player is closer than fireRange and in front of it. When the timer reaches zero it starts the
 * "fire" animation and resets the timer to interval. Fire spawns the projectile, aimed 0.4 above
 * the player. OnDamaged and OnKilled set hurt, which halts Update, and OnHurtEnd clears it.
 * Deactivating the power node stops and disables the painting. The save line holds the ID,
 * activation, enabled flag, timer in hundredths, health and the animator string.
 */
using UnityEngine;

public class HauntedPainting : PowerNode, ISaveable
{
	public MeshAtlasAnimation meshAnimator;

	public GameObject prefabProjectile;

	public Transform fireLocator;

	public AudioClip soundFire;

	public AudioClip soundDie;

	public Destructable destructible;

	public float interval = 1f;

	public int damage = 10;

	public float fireRange = 12f;

	private float timer;

	private bool hurt;

	private Saveable saveable = new Saveable();

	private void Start()
	{
		SaveGame.FlagSaveable(this);
	}

	private void Update()
	{
		if (Game.Paused || hurt)
		{
			return;
		}
		Vector3 toPlayer = Level.Player1.transform.position - base.transform.position;
		float distanceToPlayer = toPlayer.magnitude;
		toPlayer.Normalize();
		// Both vectors are unit length, so a dot of 0.4 means the player is within about 66
		// degrees of the painting's forward direction.
		if (!(distanceToPlayer >= fireRange) && !(Vector3.Dot(base.transform.forward, toPlayer) < 0.4f))
		{
			timer -= Time.deltaTime;
			if (timer <= 0f)
			{
				meshAnimator.PlayAnimation("fire");
				timer = interval;
				// The fire sound plays only within 10 units, even though fireRange defaults to 12.
				if (GameUtil.GetDistanceToPlayer(0, base.transform.position) < 10f)
				{
					SoundPlayer.PlaySoundOnPosition(soundFire, base.transform.position, 1f, Random.Range(0.9f, 1.1f));
				}
			}
		}
	}

	public void OnHurtEnd()
	{
		hurt = false;
		meshAnimator.SetFrame(0);
	}

	public void OnDamaged()
	{
		hurt = true;
		meshAnimator.PlayAnimation("hurt");
	}

	public void OnKilled()
	{
		hurt = true;
		meshAnimator.Stop();
		meshAnimator.SetFrame(4);
		base.enabled = false;
		SoundPlayer.PlaySoundOnPosition(soundDie, base.transform.position, 1f, Random.Range(0.95f, 1f));
	}

	public void SetCurrentTime(float value)
	{
		// The supplied time is capped at one interval, so the next shot is never delayed longer
		// than a full cycle.
		timer = Mathf.Min(value, interval);
	}

	public void Fire()
	{
		Vector3 shootDir = (Level.Player1.transform.position + Vector3.up * 0.4f - fireLocator.position).normalized;
		GameUtil.SpawnProjectile(prefabProjectile, fireLocator.position, shootDir, Team.Any, damage);
	}

	internal override void OnPowerNodeActivated()
	{
		if (!base.enabled)
		{
			base.enabled = true;
		}
	}

	internal override void OnPowerNodeDeactivated()
	{
		meshAnimator.Stop();
		meshAnimator.SetFirstFrame();
		base.enabled = false;
	}

	public string SaveObject()
	{
		return saveable.ID + "=" + ActivatedString + "=" + (base.enabled ? "1" : "0") + "=" + ((int)(timer * 100f)).ToString() + "=" + destructible.Health.ToString() + "=" + meshAnimator.SaveString;
	}

	public void LoadObject(ref string[] val)
	{
		SetActivationState(val[1] == "1");
		base.enabled = val[2] == "1";
		// The timer is stored as whole hundredths, so 1.237 saves as 123 and loads as 1.23.
		timer = (float)int.Parse(val[3]) / 100f;
		destructible.SetHealth(int.Parse(val[4]), updateHealth: true);
		meshAnimator.LoadSaveString(val[5]);
		// A destroyed painting gets death frame 4 and stays disabled, whatever enabled flag was
		// saved.
		if (destructible.IsDestroyed())
		{
			meshAnimator.Stop();
			meshAnimator.SetFrame(4);
			base.enabled = false;
		}
		SaveGame.FlagSaveable(this);
	}

	public Saveable GetSaveable()
	{
		return saveable;
	}
}
