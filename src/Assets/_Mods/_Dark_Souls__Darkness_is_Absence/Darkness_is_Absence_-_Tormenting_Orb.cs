/*
 * A projectile that flies, arcing under gravity when enabled, until a sphere cast meets solid
 * geometry; it then sticks to that surface and switches on its scanner and ground effect. While
 * alive, each frame it links up to five living creatures that the scanner sees with a clear line,
 * drawing a wavy line to each. Every 0.1 seconds it burns them from a shared damage budget of 200.
 * An empty budget spawns smoke and shrinks the orb away. If its lifetime ends first, it explodes
 * into area damage sized by the budget left.
 */
using UnityEngine;

public class ScorchlashOrb : MonoBehaviour, IDynamicSaveable
{
	public RangeFloat speedRandom;
	public Rigidbody body;
	public MeshRenderer meshRenderer;
	public MeshAtlasAnimation meshAnimator;
	public float speed = 20f;
	public Transform visualRoot;
	public string prefabName;
	public float soundRange = -1f;
	public float soundVolume = 1f;
	public float lifeTime = 15f;
	[Header("Gravity")]
	public bool gravity;
	public float gravityValue = 1f;
	public RangeFloat startVerticalForce = new RangeFloat(0f, 0.5f);
	public Transform groundFx;
	public ObjectScanner scanner;
	public AudioSource audioSource;
	public LineRenderer[] lines;
	public GameObject prefabSmoke;
	public GameObject prefabExplosion;
	public AudioClip soundExplode;
	public AudioClip soundPuff;
	GameObject followingTarget;
	Team team;
	Vector3 flyDirection = Vector3.forward;
	int damage = 1;
    [SerializeField] float safetyDestroyTimer = 4;
    [SerializeField] bool safetyDestroySpawnEffect;
	enum HitResult
	{
		None,
		Wall,
		Object,
		Player,
		Creature,
		Reflected
	}
	float followTimer;
	float followStrength = 0.1f;
	float flySpeed;
	float durationTimer;
	float curveAnim;
	float damageTimer;
	RaycastHit hit;
	WeaponInfo weaponInfo;

	/// <summary>
	/// Resets the follow and safety timers so a re-enabled orb starts fresh. A negative soundRange
	/// defaults to 10. This flight's speed is rolled as speed plus a random extra.
	/// </summary>
	private void OnEnable()
	{
		if (body == null)
		{
			body = GetComponent<Rigidbody>();
		}
		followTimer = 0f;
		followStrength = 0.1f;
		followingTarget = null;
		if (soundRange < 0f)
		{
			soundRange = 10f;
		}
		safetyDestroyTimer = 4;

		if (meshAnimator)
		{
			meshAnimator.Reset();
		}
		SaveGame.RegisterDynamicSaveable(this);
		flySpeed = speed + speedRandom.Random;
	}

	private void Disable()
	{
		SaveGame.UnregisterDynamicSaveable(this);
		gameObject.SetActive(value: false);
	}

	Creature[] creatures = new Creature[5];
	int buffer = 200;

	private void Update()
	{
		curveAnim += Time.deltaTime * 3f;
		if (curveAnim >= 1f)
		{
			curveAnim = 0f;
		}
		durationTimer += Time.deltaTime;
		if (durationTimer >= lifeTime)
		{
			Instantiate(prefabExplosion, transform.position, Quaternion.identity);
			GameObject areaOfDamage = Instantiate(Game.Defines.areaOfDamagePrefab, transform.position, Quaternion.identity);
			// Explosion damage is the remaining budget clamped to 20..70: a full 200 gives 70, and
			// 35 left gives 35.
			int damage = (int)Mathf.Clamp(buffer, 20, 70);
			areaOfDamage.GetComponent<AreaDamage>().Setup(damage, 2f, -1f);
			areaOfDamage.GetComponent<AreaDamage>().IgnoreDamageDistribution();
			SoundPlayer.PlaySoundOnPosition(soundExplode, transform.position, 0.8f, 1f, 7);
			SaveGame.UnregisterDynamicSaveable(this);
			Destroy(gameObject);
			return;
		}
		int targetCount;
		for (int i = 0; i < 5; i++)
		{
			lines[i].gameObject.SetActive(value: false);
			creatures[i] = null;
		}

		// With the budget spent, the orb shrinks by 4 per second on each axis and is destroyed
		// below 0.1, so from scale 1 this takes about 0.225 s.
		if (buffer <= 0)
		{
			transform.localScale = transform.localScale - Vector3.one * Time.deltaTime * 4;
			if (transform.localScale.x < 0.1f)
			{
				SaveGame.UnregisterDynamicSaveable(this);
				Destroy(gameObject);
			}
			return;
		}

		targetCount = 0;
		for (int i = 0; i < scanner.ObjectsCount; i++)
		{
			Creature creature = scanner.objects[i].GetComponent<Creature>();
			if (creature == null || !creature.Alive)
			{
				continue;
			}
			Vector3 direction = creature.transform.position + Vector3.up * 0.35f - transform.position;
			// The ray starts 5% of the way toward a point 0.35 above the creature's origin. Any
			// solid hit before that point means no line.
			if (!Physics.Raycast(transform.position + direction * 0.05f, direction.normalized, out RaycastHit hitInfo, direction.magnitude, Game.Defines.layers.solidCollision))
			{
				creatures[targetCount] = creature;
				lines[targetCount].gameObject.SetActive(value: true);
				targetCount++;
				if (targetCount > 4)
				{
					break;
				}
			}
		}
		for (int i = 0; i < lines.Length; i++)
		{
			if (creatures[i] != null)
			{
				Vector3 from = (creatures[i].transform.position + Vector3.up * 0.35f - transform.GetChild(0).position).normalized;

				// Get a perpendicular vector
				Vector3 perpVector = Vector3.Cross(GameUtil.RightVector(from).normalized, from);

				for (int j = 0; j < lines[i].positionCount; j++)
				{
					// progress runs 0 to 1 across the points, and each point starts on the
					// straight segment. Interior points are pushed sideways by the curve evaluated
					// at progress minus curveAnim, wrapped into 0..1, so the bends travel along
					// the line. For example, progress 0.25 with curveAnim 0.6 gives phase 0.65.
					float progress = (float)j / ((float)lines[i].positionCount - 1f);
					Vector3 point = Vector3.Lerp(transform.GetChild(0).position, creatures[i].transform.position + Vector3.up * 0.35f, progress);
					float amplitude = (j != lines[i].positionCount - 1) ? 0.3f : 0.1f;
					float phase = progress - curveAnim;
					if (phase < 0f)
					{
						phase += 1f;
					}
					if (phase > 1f)
					{
						phase -= 1f;
					}
					if (j > 0 && j < lines[i].positionCount - 1)
					{
						point += perpVector * (GameUtil.FloatValueEvaluate(phase) - 0.5f) * amplitude;
					}
					lines[i].SetPosition(j, point);
				}
				lines[i].SetPosition(0, transform.GetChild(0).transform.position);
			}
		}

		damageTimer += Time.deltaTime;
		if (damageTimer >= 0.1f)
		{
			damageTimer = 0f;
			// Each tick, every target takes 2 burn damage with a 50% chance to start burning, and
			// each hit takes 2 from the budget. With five targets, 200 lasts about 2 s. Reaching
			// zero mid-loop spawns smoke and returns, sparing the remaining targets that tick.
			foreach (Creature creature in creatures)
			{
				if (!(creature == null) && creature.Alive)
				{
					int tickDamage = 2;
					creature.Damage(tickDamage, transform.position, ElementalEffect.burn);
					if (Random.value > 0.5f)
					{
						creature.ApplyBurning();
					}
					buffer -= tickDamage;
					if (buffer <= 0)
					{
						Instantiate(prefabSmoke, transform.position + Vector3.down * 0.1f, Quaternion.identity);
						SoundPlayer.PlaySoundOnPosition(soundPuff, transform.position, 0.8f, 1f, 7);
						return;
					}
				}
			}
		}
		audioSource.enabled = ((targetCount > 0) ? true : false);
	}

	private void FixedUpdate()
	{
		if (gravity)
		{
			flyDirection.y -= Time.deltaTime * gravityValue;
			Vector3 step = flyDirection * flySpeed * Time.deltaTime;
			// The cast starts one unit behind the orb and reaches the step plus 0.8, so a surface
			// just passed or just ahead is still caught.
			Vector3 castOrigin = transform.position - step.normalized;
			float distance = step.magnitude + 0.8f;
			if (Physics.SphereCast(castOrigin, 0.2f, step.normalized, out hit, distance, Game.Defines.layers.solidCollision.value))
			{
				// The orb is set one sphere radius, 0.2, off the surface. Clearing gravity ends
				// the flight, and the ground effect and child visual are turned to face into the
				// surface.
				body.Move(hit.point + hit.normal * 0.2f, Quaternion.identity);
				gravity = false;
				scanner.gameObject.SetActive(value: true);
				groundFx.gameObject.SetActive(value: true);
				groundFx.transform.forward = -hit.normal;
				transform.GetChild(0).forward = -hit.normal;
				groundFx.transform.position = hit.point + hit.normal * 0.02f;
				transform.GetChild(0).GetComponent<Billboard>().ZeroRotation();
			}
            else
            {

                // If no surface is met within 4 seconds of enabling, the orb destroys itself.
                safetyDestroyTimer -= Time.deltaTime;
                if (safetyDestroyTimer < 0)
                    OnHit();
                body.MovePosition(transform.position + step);
            }
		}
	}

	private void OnHit()
	{
		SaveGame.UnregisterDynamicSaveable(this);
		Destroy(gameObject);
	}

	internal void SetWeaponInfo(WeaponInfo info)
	{
		weaponInfo = info;
		damage = weaponInfo.damage;
	}

	public void SetDirection(Vector3 dir)
	{
		dir.Normalize();
		flyDirection = dir;
		if (gravity)
		{
			flyDirection.y += startVerticalForce.Random;
		}
	}

	public void Setup(Team damageTeam, int damageValue, Vector3 startPosition)
	{
		damage = damageValue;
		team = damageTeam;
		if (body)
		{
			body.position = startPosition;
		}
	}

	public string SaveObject_Dynamic()
	{
		// Without a save ID for prefabName, the orb leaves the save list and writes nothing.
		// Otherwise it writes type 3, the ID, the position and the fly direction, joined by '='.
		if (string.IsNullOrEmpty(Game.Defines.worldBank.GetSaveableID(prefabName)))
		{
			SaveGame.UnregisterDynamicSaveable(this);
			return "";
		}
		return 3 + "=" + Game.Defines.worldBank.GetSaveableID(prefabName) + "=" + SaveGame.Vector3ToString(base.transform.position) + "=" + SaveGame.Vector3ToString(flyDirection);
	}

	public void LoadObject_Dynamic(ref string[] val)
	{
		flyDirection = SaveGame.StringToVector3(val[3]);
		SaveGame.RegisterDynamicSaveable(this);
	}
}
