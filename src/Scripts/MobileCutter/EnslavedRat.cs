/*
 * A captive creature the player can free and then ride. The first Use moves it from Captured to
 * Rescued, and the next Use from Rescued to Ridden. Disembark returns it to Rescued, and OnKilled
 * sets Dead. Mounting and dismounting go through fades. Use or Disembark starts a fade out, and
 * Update waits for it to finish before handing control to the vehicle controller or back to the
 * player. Health is passed to the vehicle on mounting and read back on dismounting. The save line
 * carries a layout marker, state, health, position and activation.
 */
using UnityEngine;

public class EnslavedRat : Interactable, ISaveable
{
	private enum State
	{
		Captured,
		Rescued,
		Ridden,
		Dead
	}

	[SerializeField]
	private MeshAtlasAnimation meshAnimator;
	[SerializeField]
	private AudioClip soundFree;
	[SerializeField]
	private GameObject bloodSpillPrefab;
	[SerializeField]
	private Collider solidCollider;

	private State state;
	private bool isIn;

	private Saveable saveable = new Saveable();
	private int health = 50;

	private bool killed;

	internal override bool CanShowActionLabel()
	{
		// The action label shows only while rescued, that is mountable, and not while captured.
		return state == State.Rescued;
	}

	private void Start()
	{
		if (state == State.Captured)
		{
			meshAnimator.PlayAnimation("captured");
		}
	}

	public override bool Use()
	{
		if (state == State.Dead)
		{
			return false;
		}
		if (state == State.Captured)
		{
			SetFree();
			SoundPlayer.PlaySoundOnPosition(soundFree, base.transform.position, 1f);
		}
		else if (state == State.Rescued)
		{
			// The stored health goes to the vehicle, and the player fades out at speed 4; the
			// actual switch happens in Update once the fade completes.
			Level.instance.vehicleController.SetHealth(health);
			state = State.Ridden;
			Level.Player1.fader.FadeOutWithSpeed(4f);
			Level.Player1.weapons.ShowWeapons(show: false);
			Level.LockAllGameplayInput(active: false);
			// Power nodes are activated only if they are not already on.
			if (!_activated)
			{
				ActivatePowerNodes();
			}
		}
		return true;
	}

	public void Disembark(float speed = 4f)
	{
		// Health is copied back from the vehicle, so damage taken while riding is kept.
		health = Level.instance.vehicleController.CurrentHealth;
		state = State.Rescued;
		Level.instance.vehicleController.fader.FadeOutWithSpeed(speed);
	}

	private void Update()
	{
		if (state == State.Ridden)
		{
			if (Level.Player1.fader.IsOut())
			{
				Level.instance.vehicleController.RideIt(base.gameObject);
				Level.instance.vehicleController.fader.FadeIn();
				GameMenu.instance.CheckInput();
				Level.LockAllGameplayInput(active: true);
			}
		}
		else if (state == State.Rescued)
		{
			// Control returns only once the vehicle is active and its fader is fully out.
			if (!Level.instance.vehicleController.Active || !Level.instance.vehicleController.fader.IsOut())
			{
				return;
			}
			Level.instance.vehicleController.Disembark();
			Level.instance.Player.fader.FadeInWithSpeed(3f);
			GameMenu.instance.CheckInput();
			Level.LockAllGameplayInput(active: true);
			Level.instance.Player.weapons.ShowWeapons(show: true);
			base.gameObject.SetActive(value: true);
			// The death state is applied again after the object is reactivated.
			if (killed)
			{
				OnKilled();
			}
		}
		else if (state == State.Dead && Level.Player1.fader.IsOut())
		{
			Level.instance.vehicleController.Disembark();
			Level.instance.Player.fader.FadeInWithSpeed(4f);
			GameMenu.instance.CheckInput();
			Level.LockAllGameplayInput(active: true);
			Level.instance.Player.weapons.ShowWeapons(show: true);
			base.gameObject.SetActive(value: true);
		}
	}

	private void SetFree()
	{
		state = State.Rescued;
		meshAnimator.PlayAnimation("idle");
		interactKeyword = "Mount";
		SaveGame.FlagSaveable(this);
	}

	public Saveable GetSaveable()
	{
		return saveable;
	}

	public void LoadObject(ref string[] val)
	{
		// SetFree runs first, so every loaded rat counts as at least freed.
		SetFree();
		// Newer saves have at least five fields: a marker, state, health, position and optional
		// activation. Older ones keep the state as the second character of field 1.
		if (val.Length >= 5)
		{
			health = int.Parse(val[3]);
			base.transform.position = SaveGame.StringToVector3(val[4]);
			if (val.Length >= 6)
			{
				SetActivationState(val[5] == "1");
			}
			// For the Rescued and Ridden cases, SetFree runs afterwards and sets state back to
			// Rescued, so a rat saved while ridden loads dismounted.
			state = (State)int.Parse(val[2]);
			if (state == State.Rescued)
			{
				SetFree();
			}
			if (state == State.Dead)
			{
				OnKilled();
			}
			if (state == State.Ridden)
			{
				SetFree();
			}
		}
		else if (val.Length > 1)
		{
			// Substring(1, 1) reads the second character; for example, "s1" gives state 1,
			// Rescued.
			state = (State)int.Parse(val[1].Substring(1, 1));
			health = int.Parse(val[2]);
			base.transform.position = SaveGame.StringToVector3(val[3]);
			if (state == State.Rescued)
			{
				SetFree();
			}
			if (state == State.Dead)
			{
				OnKilled();
			}
			if (state == State.Ridden)
			{
				SetFree();
			}
		}
	}

	public string SaveObject()
	{
		// The fixed "2" fills field 1, and LoadObject tells the layouts apart by field count, not
		// by this value.
		return saveable.ID + "=2=" + ((int)state).ToString() + "=" + health.ToString() + "=" + SaveGame.Vector3ToString(base.transform.position) + "=" + (_activated ? "1" : "0");
	}

	public void OnKilled()
	{
		killed = true;
		solidCollider.enabled = false;
		state = State.Dead;
		meshAnimator.Stop();
		meshAnimator.SetFrame(4);
	}
}
