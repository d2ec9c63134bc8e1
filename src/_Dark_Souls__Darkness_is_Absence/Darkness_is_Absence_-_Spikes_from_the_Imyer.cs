/*
 * A timed trap cycling through four states. After waitBeforeOpen it opens, moving its spikes by up
 * to openAmount; it holds for waitBeforeStrike, then closes and, on reaching closed, damages every
 * creature within hitRange. The collider is off while opened; in other states it is switched on
 * only when no creature stands in range. Losing power forces the trap open and holds it there
 * until power returns. State, timers and power flag save to and load from an '='-separated string.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpikeTrap : PowerNode, ISaveable
{
	enum State
	{
		closed,
		opening,
		opened,
		closing
	}

	[SerializeField] float hitRange = 1;
	[SerializeField] int damage = 10;
	[SerializeField] float openSpeed = 2;
	[SerializeField] float closeSpeed = 6;
	[SerializeField] AnimationCurve openCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	[SerializeField] AnimationCurve closeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	[SerializeField] float openAmount = 0.5f;
	[SerializeField] float waitBeforeStrike = 1.5f;
	[SerializeField] float waitBeforeOpen = 0.5f;

	[Header("Settings")]
    [SerializeField] LayerMask hitMask;
    [Tooltip("When doors can't close due to obstacle, they will try to close again with this delay.")]
    [Header("Links")]
    [SerializeField] GameObject[] spikes;
    [SerializeField] BoxCollider spikesCollider;
    [SerializeField] AudioSource audioSource;
    [SerializeField] MeshRenderer[] meshLeft;
    [SerializeField] MeshRenderer[] meshRight;
    [Header("Audio")]
	[SerializeField] AudioClip spikeOpenSound;
	[SerializeField] AudioClip spikeCloseSound;
    [Header("Textures")]
    [SerializeField] Texture texBloodyLeft;
	[SerializeField] Texture texBloodyRight;


    [Header("**DEBUG**")]
	Saveable saveable = new Saveable();
	private State state;

	private float timer;

	private float waitBeforeStrikeTimer;

	private float waitBeforeOpenTimer;

	private bool active = true;

	private bool hitAnyone;

	float colliderHalfWidth = 0.2f;

	private void Start()
	{
		if (spikesCollider)
		{
			colliderHalfWidth = spikesCollider.size.z * 0.5f;
		}
		SaveGame.FlagSaveable(this);
	}

    public void IgnoreNavMeshCollider()
    {
        LocalNavMeshBuilder.Instance.RemoveBuildSource(spikesCollider);
    }

    public void SetParameters(float startTimeOffset, float timeFactor)
	{
		// timeFactor shortens the hold: 0.5 gives 1.5 s. startTimeOffset delays the first opening.
		waitBeforeStrike = 2f - timeFactor;
		waitBeforeOpenTimer = startTimeOffset;
	}

	private void Update()
	{
		if (state == State.opening)
		{
			// timer runs between 0 and 1. At openSpeed 2, opening takes 0.5 s, and closing at
			// closeSpeed 6 takes about 0.17 s; both are shaped by openCurve.
			timer += Time.deltaTime * openSpeed;
			if (timer >= 1f)
			{
				SetState(State.opened);
				timer = 1f;
			}
			SetSpikeOpenedPercentage(openCurve.Evaluate(timer));
		}
		if (state == State.closing)
		{
			timer -= Time.deltaTime * closeSpeed;
			if (timer <= 0f)
			{
				SetState(State.closed);
				// Finishing the close re-arms the open delay for the next cycle.
				waitBeforeOpenTimer = waitBeforeOpen;
				timer = 0f;
			}
			SetSpikeOpenedPercentage(openCurve.Evaluate(timer));
		}

		if (state == State.opened)
		{
			// While unpowered, an opened trap leaves Update here and never counts down to close.
			if (!active)
			{
				return;
			}
			waitBeforeStrikeTimer -= Time.deltaTime;
			if (waitBeforeStrikeTimer <= 0f)
			{
				Close();
			}
		}

		// A collider left off because a creature was in range is retried every frame in the other
		// states until the range is clear.
		if (!spikesCollider.enabled)
		{
			if (state == State.closed || state == State.closing || state == State.opening)
			{
				if (IsPathFree())
				{
					EnableCollider(enable: true);
				}
			}
		}

		if (state == State.closed)
		{
			waitBeforeOpenTimer -= Time.deltaTime;
			if (waitBeforeOpenTimer <= 0f)
			{
				Open();
			}
		}
	}


    private void SetSpikeOpenedPercentage(float percentage)
    {
        foreach (GameObject spike in spikes)
        {
            Vector3 forward = spike.transform.worldToLocalMatrix.MultiplyVector(-this.transform.forward);
            spike.transform.localPosition = forward * percentage * openAmount;
        }
    }

    private void Open()
	{
		SetState(State.opening);
		SoundPlayer.PlaySound(audioSource, spikeOpenSound);
	}

	private void Close()
	{
		SetState(State.closing);
		SoundPlayer.PlaySound(audioSource, spikeCloseSound);
	}

	private void SetState(State newState)
	{
		// Setting the current state again is ignored, so timers and hits act only on real
		// transitions.
		if (state == newState)
		{
			return;
		}
		state = newState;
		if (state == State.opened)
		{
			waitBeforeStrikeTimer = waitBeforeStrike;
			EnableCollider(enable: false);
		}
		else if (IsPathFree())
		{
			EnableCollider(enable: true);
		}
		if (state == State.closed)
		{
			// Damage comes only on the transition into closed, once per cycle.
			HitTargets();
		}
	}

	private void EnableCollider(bool enable)
	{
		spikesCollider.enabled = enable;
	}

	private bool IsPathFree()
	{
		return !Level.AnyCreatureInRange(base.transform.position, hitRange);
	}

	private void HitTargets()
	{
		List<Creature> creaturesInRange = Level.GetCreaturesInRange(base.transform.position, hitRange);
		if (creaturesInRange == null)
		{
			return;
		}
		// On the first hit only, every left and right mesh shifts its UVs 0.125 along x, moving to
		// another texture region. Reading MeshFilter.mesh gives each renderer its own mesh
		// instance, so shared meshes are not changed.
		if (!hitAnyone)
		{
			hitAnyone = true;
            for (int i = 0; i < meshLeft.Length; i++)
            {
                MeshFilter mf = meshLeft[i].GetComponent<MeshFilter>();
                Vector2[] uvs = mf.mesh.uv;
                for (int i2 = 0; i2 < uvs.Length; i2++)
                {
                    uvs[i2].x += 0.125f;
                }
                mf.mesh.uv = uvs;
            }
            for (int i = 0; i < meshRight.Length; i++)
            {
                MeshFilter mf = meshRight[i].GetComponent<MeshFilter>();
                Vector2[] uvs = mf.mesh.uv;
                for (int i2 = 0; i2 < uvs.Length; i2++)
                {
                    uvs[i2].x += 0.125f;
                }
                mf.mesh.uv = uvs;
            }
        }
		foreach (Creature creature in creaturesInRange)
		{
			creature.Damage(damage, base.transform.position);
		}
	}

	internal override void OnPowerNodeActivated()
	{
		active = true;
	}

	internal override void OnPowerNodeDeactivated()
	{
		active = false;
		// Going unpowered while closed or closing starts opening; an opening or opened trap just
		// stays that way.
		if (state != State.opening && state != State.opened)
		{
			SetState(State.opening);
		}
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.DrawWireSphere(base.transform.position, hitRange);
	}

	public string SaveObject()
	{
		// Fields are ID, activation, state, timer in hundredths, wait timer in hundredths and
		// power flag. For example, timer 0.756 saves as 75 and loads as 0.75. The wait field is
		// waitBeforeOpenTimer when closed, else waitBeforeStrikeTimer.
		return saveable.ID + "=" + ActivatedString + "=" + (int)state + "=" + (int)(timer * 100f) + "=" + (int)((state == State.closed) ? (waitBeforeOpenTimer * 100f) : (waitBeforeStrikeTimer * 100f)) + "=" + (active ? "1" : "0");
	}

	public void LoadObject(ref string[] val)
	{
		SetActivationState(val[1] == "1");
		state = (State)int.Parse(val[2]);
		timer = (float)int.Parse(val[3]) / 100f;
		if (state == State.closed)
		{
			waitBeforeOpenTimer = (float)int.Parse(val[4]) / 100f;
		}
		else
		{
			waitBeforeStrikeTimer = (float)int.Parse(val[4]) / 100f;
		}
		// The spikes are moved to the loaded timer's position right away.
		SetSpikeOpenedPercentage(openCurve.Evaluate(timer));
		active = (val[5] == "1");
	}

	public Saveable GetSaveable()
	{
		return saveable;
	}
}
