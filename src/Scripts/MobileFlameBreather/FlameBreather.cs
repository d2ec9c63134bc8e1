/*
 * A powered flame trap that alternates between waiting and burning phases, each lasting its
 * configured duration, with timer measuring time in the current phase. While burning, it damages
 * every living creature in the scanner each damageInterval with the burn element, and sets
 * non-player creatures burning. SetState resets the timer and syncs particles and audio to the
 * phase. Deactivating the power node freezes the cycle and silences it. The save line holds the
 * state, the timer in hundredths and the powered flag.
 */
using System;
using UnityEngine;

public class FlameBreather : PowerNode, ISaveable
{
	private enum State
	{
		burning,
		waiting
	}

	[SerializeField]
	private ObjectScanner scanner;
	[SerializeField]
	private int damage = 5;
	[SerializeField]
	private float damageInterval = 0.25f;
	[SerializeField]
	private float cutSoundInterval = 0.09f;

	[SerializeField]
	private float durationBurn = 2f;

	[SerializeField]
	private float durationWait = 2f;

	[SerializeField]
	private AudioSource audioSource;

	[SerializeField]
	private ParticleSystem particles;

	private float damageTimer;

	private float timer;

	private bool blocked;

	private bool powered = true;

	/// <summary>
	/// Starting in waiting means the first burst comes after durationWait.
	/// </summary>
	private State state = State.waiting;

	private Saveable saveable = new Saveable();

	private void Start()
	{
		damageTimer = damageInterval;
	}

	private void Update()
	{
		if (!powered)
		{
			return;
		}
		timer += Time.deltaTime;
		// The else-if allows one phase change per frame; with both durations at 2, one full cycle
		// takes about 4 s.
		if (state == State.waiting && timer > durationWait)
		{
			SetState(State.burning);
		}
		else if (state == State.burning && timer > durationBurn)
		{
			SetState(State.waiting);
		}
		if (state == State.burning)
		{
			if (scanner.objects.Count <= 0)
			{
				// damageTimer is not reset between bursts or when the scanner is empty; Start sets
				// it full, so the first contact damages at once.
				return;
			}
			damageTimer += Time.deltaTime;
			if (!(damageTimer > damageInterval))
			{
				return;
			}
			damageTimer = 0f;
			for (int i = 0; i < scanner.objects.Count; i++)
			{
				GameObject gameObject = scanner.objects[i];
				if (gameObject == null)
				{
					continue;
				}
				Creature component = gameObject.GetComponent<Creature>();
				// Only Creature components are damaged; other scanned objects are skipped.
				if (!(component == null))
				{
					if (!component.Alive)
					{
						scanner.RemoveTarget(gameObject);
						// i is stepped back after RemoveTarget, so the same index is read again.
						i--;
						continue;
					}
					component.Damage(damage, base.transform.position, ElementalEffect.burn);
					if (!component.IsPlayer)
					{
						component.ApplyBurning();
					}
				}
			}
		}
	}

	private void SetState(State nextState)
	{
		state = nextState;
		timer = 0f;
		if (state == State.burning)
		{
			particles.Play();
		}
		else
		{
			particles.Stop();
		}
		audioSource.enabled = state == State.burning;
	}

	internal override void OnPowerNodeActivated()
	{
		powered = true;
		// Restoring power resumes the current phase and timer rather than restarting the cycle.
		audioSource.enabled = state == State.burning;
		if (state == State.burning)
		{
			particles.Play();
		}
	}

	internal override void OnPowerNodeDeactivated()
	{
		powered = false;
		audioSource.enabled = false;
		if (!saveable.Flagged)
		{
			SaveGame.FlagSaveable(this);
		}
		particles.Stop();
	}

	public Saveable GetSaveable()
	{
		return saveable;
	}

	public void LoadObject(ref string[] val)
	{
		State nextState = (State)int.Parse(val[1]);
		SetState(nextState);
		// The timer is set after SetState because SetState zeroes it; a saved 150 gives 1.5 s.
		timer = (float)int.Parse(val[2]) / 100f;
		powered = val[3] == "1";
		if (!powered)
		{
			particles.Stop();
			audioSource.enabled = false;
		}
	}

	public string SaveObject()
	{
		return saveable.ID + "=" + ((int)state).ToString() + "=" + ((int)(timer * 100f)).ToString() + "=" + (powered ? "1" : "0");
	}
}
