/*
 * A powered saw that either stays in place or patrols in a loop through its linked power nodes.
 * FixedUpdate casts a ray ahead in the current direction; when blocked, the saw turns back toward
 * the previous node and checks again. While the scanner holds objects, Update stops moving and
 * plays cut sounds. It switches to the bloody animation and, every damageInterval, damages each
 * living creature or intact destructable, dropping dead ones from the scanner. Otherwise Update
 * counts down the bloody time and moves toward the next node. Only the powered flag is saved.
 */
using UnityEngine;

public class Cutter : PowerNode, ISaveable
{
	[SerializeField]
	private MeshAtlasAnimation meshAnimator;
	[SerializeField]
	private ObjectScanner scanner;
	[SerializeField]
	private float baseSpeed = 2f;
	[SerializeField]
	private float speedFactorUnit = 0.5f;
	[SerializeField]
	private int damage = 5;
	[SerializeField]
	private float damageInterval = 0.25f;
	[SerializeField]
	private float cutSoundInterval = 0.09f;

	[SerializeField]
	private AudioClip soundNormal;

	[SerializeField]
	private AudioClip soundCutting;

	[SerializeField]
	private AudioSource audioSource;

	private Vector3 dir = Vector3.forward;

	private int nextNode;

	private Saveable saveable = new Saveable();

	/// <summary>
	/// With at most one target node the saw never moves, and FixedUpdate skips the ray check.
	/// </summary>
	private bool Static => base.targetPowerNodes.Count <= 1;

	private float damageTimer;

	private float timeBloody;

	private bool powered = true;

	private float cutTimer;

	private bool blocked;

	private void Start()
	{
		meshAnimator.PlayAnimation("def");
		// The timer starts full, so the first frame of contact already exceeds the interval and
		// deals damage at once.
		damageTimer = damageInterval;
		if (!Static)
		{
			// A moving saw starts on node 0, and MoveToNextNode makes node 1 its first target.
			base.transform.position = base.targetPowerNodes[0].transform.position;
			MoveToNextNode();
		}
	}

	private void FixedUpdate()
	{
		if (Static || !powered)
		{
			return;
		}
		// The ray starts 0.25 above the saw and reaches 90% of the scanner radius.
		blocked = Physics.Raycast(base.transform.position + Vector3.up * 0.25f, dir, scanner.Radius * 0.9f, (int)Game.Defines.layers.solidCollision);
		if (blocked)
		{
			MoveToPreviousNode();
			// The ray is cast again along the new direction, so blocked clears if the way back is
			// free.
			blocked = Physics.Raycast(base.transform.position + Vector3.up * 0.25f, dir, scanner.Radius * 0.9f, (int)Game.Defines.layers.solidCollision);
		}
	}

	private void PlayAnimation(string anim)
	{
		// The current frame is kept across the swap, so switching between "def" and "bloody" does
		// not restart the animation.
		int frame = meshAnimator.CurrentFrame;
		meshAnimator.PlayAnimation(anim);
		meshAnimator.SetFrame(frame);
	}

	private void Update()
	{
		if (!powered)
		{
			return;
		}
		if (scanner.objects.Count > 0)
		{
			cutTimer += Time.deltaTime;
			if (cutTimer >= cutSoundInterval)
			{
				SoundPlayer.PlaySoundOnce(audioSource, Game.Sounds.cutSounds[Random.Range(0, Game.Sounds.cutSounds.Length)], 0.6f, audioSource.pitch);
				cutTimer = 0f;
			}
			damageTimer += Time.deltaTime;
			// The bloody look lasts 3 s after the last frame with contact.
			timeBloody = 3f;
			if (meshAnimator.CurrentAnimationName == "def")
			{
				PlayAnimation("bloody");
			}
			if (!(damageTimer > damageInterval))
			{
				return;
			}
			damageTimer = 0f;
			for (int i = 0; i < scanner.objects.Count; i++)
			{
				GameObject target = scanner.objects[i];
				if (target == null)
				{
					continue;
				}
				Creature creature = target.GetComponent<Creature>();
				if (creature != null)
				{
					if (!creature.Alive)
					{
						scanner.RemoveTarget(target);
						// i is stepped back after RemoveTarget, so the same index is read again on
						// the next pass.
						i--;
					}
					else
					{
						creature.Damage(damage, base.transform.position);
					}
					continue;
				}
				Destructable destructable = target.GetComponent<Destructable>();
				if (destructable)
				{
					if (destructable.IsDestroyed())
					{
						scanner.RemoveTarget(target);
						i--;
					}
					else
					{
						destructable.Damage(damage);
					}
				}
			}
		}
		else
		{
			if (timeBloody > 0f)
			{
				timeBloody -= Time.deltaTime;
				if (timeBloody < 0f)
				{
					PlayAnimation("def");
				}
			}
			if (!blocked && !Static)
			{
				float distanceToTarget = DistanceToTarget;
				base.transform.position += dir * baseSpeed * Time.deltaTime;
				// Overshoot shows as growing distance. With speed 2 and dt 0.02, a step is 0.04;
				// from 0.01 away the saw ends 0.03 past, 0.03 > 0.01, so it snaps onto the node
				// and picks the next one.
				if (DistanceToTarget > distanceToTarget)
				{
					base.transform.position = NextNodePosition;
					MoveToNextNode();
				}
			}
		}
	}

	private void MoveToNextNode()
	{
		nextNode++;
		// The index wraps to 0, so the path loops from the last node back to the first.
		if (nextNode >= base.PowerNodesCount)
		{
			nextNode = 0;
		}
		dir = (NextNodePosition - base.transform.position).normalized;
	}

	private void MoveToPreviousNode()
	{
		nextNode--;
		if (nextNode < 0)
		{
			nextNode = base.PowerNodesCount - 1;
		}
		dir = (NextNodePosition - base.transform.position).normalized;
	}

	private Vector3 NextNodePosition => base.targetPowerNodes[nextNode].transform.position;

	private float DistanceToTarget => (NextNodePosition - base.transform.position).magnitude;

	internal override void OnPowerNodeActivated()
	{
		powered = true;
		meshAnimator.enabled = true;
		audioSource.enabled = true;
	}

	internal override void OnPowerNodeDeactivated()
	{
		powered = false;
		meshAnimator.enabled = false;
		audioSource.enabled = false;
		// Flagging happens only on power loss and only if the saveable is not already flagged.
		if (!saveable.Flagged)
		{
			SaveGame.FlagSaveable(this);
		}
	}

	public Saveable GetSaveable()
	{
		return saveable;
	}

	public void LoadObject(ref string[] val)
	{
		// A saved "0" switches the saw off; any other value leaves powered as it is.
		if (val[1] == "0")
		{
			powered = false;
		}
	}

	public string SaveObject()
	{
		return saveable.ID + "=" + (powered ? "1" : "0");
	}
}
