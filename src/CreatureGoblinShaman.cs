/*
 * A creature that sits idle until it spots the player, then leaps at its target several times in a
 * row. After the last landing it plays an attack and wanders around its spawn point, and OnFire
 * launches a line of ice spikes along the ground. Update dispatches on the current State, SetState
 * runs each state's entry actions, and animation-end callbacks move it on to the next state. On
 * death it drops treasure pickups one at a time with gore before hiding its mesh. Save and load
 * write state, counters and timers as "="-separated fields, with floats scaled by 100.
 */
using static Game;
using UnityEngine;

public class CreatureGoblinShaman : Creature
{
	/// <summary>
	/// These values are written as ints by SaveObject_AdditionalInfo and cast back on load, so
	/// renumbering or reordering them changes how existing saves are read.
	/// </summary>
	enum State
	{
		none = -1,
		idle = 0,
		move,
		attack,
		rainOfFire,
		hurt,
		dead,
		leapingIntro,
		leaping,
	}

	/// <summary>
	/// The int value of NextStep is stored as the second save field, so the same ordering rule
	/// applies.
	/// </summary>
	enum NextStep
	{
		fire,
		fireIdle,
		leaping,
		fireRain,
		intro
	}
	[SerializeField] GameObject projectile;
	[SerializeField] GameObject iceSpike;
	[SerializeField] AnimationCurve leapCurve;
	[SerializeField] ShakeInfo leapShake;
	[SerializeField] ParticleSpawnInfo leapHitGroundParticles;
	[SerializeField] float[] projectileAngles;
	[SerializeField] AoeDamageInfo leapDamageInfo;
	[SerializeField] int amountOfTreasureToDrop;
	[SerializeField] PickupInfo[] treasureToDrop;

	[Header("Ranged Properties")]
	[SerializeField] float attackInterval = 0.5f;
	[SerializeField] float seekTargetInterval = 1f;

	[Header("Behavior Info")]
	[SerializeField] float rainOfFireDuration = 15f;
	[SerializeField] int enemiesToSpawn = 3;
	[SerializeField] int leapsPerRound = 3;
	[SerializeField] int idleFires = 3;
	[SerializeField] float waitForKillsDuration = 15f;
	[SerializeField] float leapPrepareTime = 0.5f;
	[SerializeField] float leapCooldown = 0.75f;
	[SerializeField] float leapSpeed = 3f;

	[Header("Animations")]
	[SerializeField] string idleAnimation;
	[SerializeField] string walkAnimation;
	[SerializeField] string attackAnimation;
	[SerializeField] string prepareAnimation;
	[SerializeField] string hurtAnimation;
	[SerializeField] string dieAnimation;
	[SerializeField] int defeatedFrame;

	[Header("Sounds")]
	[SerializeField] AudioClip soundAlarm;
	[SerializeField] AudioClip soundDamage;
	[SerializeField] AudioClip soundHitGround;
	[SerializeField] AudioClip soundAttack;
	[SerializeField] AudioClip soundLeap;

	[Header("References")]
	[SerializeField] MeshAtlasAnimation meshAnimator;
	[SerializeField] GameObject fireRainPrefab;
	[SerializeField] GameObject prefabObjectSpawner;
	[SerializeField] GameObject prefabCrack;
	/// <summary>
	/// Seconds left before CanAttack turns true. ProcessAttackCooldown counts it down and
	/// ResetFireCooldown refills it.
	/// </summary>
	float attackCooldown = 0f;
	float seekTargetTimer = 0f;

	State state = State.none;

	Vector3 startPosition = Vector3.zero;

	IntervalTimer enemySpawnTimer = new IntervalTimer();

	Creature player;

	int leapCount = 0;
	int firesMade = 0;
	int spawnCount = 0;

	/// <summary>
	/// Countdown used during rainOfFire. When it drops below zero, Update switches to the fire
	/// step.
	/// </summary>
	float timerEvent = 0;
	float timerLeapPrepare = 0;

	/// <summary>
	/// Leap progress from 0 to 1 along the straight line from leapStart to leapTarget. It is also
	/// the input to leapCurve for the height of the jump.
	/// </summary>
	float leapingPath = 0;
	float leapHeight = 1;
	float leapSpeedFactor = 1f;

	NextStep nextStep = NextStep.fire;
	int rainCount = 0;
	/// <summary>
	/// Shared timer. In rainOfFire it counts down between fire rain spawns, and in dead it counts
	/// up between treasure drops. The two states never run together, so the reuse does not collide.
	/// </summary>
	float timer;
	float goreTimer;
	int treasureSpawned;

	[SerializeField] float iceSpikeSpawnInterval = 0.1f;
	[SerializeField] float iceLanceSpeed = 5f;
	Vector3 iceStart;
	Vector3 iceEnd;
	/// <summary>
	/// A value of -1 means no lance is active. A value from 0 to 1 is how far the spike line has
	/// travelled from iceStart to iceEnd.
	/// </summary>
	float iceTimer = -1f;
	Vector3 leapTarget = Vector3.zero;
	Vector3 leapStart = Vector3.zero;
	float iceSpikeSpawnTimer;

	GameObject crack;

	bool CanAttack
	{
		get
		{
			return attackCooldown <= 0f;
		}
	}

	/// <summary>
	/// Only a fresh spawn sets these here; a loaded object gets them from
	/// LoadObject_AdditionalInfo. With attackInterval 0.5, the first cooldown falls between 0.125
	/// and 0.5.
	/// </summary>
	protected override void OnStart()
	{
		player = Level.GetPlayer(0);
		if (!Loaded)
		{
			SetState(State.idle);
			attackCooldown = UnityEngine.Random.Range(attackInterval * 0.25f, attackInterval);
			startPosition = transform.position;
		}
		enemySpawnTimer.SetInterval(0.5f);
		agent.speed = MovementSpeed;
	}

	void ProcessAttackCooldown()
	{
		if (attackCooldown > 0)
		{
			attackCooldown -= Time.deltaTime;
		}
	}

	static float seekRange = 20f;

	/// <summary>
	/// Off Easy, every fourth drop (rainCount 0, 4, 8, 12…) lands on the player. Counts divisible
	/// by 6 but not by 4 (6, 18…) aim ahead of a moving player by five times its velocity. A count
	/// such as 12 takes the first branch because it is checked first. Every other drop, and every
	/// drop on Easy, lands at a random point within 8 units of the shaman.
	/// </summary>
	void SpawnFireRain()
	{
		Vector3 position = GameUtil.RandomPositionInRange(transform.position, 8f, 8f);
		if (LiveData.CurrentDifficulty != Difficulty.Easy)
		{
			if (rainCount % 4 == 0)
			{
				position = Level.Player1.transform.position;
			}
			else if (rainCount % 6 == 0)
			{
				if (Level.Player1.Velocity.magnitude > 0)
				{
					position = Level.Player1.transform.position + (Level.Player1.Velocity * 5f);
				}
			}
		}
		Instantiate(fireRainPrefab, position, Quaternion.identity);
		rainCount++;
	}

	/// <summary>
	/// The lance starts half a unit out along TargetDirection and runs 4 units, or stops early
	/// where a raycast just above the ground hits solid collision. The end height is flattened to
	/// the start height so the spikes stay level. Setting iceTimer to 0 lets UpdateLance run.
	/// </summary>
	void FireLance()
	{
		Vector3 iceDirection = TargetDirection;
		iceStart = transform.position + iceDirection * 0.5f;
		iceEnd = iceStart + iceDirection * 4f;
		if (Physics.Raycast(transform.position + Vector3.up * 0.1f, iceDirection, out RaycastHit hit, 4f, (int)Game.Defines.layers.solidCollision))
		{
			iceEnd = hit.point;
			iceEnd.y = iceStart.y;
		}
		iceTimer = 0f;
	}

	/// <summary>
	/// The lance advances at a fixed 3.5 units per second whatever its length, because the rate is
	/// 3.5 divided by the length as a fraction per second. A 4-unit lance takes about 1.14 s and a
	/// 2-unit lance about 0.57 s.
	/// </summary>
	void UpdateLance()
	{
		if (iceTimer < 0f)
		{
			return;
		}
		Vector3 dir = (iceEnd - iceStart);
		float mag = dir.magnitude;
		float speed = 3.5f / mag;
		iceTimer += speed * Time.deltaTime;

		iceSpikeSpawnTimer += Time.deltaTime;
		// One pooled spike appears at the current point every iceSpikeSpawnInterval seconds. It is
		// jittered slightly down and sideways so the line looks uneven.
		if (iceSpikeSpawnTimer >= iceSpikeSpawnInterval)
		{
			iceSpikeSpawnTimer = 0;
			Vector3 pos = Vector3.Lerp(iceStart, iceEnd, iceTimer);
			Vector3 right = GameUtil.RightVector((iceEnd - iceStart).normalized);
			pos.y += UnityEngine.Random.Range(-0.07f, 0f);
			pos += right * UnityEngine.Random.Range(-0.08f, 0.08f);
			ObjectsPool.GetPooledObject(iceSpike, pos).GetComponent<IceSpike>().Spawn();
		}

		if (iceTimer >= 1f)
		{
			iceTimer = -1;
		}
	}

	/// <summary>
	/// The lance is updated before the state checks, so it keeps going while dead and during
	/// cinematics.
	/// </summary>
	private void Update()
	{
		if (iceTimer >= 0)
		{
			UpdateLance();
		}
		// Every 0.2 s treasureSpawned goes up by one and a pickup drops. The tick that reaches
		// amountOfTreasureToDrop drops nothing and instead ends the sequence. With an amount of 4,
		// drops happen on counts 1, 2 and 3. With an amount of 0 the block is skipped and the
		// component stays enabled.
		if (state == State.dead)
		{
			if (treasureSpawned < amountOfTreasureToDrop)
			{
				timer += Time.deltaTime;
				if (timer >= 0.2f)
				{
					timer = 0f;
					treasureSpawned++;
					if (treasureSpawned >= amountOfTreasureToDrop)
					{
						enabled = false;
						meshAnimator.gameObject.SetActive(false);
						SpawnBrutalDeathParticles(Vector3.up * 0.5f);
						SoundPlayer.PlaySoundOnPosition(soundDieBrutal, transform.position, 1f, UnityEngine.Random.Range(0.9f, 1.1f), 10f);
					}
					else
					{
						// Cycles through the treasure list. With two entries, counts 1, 2 and 3
						// pick entries 1, 0 and 1.
						int i = treasureSpawned % treasureToDrop.Length;
						Pickup p = Instantiate(treasureToDrop[i].prefab, transform.position, Quaternion.identity).GetComponent<Pickup>();
						float range = UnityEngine.Random.Range(1.5f, 3f);
						p.PlayDropAnimation(transform.position, transform.position + GameUtil.RandomDirecton() * range, range);
						SoundPlayer.PlaySoundOnPosition(Game.Sounds.chestSpitTreasure, transform.position, 1f, UnityEngine.Random.Range(0.9f, 1.1f), 5);
					}
				}

				// Blood bursts every 0.11 s for as long as drops continue.
				goreTimer += Time.deltaTime;
				if (goreTimer >= 0.11f)
				{
					goreTimer = 0f;
					GameUtil.SpawnParticles(Defines.particlesBank.bloodPartHigh, 3, transform.position + Vector3.up * 0.5f, new Vector3(0.5f, 0.2f, 0.5f));
				}			
			}
			return;
		}
		// This runs before the cinematic check, so rain keeps falling and its timer keeps running
		// during a cinematic.
		if (state == State.rainOfFire)
		{
			timer -= Time.deltaTime;
			if (timer < 0)
			{
				SpawnFireRain();
				timer = 0.09f;
			}

			timerEvent -= Time.deltaTime;
			if (timerEvent < 0)
			{
				SetNextStep(NextStep.fire);
				return;
			}
		}
		// While a cinematic is on, state updates, ground checks and shading are all skipped.
		if (CinematicHud.IsOn)
		{
			return;
		}
		{
			if (state == State.idle)
			{
				UpdateIdle();
			}
			else if (state == State.attack)
			{
				UpdateAttack();
			}
			else if (state == State.move)
			{
				UpdateMove();
			}
			else if (state == State.leaping || state == State.leapingIntro)
			{
				UpdateLeaping();
			}
		}
		CheckGroundType();
		UpdateShading();
	}
	public bool Leaping
	{
		get
		{
			return state == State.leaping;
		}
	}

	/// <summary>
	/// Leaping has two phases. leapingIntro waits timerLeapPrepare seconds (set from leapCooldown)
	/// with the agent off, then leaping moves the creature.
	/// </summary>
	void UpdateLeaping()
	{
		if (state == State.leapingIntro)
		{
			timerLeapPrepare -= Time.deltaTime;
			if (timerLeapPrepare < 0)
			{
				agent.enabled = false;
				SetState(State.leaping);
			}
		}
		else
		if (state == State.leaping)
		{
			// With leapSpeed 3 and a factor of 1, a leap takes 1/3 s.
			leapingPath += Time.deltaTime * leapSpeed * leapSpeedFactor;
			if (leapingPath >= 1)
			{
				agent.enabled = true;
				leapCount++;
				leapingPath = 1;
				transform.position = leapTarget;
				Vector3 crackPos = transform.position;
				crackPos.y = 0.01f;
				// One crack object is created on the first landing, then reactivated and moved on
				// later ones.
				if (crack == null)
				{
					crack = Instantiate(prefabCrack, crackPos, prefabCrack.transform.rotation);
				}
				else
				{
					crack.gameObject.SetActive(true);
				}
				crack.transform.position = crackPos;
				int amount = leapHitGroundParticles.amount.Random;
				for (int i = 0; i < amount; i++)
				{
					ObjectsPool.Spawn_ParticleSmall(leapHitGroundParticles.Particle, GameUtil.RandomPositionInRange(transform.position + Vector3.up * 0.2f, 1.25f, 1.25f));
				}
				SoundPlayer.PlaySoundOnPosition(Game.Sounds.wallCollapse, transform.position, 1f, 1f, -1f);
				CameraShake.Shake(leapShake, 1f);
				if (leapDamageInfo.doesDamage)
				{
					Instantiate(Defines.areaOfDamagePrefab, transform.position, Quaternion.identity).GetComponent<AreaDamage>().Setup((int)leapDamageInfo.baseDamage, leapDamageInfo.range, -1.0f);
				}
				for (int i = 0; i < 2; i++)
				{
					var fx = ObjectsPool.GetPooledObject(Game.Defines.smokeSplashFx);
					fx.transform.position = GameUtil.RandomPositionInRange(transform.position, 0.7f, 0.7f) + Vector3.down * 0.5f;
				}
				// Lands again until leapCount reaches leapsPerRound, then switches to attack and
				// points the agent back at startPosition.
				if (leapCount < leapsPerRound)
				{
					SetState(State.leapingIntro);
				}
				else
				{
					SetState(State.attack);
					Agent_SetDestination(startPosition, true);
				}
			}

			// After landing the state has already changed, so the position stays at leapTarget.
			// The height curve is then evaluated at 1.
			if (Leaping)
			{
				transform.position = leapStart + (leapTarget - leapStart) * leapingPath;
			}
			// Only the mesh is lifted by the curve. The transform itself follows the flat line.
			meshAnimator.transform.localPosition = Vector3.up * leapCurve.Evaluate(leapingPath) * leapHeight;
		}
	}

	/// <summary>
	/// Checks run every seekTargetInterval, and only while the player is within seekRange. Before
	/// it is alarmed, a raycast toward the player layer within 20 units must hit. Once
	/// TargetInSight(7f) passes, the creature plays its alarm and starts its first leap.
	/// </summary>
	void UpdateIdle()
	{
		if (seekTargetTimer > 0)
		{
			seekTargetTimer -= Time.deltaTime;
		}
		if (seekTargetTimer <= 0)
		{
			if ((player.transform.position - transform.position).magnitude > seekRange)
			{
				return;
			}
			seekTargetTimer = seekTargetInterval;
			if (!Alarmed)
			{
				Vector3 pos = transform.position;
				Vector3 playerPos = Level.Player1.transform.position + Vector3.up * 0.4f;
				Vector3 dir = playerPos - pos;
				if (dir.magnitude > 20f)
				{
					return;
				}
				if (Physics.Raycast(pos, dir.normalized, 20f, (int)Game.Defines.layers.player))
				{
					SetAlarmed(true);
					targetCreature = Level.Player1;
				}
				else
				{
					return;
				}
			}
			if (TargetInSight(7f))
			{
				targetCreature = player;
				SoundPlayer.PlaySound(audioSource, soundAlarm);
				SetAlarmed(true);
				SetState(State.leapingIntro);
			}
		}
	}

	/// <summary>
	/// Wanders by picking a new random point within 5 units of startPosition once it is within 0.15
	/// of its current destination.
	/// </summary>
	void UpdateMove()
	{
		if (agent.remainingDistance < 0.15f)
		{
			Agent_MoveToRandomDestinationAroundOrigin(startPosition, 5f);
		}
	}

	void Attack()
	{
		SetState(State.attack);
	}

	/// <summary>
	/// Called when the attack animation ends. It refills the cooldown and returns the creature to
	/// wandering.
	/// </summary>
	void OnAttackEnd()
	{
		ResetFireCooldown();
		SetState(State.move);
	}

	/// <summary>
	/// Starts an ice lance toward TargetDirection. The lance then advances in Update.
	/// </summary>
	public void OnFire()
	{
		FireLance();
	}

	void UpdateAttack()
	{
	}

	/// <summary>
	/// After a hurt animation, attacks if the target is within melee range and otherwise wanders.
	/// </summary>
	void OnHurtEnd()
	{
		if (TargetInRange(info.attackRangeMelee))
		{
			SetState(State.attack);
		}
		else
		{
			SetState(State.move);
		}
	}

	void ResetFireCooldown()
	{
		attackCooldown = attackInterval;
	}

	void OnPrepareEnd()
	{
		ResetFireCooldown();
		SetState(State.move);
	}

	/// <summary>
	/// Assigns the state and runs its entry actions, such as animation, agent and colliders.
	/// Calling it again with the same state runs them again.
	/// </summary>
	void SetState(State newState)
	{
		state = newState;
		switch (state)
		{
			case State.idle:
				agent.enabled = true;
				meshAnimator.PlayAnimation(idleAnimation, null);
				creatureSolidCollider.enabled = true;
				creatureCollider.enabled = true;
				break;
			case State.hurt:
				meshAnimator.PlayAnimation(hurtAnimation, OnHurtEnd);
				break;
			case State.dead:
				meshAnimator.Stop();
				meshAnimator.SetFrame(defeatedFrame);
				meshAnimator.enabled = false;
				break;
			case State.attack:
				Agent_Stop();
				meshAnimator.PlayAnimation(attackAnimation, () => 
				{
					OnAttackEnd();
				});
				break;
			case State.move:
				agent.enabled = true;
				Agent_Resume();
				Agent_MoveToRandomDestinationAroundOrigin(startPosition, 5f);
				meshAnimator.PlayAnimation(walkAnimation, null);
				break;
			// Freezes the mesh on a fixed frame, records the start point and aims at the target's
			// current position. Entering leaping reads the target position again, so the leap
			// lands where the target stands after the prepare delay.
			case State.leapingIntro:
				Agent_Stop();
				agent.enabled = false;
				mainMeshRenderer.gameObject.SetActive(true);
				meshAnimator.Stop();
				meshAnimator.SetFrame(25);
				timerLeapPrepare = leapCooldown;
				leapingPath = 0;
				leapStart = transform.position;
				leapTarget = targetCreature.transform.position;

				leapHeight = 1f;
				leapSpeedFactor = 1f;
				break;
			case State.leaping:
				agent.enabled = false;
				SoundPlayer.PlaySound(audioSource, soundLeap, 1f, UnityEngine.Random.Range(0.9f, 1.1f));
				meshAnimator.PlayAnimation("leap", null);
				if (targetCreature)
				{
					leapTarget = targetCreature.transform.position;
				}
				break;
			case State.rainOfFire:
				meshAnimator.PlayAnimation("cast-fire", null);
				break;
		}
	}

	/// <summary>
	/// The hurt sound plays on about 30% of hits, and only when hurtAnimation is set.
	/// </summary>
	protected override void OnDamaged(Vector3 direction, int healthTaken, int armorTaken, bool showEffects, Creature attacker)
	{
		if (UnityEngine.Random.Range(0f, 1f) < 0.3f && hurtAnimation != string.Empty)
		{
			SoundPlayer.PlaySound(audioSource, soundDamage, 0.6f, UnityEngine.Random.Range(0.9f, 1.1f));
		}
		if (showEffects)
		{
			SpawnFx_Damaged(direction, Vector3.zero, 1f);
		}
	}

	/// <summary>
	/// Switching to dead is what starts the treasure and gore loop in Update.
	/// </summary>
	protected override void OnKilled()
	{
		creatureSolidCollider.enabled = false;
		SoundPlayer.PlaySound(audioSource, soundDie);
		SetState(State.dead);
		SpawnFx_Killed(Vector3.up * 0.5f);
		creatureCollider.enabled = false;
	}

	public void OnDeathAnimationEnd()
	{
		SpawnFx_OnDeathAnimation(Vector3.zero);
		SoundPlayer.PlaySound(audioSource, Game.Sounds.creatureHitGround);
		if (shadow)
		{
			shadow.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Only fire, fireIdle and leaping run actions here; other steps only store the value. fire and
	/// fireIdle behave the same way.
	/// </summary>
	void SetNextStep(NextStep step)
	{
		nextStep = step;
		switch (nextStep)
		{
			case NextStep.fire:
				firesMade = 0;
				Attack();
				break;
			case NextStep.fireIdle:
				firesMade = 0;
				Attack();
				break;
			case NextStep.leaping:
				leapCount = 0;
				SetState(State.leapingIntro);
				break;
		}
	}
	
	protected override void OnAlarmed()
	{
		targetCreature = player;
	}

	/// <summary>
	/// Field order is: 0 state, 1 nextStep, 2–8 timers and leap values times 100 truncated to int,
	/// 9–11 counters, 12 startPosition, 13 "1" when there is no path, 14 destination or "x", 15
	/// animator state. Truncation loses precision, so 0.456 is saved as 45 and loads as 0.45.
	/// </summary>
	protected override string SaveObject_AdditionalInfo()
	{
		bool agentHasPath = agent != null && agent.hasPath;
		string s =
			"=" + ((int)state).ToString() +
			"=" + ((int)nextStep).ToString() +
			"=" + ((int)(attackCooldown * 100)).ToString() +
			"=" + ((int)(seekTargetTimer * 100)).ToString() +
			"=" + ((int)(timerEvent * 100)).ToString() +
			"=" + ((int)(leapHeight * 100)).ToString() +
			"=" + ((int)(leapSpeedFactor * 100)).ToString() +
			"=" + ((int)(timerLeapPrepare * 100)).ToString() +
			"=" + ((int)(leapingPath * 100)).ToString() +
			"=" + leapCount.ToString() +
			"=" + firesMade.ToString() +
			"=" + spawnCount.ToString() +
			"=" + SaveGame.Vector3ToString(startPosition, "*");
		s += "=" + (!agentHasPath ? "1" : "0");
		s += "=" + (agentHasPath ? SaveGame.Vector3ToString(agent.destination, "*") : "x");
		s += "=" + meshAnimator.SaveString;
		return s;
	}

	/// <summary>
	/// SetNextStep and SetState replay entry actions first. The saved numbers are then applied over
	/// values those actions set, such as leapingPath and timerLeapPrepare, so the order matters.
	/// The animator state is loaded last.
	/// </summary>
	protected override void LoadObject_AdditionalInfo(ref string[] val, int idx)
	{
		startPosition = SaveGame.StringToVector3(val[idx + 12], "*");
		targetCreature = Level.Player1;
		if (meshAnimator)
		{
			meshAnimator.Stop();
		}
		SetNextStep((NextStep)int.Parse(val[idx + 1]));
		SetState((State)int.Parse(val[idx]));
		attackCooldown = int.Parse(val[idx + 2]) / 100f;
		seekTargetTimer = int.Parse(val[idx + 3]) / 100f;
		timerEvent = int.Parse(val[idx + 4]) / 100f;
		leapHeight = int.Parse(val[idx + 5]) / 100f;
		leapSpeedFactor = int.Parse(val[idx + 6]) / 100f;
		timerLeapPrepare = int.Parse(val[idx + 7]) / 100f;
		leapingPath = int.Parse(val[idx + 8]) / 100f;
		leapCount = int.Parse(val[idx + 9]);
		firesMade = int.Parse(val[idx + 10]);
		spawnCount = int.Parse(val[idx + 11]);
		startPosition = SaveGame.StringToVector3(val[idx + 12], "*");
		// "0" means the agent had a path when saved, so field 14 holds its destination.
		if (val[idx + 13] == "0")
		{
			agent.destination = SaveGame.StringToVector3(val[idx + 14], "*");
		}
		meshAnimator.LoadSaveString(val[idx + 15]);
		// Reattaches the end callback so a loaded, mid-play attack still ends in OnAttackEnd.
		if (state == State.attack && meshAnimator.Playing)
		{
			meshAnimator.SetOnAnimationEndCallback(OnAttackEnd);
		}
		// A dead creature whose animation is not playing is posed on the last frame of
		// dieAnimation.
		if (!Alive)
		{
			if (!meshAnimator.Playing)
			{
				meshAnimator.Stop();
				meshAnimator.SetLastFrameFromAnimation(dieAnimation);
			}
		}
	}
}
