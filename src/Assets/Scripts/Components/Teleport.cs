/*
 * Trigger pad that moves player 1 to the first linked power node's position. If no teleport is
 * active, entering it moves and rotates the player, locks input, plays a sound and effect, and
 * applies ambient and weather settings. It then hands those settings to the player's transitioner.
 * A static active reference marks a teleport in progress. The pad that started it counts down
 * teleportTime, then clears it and unlocks input. Power toggles the particles, audio and trigger,
 * and is saved as 1 or 0.
 */
using UnityEngine;

public class Teleport : PowerNode, ISaveable
{
	[SerializeField] private ParticleSystem particles;
	[SerializeField] private ParticleSystem particlesStars;
	[SerializeField] private AudioSource audioSource;
	[SerializeField] private Collider teleportTrigger;
	[SerializeField] private float particlesRotationSpeed = 5;
	[SerializeField] private float teleportTime = 1;
	[SerializeField] private AudioClip teleportSound;
	
	private Vector3 target = Vector3.zero;
	private Saveable saveable = new Saveable();
	private AmbientData ambientData;
	private bool powered = true;
	private float timer;
	private bool disableWeather = false;
	private bool disableAmbientSound = false;
	private TransitionData transitionData = new TransitionData();
	private static Teleport active;

	public TransitionData TransitionData { get { return transitionData; } }
	
	void Start()
	{
		// With no linked nodes there is no destination, so the pad deactivates itself.
		if (targetPowerNodes.Count == 0)
		{
			gameObject.SetActive(false);
		}
		else
		{
			target = targetPowerNodes[0].transform.position;
		}

		// Each Start clears the shared static, so no earlier teleport still counts as in progress.
		active = null;
		timer = teleportTime;
	}

	void Update()
	{
		particles.transform.Rotate (Vector3.up, particlesRotationSpeed * Time.deltaTime);
		particlesStars.transform.Rotate (Vector3.up, -particlesRotationSpeed * Time.deltaTime);
		// Only the pad that started the teleport counts down; the others still spin their
		// particles.
		if (PlayerBeingTeleported && active == this)
		{
            timer -= Time.deltaTime;
			// With the default teleportTime of 1, input unlocks about one second after entering,
			// and the timer resets for the next use.
			if (timer <= 0)
			{
				timer = teleportTime;
				active = null;
				Level.Player1.LockInput(false);
            }
		}
	}

	public void SetParameter(int parameter)
	{
		// Parameter 1 makes the pad start unpowered; any other value is ignored.
		if (parameter == 1)
		{
			SetPower(false);
		}
	}

	static bool PlayerBeingTeleported { get { return active != null; } }

	void OnTriggerEnter(Collider other)
	{
		if (other.tag == "Player")
		{
            // This blocks a chain teleport from a pad the player lands on while the countdown is
            // still running.
            if (PlayerBeingTeleported)
                return;

            Level.Player1.MovePlayer(target);

			active = this;
            Level.Player1.LockInput(true);
            SoundPlayer.PlaySound(teleportSound, 1);            
			Level.Player1.ShowTeleportFx();			
			Level.Player1.transform.rotation = Quaternion.Euler(transform.eulerAngles);
			if (ambientData)
			{
                ambientData.Use();
            }
		    WeatherManager.ShowWeather(!disableWeather);
            SoundPlayer.FadeAmbient(!disableAmbientSound);
			Level.Player1.OnRotationSet(transform.eulerAngles);

			// Copies these settings into transitionData so the transitioner's Data matches; the
			// target location and music are not set here.
			transitionData.ambientData = ambientData;
			transitionData.disableWeather = disableWeather;
			transitionData.disableAmbientSound = disableAmbientSound;
			Level.Player1.transitioner.SetData(transitionData);
		}
	}

    public void SetAmbientData(AmbientData data)
	{
        ambientData = data;
    }
	internal void SetDisableWeather() { disableWeather = true; }
	internal void SetDisableAmbientSound() { disableAmbientSound = true; }

	internal override void OnPowerNodeActivated()
	{
		SetPower(true);

		SaveGame.FlagSaveable(this);

		return;
	}

	internal override void OnPowerNodeDeactivated()
	{
		SetPower(false);

		SaveGame.FlagSaveable(this);

		return;
	}

	void SetPower(bool set)
	{
		powered = set;
		// The true argument makes Play and Stop also apply to child particle systems.
		if(set)
		{
			particles.Play(true);
		}
		else
		{
			particles.Stop(true);
		}
		audioSource.enabled = set;
		// Disabling the trigger means an unpowered pad cannot be entered.
		teleportTrigger.enabled = set;
	}

	public string SaveObject()
	{
		return (this.saveable.ID) + "=" + (powered ? "1" : "0");
	}

	public void LoadObject(ref string[] val)
	{
		SetPower(val[1] == "1");
	}

	public Saveable GetSaveable()
	{
		return saveable;
	}
}
