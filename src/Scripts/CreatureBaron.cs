/*
 * Runs a two-phase boss as a per-frame state machine. Update calls the handler for the current
 * state, and SetState performs each state's entry work: animations, spawns, counter resets, and
 * toggling the shield, lightning lines, wind particles and save games. Wait and MoveToPosition are
 * holding states that switch to nextState when they finish. Phase one cycles through
 * LightningCross and Whirlwind, and the static OnAntenaeDestroyed pushes it into ElectricChase. A
 * first kill in phase one leads through PhaseOneEnd into phase two, which repeats Teleport,
 * StaticBlasting, Mirroring and FlyBlasting. A kill in phase two teleports the boss out into
 * Dying, which drops treasure and opens a portal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CreatureBaron : Creature
{
    /// <summary>
    /// Set in OnStart so that the static OnAntenaeDestroyed can reach the live boss. The sound
    /// calls that read clips through it depend on it too.
    /// </summary>
    private static CreatureBaron instance;

    [Header("References")]
    [SerializeField] private MeshAtlasAnimation meshAnimator;
    [SerializeField] private GameObject shield;
    [SerializeField] private Transform lightningLinesRoot;
    [SerializeField] private LightningLine[] lightninLines;
    [SerializeField] private ParticleSystem windParticles;
    [SerializeField] private AudioSource audioSourceVoice;
    [Header("Prefabs")]
    [SerializeField] private GameObject prefabLightning;
    [SerializeField] private GameObject prefabLightningCross;
    [SerializeField] private GameObject prefabWhirlwind;
    [SerializeField] private GameObject prefabIceProjectile;
    [SerializeField] private CreatureInfo fakeBaron;
    [SerializeField] private GameObject iceSpike;
    [SerializeField] private GameObject lightningSpike;
    [SerializeField] private GameObject magicOrbBomb;
    [SerializeField] private GameObject prefabPortal;
    [SerializeField] private GameObject prefabLashesCenter;
    [SerializeField] private int amountOfTreasureToDrop;
    [SerializeField] private PickupInfo[] treasureToDrop;

    [SerializeField] private Transform[] lightningParticles;
    [Header("Sounds")]
    [SerializeField] private AudioClip soundLightning;
    [SerializeField] private AudioClip soundAlarmed;
    [SerializeField] private AudioClip soundTrick;
    [SerializeField] private AudioClip soundAngered;
    [SerializeField] private AudioClip soundPhaseOneEnd;

    [SerializeField] private RangeFloat lightningInterval = new RangeFloat(0.5f, 2);
    [Header("Properites")]
    [SerializeField] private float lightningMeleeRange = 4;
    [SerializeField] private float followSmoothing = 4;
    [SerializeField] private float followSpeed = 4;
    [SerializeField] private float chaseDuration = 8;
    [SerializeField] private float flyBlastingDuration = 8;
    [SerializeField] private int whirlwindsPerRound = 6;

    [SerializeField] private float whirlwindSpawnInterval = 0.3f;

    [SerializeField] private int maxStaticBlasts = 5;
    [SerializeField] private int maxMirrorImages = 5;
    [SerializeField] private RangeFloat roamInterval = new RangeFloat(1, 3);

    /// <summary>
    /// nextState is read only when Wait or MoveToPosition finishes. Every other state chooses its
    /// successor directly.
    /// </summary>
    private State state = State.None;
    private State nextState = State.None;
    private float lightningTimer;
    private Vector3 startPosition;
    private Vector3 targetPosition;
    /// <summary>
    /// The spot where the boss stood when ElectricChase began, and where it returns when the chase
    /// times out. startPosition is the spawn point, and its height anchors lightning strikes and
    /// the chase hover height.
    /// </summary>
    private Vector3 startStartPosition;
    private bool shieldBroken;
    /// <summary>
    /// Counts down in Wait and up in most other states. Entry actions in SetState reset it where a
    /// state needs a fresh count.
    /// </summary>
    private float timer;
    /// <summary>
    /// Shared counters whose meaning depends on the state. counter counts whirlwinds in a round, is
    /// set to 1 to mark a finished teleport-in, and counts mirror images spawned. counter2 counts
    /// static blast rounds, then counts down the living fakes during Mirroring.
    /// </summary>
    private int counter, counter2;
    private int treasureSpawned;
    /// <summary>
    /// Reused per state: spike spacing in LightningCross, whirlwind spacing, the roam countdown in
    /// FlyBlasting, and a whole-number spike count in Mirroring.
    /// </summary>
    private float decorTimer;
    private float fireTimer;
    private Vector3 roamTargetDirection;
    private Vector3 roamCurrentDirection;
    private float goreTimer;
    private GameObject lashes;

    private LightningCross lightningCross;
    private bool leftHand = true;
    private Vector3 moveDir;

    private List<Creature> spawnedEnemies = new List<Creature>();
    /// <summary>
    /// -1 means no power node has been used yet, so the first roll can never be treated as a
    /// repeat.
    /// </summary>
    private int lastTeleportPos = -1;
    private List<Creature> fakeBarons = new List<Creature>();
    private Phase phase;

    /// <summary>
    /// The same shield object both reflects and blocks damage. SetState and OnAntenaeDestroyed are
    /// what toggle it.
    /// </summary>
    public override bool HasReflectiveShield => shield.gameObject.activeSelf;

    public override bool CanBeDamaged()
	{
        return !shield.gameObject.activeSelf;
	}

    protected override void OnStart()
    {
        Antenae.boss = this;
        lightningTimer = lightningInterval.Random;
        startPosition = transform.position;
        // Going through SetState instead of assigning the field runs the shared entry rules. Saves
        // stay enabled, the shield is raised, and the random lightning strikes are switched off.
        SetState(State.Start);

        if (state == State.Start)
        {
            lashes = Instantiate(prefabLashesCenter, transform.position, Quaternion.identity);
        }

        instance = this;
    }

    private void Update()
    {
        switch (state)
        {
            case State.Wait: Update_Wait(); break;
            case State.MoveToPosition: Update_MoveToPosition(); break;
            case State.Start: Update_Start(); break;
            case State.Intro: Update_Intro(); break;
            case State.LightningCross: Update_LightningCross(); break;
            case State.ElectricChase: Update_ElectricChase(); break;
            case State.Whirlwind: Update_Whirlwind(); break;
            case State.PhaseOneEnd: Update_PhaseOneEnd(); break;
            case State.Teleport: Update_Teleport(); break;
            case State.StaticBlasting: Update_StaticBlasting(); break;
            case State.FlyBlasting: Update_FlyBlasting(); break;
            case State.Mirroring: Update_Mirroring(); break;
            case State.Dying: Update_Dying(); break;
        }

        // isLightning is true only in StaticBlasting. Each strike lands at least 1 and at most 5
        // units from the boss, dropped to spawn height, and the next one is scheduled 0.5 to 2
        // seconds later by default.
        if (isLightning)
		{
            lightningTimer -= Time.deltaTime;
            if (lightningTimer <= 0)
            {
                Vector3 pos = GameUtil.RandomPositionInRangeWithMinLimit(transform.position, 5, 5, 1);
                pos.y = startPosition.y;
                Instantiate(prefabLightning, pos, Quaternion.identity);
                lightningTimer = lightningInterval.Random;

                SoundPlayer.PlaySoundOnPosition(soundLightning, pos, 1, 1, 10);
            }
        }

        // The boss turns toward the player on the horizontal plane every frame, whatever the
        // state.
        Vector3 lookPos = Level.Player1.transform.position;
        lookPos.y = transform.position.y;
        transform.LookAt(lookPos);
    }

    private void Update_Wait()
    {
        // The countdown started by Wait. OnAntenaeDestroyed can set timer again, which restarts
        // the pause.
        timer -= Time.deltaTime;
        if (timer <= 0)
        {
            SetState(nextState);
        }
    }

    private void Update_MoveToPosition()
	{
        // Each frame covers 3 times deltaTime of the remaining gap, so the boss only approaches
        // the target and never lands on it. The 0.3 unit snap is what ends the move.
        transform.position = Vector3.Lerp(transform.position, targetPosition, Time.deltaTime * 3);

        if ((transform.position - targetPosition).magnitude < 0.3f)
        {
            transform.position = targetPosition;
            SetState(nextState);
        }
    }

    private void Update_Start()
    {
        // The intro starts the first time the player comes within 5 units.
        if (Vector3.Distance(Level.Player1.transform.position, transform.position) < 5)
        {
            SetState(State.Intro);
            lashes.gameObject.SetActive(false);
            SoundPlayer.PlaySound(audioSourceVoice, instance.soundAlarmed);
        }
    }

    private void Update_Intro()
    {
        // The boss rises 1.5 units per second until it is 2 units above spawn height, which takes
        // about 1.33 seconds.
        if (transform.position.y < startPosition.y + 2)
        {
            transform.position += Vector3.up * Time.deltaTime * 1.5f;
        }
        else
        {
            LevelLoader.ActivateBossRelay(0);
            Wait(0.75f, State.LightningCross);
        }
    }

    private void Update_LightningCross()
    {
        // The cross deactivating itself marks the end of this attack. When an antenna interrupts
        // the attack, the state has already become Wait, so this check is skipped.
        if (!lightningCross.gameObject.activeSelf)
        {
            Wait(0.5f, State.Whirlwind);
        }
        else
        {
            decorTimer += Time.deltaTime;
            if (decorTimer >= 0.3f)
            {
                decorTimer = 0;

                Vector3 pos = Level.Player1.transform.position;

                // With FullMotion, spikes scatter within 3 units of a point halfway between the
                // facing and its right side, at the player's distance. Otherwise they land within
                // 2 units of a spot 2 units ahead of the player's movement.
                if (lightningCross && lightningCross.FullMotion) {
                    Vector3 forward = FlatDir();
                    Vector3 right = GameUtil.RightVector(forward);
                    Vector3 center = Vector3.Lerp(forward, right, 0.5f).normalized;
                    pos = transform.position + center * FlatDir(false).magnitude;
                    pos = GameUtil.RandomPositionInRange(pos, 3, 3);
                    pos.y = Level.Player1.transform.position.y;
                }
                else
                {
                    pos = Level.Player1.transform.position + Level.Player1.MovementValue.normalized * 2;
                    pos = GameUtil.RandomPositionInRange(pos, 2, 2);
                    pos.y = Level.Player1.transform.position.y;
                }

                IceSpike icicle = Instantiate(lightningSpike, pos, Quaternion.identity).GetComponent<IceSpike>();
                icicle.Spawn();
            }
        }
    }

    private void Update_ElectricChase()
    {

        // The chase timer only advances while the shield is up. After the last antenna breaks it,
        // this handler never ends the chase.
        if (HasReflectiveShield)
        {
            timer += Time.deltaTime;
            if (timer >= chaseDuration)
            {
                ShowLightning(false);
                MoveToPosition(startStartPosition, State.LightningCross);
                return;
            }
        }

        // The distance is taken before normalizing, because the normalized vector loses it.
        Vector3 flatDir = FlatDir(false);
        float distance = flatDir.magnitude;

        flatDir.Normalize();
        moveDir = Vector3.Lerp(moveDir, flatDir, Time.deltaTime * followSmoothing);

        float trueSpeed = followSpeed * GameUtil.GetGameplayDifficultyFactor();
        // Movement stops at 60% of melee range, for example 2.4 units with the default 4. This
        // keeps the boss inside the range where it deals damage.
        if (distance < lightningMeleeRange * 0.6f)
        {
            trueSpeed = 0;
        }
        transform.position += moveDir * trueSpeed * Time.deltaTime;



        // Eases the height back toward spawn height, so vertical drift dies out over time.
        Vector3 pos = transform.position;
        pos.y = startPosition.y;
        transform.position = Vector3.Lerp(transform.position, pos, Time.deltaTime);

        // The beams reach at most melee range along the flat direction, at the player's height.
        float distanceClamp = distance <= lightningMeleeRange ? distance : lightningMeleeRange;

        Vector3 target = lightningLinesRoot.position + flatDir * distanceClamp;
        target.y = Level.Player1.transform.position.y;

        bool shouldDamagePlayer = distance <= lightningMeleeRange;


        //When player gets too close baron stays static and hit the player dealing some damage

        if (shouldDamagePlayer)
        {
            target += Vector3.up * 0.3f;
        }

        SetLightningTarget(target, shouldDamagePlayer);

        if (shouldDamagePlayer)
        {
            // While in contact, the player takes difficulty-adjusted damage based on 5 every 0.1
            // seconds. A negative result becomes 1.
            hurtTimer += Time.deltaTime;
            if (hurtTimer >= 0.1f)
            {
                int dmg = GameUtil.AdjustDifficultyDamage(5);
                if (dmg < 0)
                {
                    dmg = 1;
                }

                Level.Player1.Damage(dmg, transform.position, ElementalEffect.electricity);
                hurtTimer = 0;
            }
        }
    }

    private void Update_Whirlwind()
    {

        // With the default 6 per round and 0.3 seconds spacing, counters 1 to 5 each spawn a
        // whirlwind and counter 6 ends the round, about 1.8 seconds in. Only whirlwind 3 gets
        // aimed.
        decorTimer += Time.deltaTime;
        if (decorTimer >= whirlwindSpawnInterval)
        {
            decorTimer = 0;
            counter++;
            if (counter >= whirlwindsPerRound)
            {
                Wait(6, State.LightningCross);
            }
            else
            {
                Vector3 pos = transform.position;
                pos.y = Level.Player1.transform.position.y;

                GameObject whirlwindObject = Instantiate(prefabWhirlwind, pos, Quaternion.identity);

                // Every third whirlwind is aimed at the player. The rest keep whatever direction
                // the prefab gives them.
                if (counter % 3 == 0)
                {
                    Whirlwind whirlwind = whirlwindObject.GetComponent<Whirlwind>();
                    whirlwind.SetDirection(FlatDir());
                }
            }
        }
    }

    private void Update_PhaseOneEnd()
    {
        // Waits for the white fade-out started on entering PhaseOneEnd, then moves the player and
        // the boss to relays 1 and 2 while the screen is covered.
        if (Level.Player1.fader.IsOut())
        {
            Level.Player1.fader.FadeIn(false);

            Level.Player1.MovePlayer(LevelLoader.GetBossRelay(1).transform.position);

            MoveCreature(LevelLoader.GetBossRelay(2).transform.position);

            meshAnimator.PlayAnimation("idle");
            Wait(2.5f, State.Teleport);
            creatureCollider.enabled = true;

            // Health is refilled from maxExtraHealth scaled by difficulty, and the maximum is set
            // equal so the boss starts phase two at full health.
            data.currentHealth = GameUtil.AdjustDifficultyHealth(info.maxExtraHealth);
            data.maxHealth = data.currentHealth;

            // Playing the particles after Wait means the stop inside SetState(Wait) has already
            // passed. They play through the 2.5 second pause until the Teleport entry stops them.
            windParticles.Play();
            phase = Phase.Phase2;
        }
    }

    void Update_Teleport()
	{
        // counter is 0 on entering Teleport and becomes 1 in OnTeleportIn, so the 2 second delay
        // before blasting counts only after arrival.
        if (counter == 1)
		{
            timer += Time.deltaTime;
            if (timer >= 2)
			{
                SetState(State.StaticBlasting);
            }
        }
	}

    /// <summary>
    /// The callback of the "teleport" animation, with three outcomes: a dead boss goes to relay 5
    /// and then Dying, a mirroring boss hides, and otherwise the boss reappears at a power node.
    /// </summary>
    private void OnTeleportOut()
	{
        if (!Alive)
		{
            Vector3 position = LevelLoader.GetBossRelay(5).transform.position;
            transform.position = position;
            meshAnimator.PlayAnimation("teleport-out", () =>
            {
                SetState(State.Dying);
            });
        }
        else {
            if (state == State.Mirroring) {
                // The real boss is parked 100 units below the origin while the fakes act.
                // OnTeleportIn is not called here, and Update_Mirroring brings the boss back.
                transform.position = Vector3.zero + Vector3.down * 100;
            }
            else {
                PowerNode powerNode = LevelLoader.GetBossRelay(4);
                // Example with 4 nodes where node 3 was used last: a roll of 3 becomes 4, which
                // wraps to 0. With a single node the result is always 0.
                int newPos = UnityEngine.Random.Range(0, powerNode.PowerNodesCount);
                if (newPos == lastTeleportPos) {
                    // make sure same position isn't picked twice
                    newPos = newPos + 1;
                    if (newPos >= powerNode.PowerNodesCount) {
                        // loop back to start of relays
                        newPos = 0;
                    }
                }
                lastTeleportPos = newPos;

                Vector3 position = powerNode.GetPowerNode(lastTeleportPos).transform.position;
                transform.position = position;
                meshAnimator.PlayAnimation("teleport-out", () => {
                    OnTeleportIn();
                });
                // A lightning strike marks the spot where the boss arrives.
                Instantiate(prefabLightning, transform.position + Vector3.up * 0.5f, Quaternion.identity);
            }
        }
	}

    /// <summary>
    /// Ends a teleport. Outside Mirroring, counter = 1 lets Update_Teleport start its delay. Inside
    /// Mirroring, the blast rounds reset and the boss waits 2 seconds before FlyBlasting.
    /// </summary>
    private void OnTeleportIn()
	{
        meshAnimator.PlayAnimation("idle");
		if (state == State.Mirroring) {
			counter2 = 0;
			Wait(2f, State.FlyBlasting);
		}
        counter = 1;
    }

	private void Update_StaticBlasting()
	{
		// Each round lasts 2.5 seconds. counter2 is raised on entry, so with the default limit of
		// 5, rounds 1 to 4 end in Teleport and round 5 ends in Mirroring.
		timer += Time.deltaTime;
		if (timer >=  2.5f)
		{
			if (counter2 >= maxStaticBlasts) {
				SetState(State.Mirroring);
			} else {
				SetState(State.Teleport);
			}
			return;
		}

		fireTimer += Time.deltaTime;
		if (fireTimer >= 0.15f)
		{
            // Unlike FlatDir, this aim keeps the vertical difference between boss and player.
            Vector3 flatDir = (Level.Player1.transform.position - transform.position).normalized;
			Vector3 iceSpawnPos = transform.position + Vector3.up * 0.6f + flatDir * 0.2f;

			Vector3 right = GameUtil.RightVector(flatDir);

			//Shoot alternately from left and right hand. 
			if (leftHand)
			{
				iceSpawnPos += right * 0.19f;
			}
			else
			{
				iceSpawnPos += right * - 0.19f;
			}
			leftHand = !leftHand;

			// Projectiles come from the shared pool and are set up for the enemy team. fireTimer
			// is reset only after firing, so the rate is one shot per 0.15 seconds or per frame,
			// whichever is slower.
			GameObject fireBall = ObjectsPool.GetPooledObject(prefabIceProjectile, iceSpawnPos);
			Projectile projectile = fireBall.GetComponent<Projectile>();
			projectile.Setup(Team.Enemy, 5, iceSpawnPos);
			projectile.SetDirection(flatDir);
			fireTimer = 0;
		}
	}

	private void Update_FlyBlasting() {
		fireTimer += Time.deltaTime;


		if (fireTimer >= 0.15f) {
            Vector3 flatDir = (Level.Player1.transform.position - transform.position).normalized;
			Vector3 iceSpawnPos = transform.position + Vector3.up * 0.6f + flatDir * 0.2f;

			Vector3 right = GameUtil.RightVector(flatDir);

			//Shoot alternately from left and right hand. 
			if (leftHand) {
				iceSpawnPos += right * 0.19f;
			}
			else {
				iceSpawnPos += right * -0.19f;
			}
			leftHand = !leftHand;

			GameObject fireBall = ObjectsPool.GetPooledObject(prefabIceProjectile, iceSpawnPos);
			Projectile projectile = fireBall.GetComponent<Projectile>();
			projectile.Setup(Team.Enemy, 5, iceSpawnPos);
			projectile.SetDirection(flatDir);
			fireTimer = 0;
		}

		// move boss around the room in random directions. the room has no side walls, so Vector3.Reflect off movement wall boundries
		Vector3 roomPosition = LevelLoader.GetBossRelay(4).transform.position;
		// Smoothing the current direction toward the target direction turns sudden direction
		// changes into curves.
		roamCurrentDirection = Vector3.Lerp(roamCurrentDirection, roamTargetDirection, Time.deltaTime * followSmoothing);
		Vector3 moveAmount = roamCurrentDirection * info.moveSpeed * Time.deltaTime;
		Vector3 hypotheticalPosition = transform.position + moveAmount;
		Vector3 bossDistance = (roomPosition - hypotheticalPosition).normalized;
		// Beyond 3 units from the relay 4 center, the direction is reflected about the normal
		// pointing back to the center. That step then moves at followSpeed instead of
		// info.moveSpeed.
		if ((roomPosition - hypotheticalPosition).magnitude > 3) {
			roamCurrentDirection = Vector3.Reflect(roamCurrentDirection, bossDistance);
			moveAmount = roamCurrentDirection * followSpeed * Time.deltaTime;
		}
		// constrain up/down movement
		if (transform.position.y >= 3.5d) {
			// The height is kept between -2.5 and 3.5 by dropping the vertical part of the step
			// whenever the boss is at or past either limit.
			moveAmount.y = 0;
		}
		if (transform.position.y <= -2.5d) {
			moveAmount.y = 0;
		}
		// don't move into something and get stuck. bounce off of it
		RaycastHit hitInfo;
		// A 1 unit ray from chest height on the solid collision layer bounces the step off any
		// surface it hits.
		if (Physics.Raycast(transform.position + Vector3.up * 0.5f, moveAmount.normalized, out hitInfo, 1f, (int) Game.Defines.layers.solidCollision)) {
			moveAmount = Vector3.Reflect(moveAmount, hitInfo.normal);
		}
		transform.position += moveAmount;

		// When this countdown runs out, a new roam direction is picked. PickRandomDirection also
		// resets the countdown itself.
		decorTimer -= Time.deltaTime;
		if (decorTimer <= 0) {
			decorTimer = roamInterval.Random;
			PickRandomDirection();
		}

		// After flyBlastingDuration, 8 seconds by default, the boss teleports. counter2 was zeroed
		// in OnTeleportIn, so the static blast rounds count from 1 again.
		timer += Time.deltaTime;
		if (timer >= flyBlastingDuration) {
			SetState(State.Teleport);
		}
	}

	private void PickRandomDirection() {
		//Pick a new target direction and don't go too far
		roamTargetDirection = GameUtil.RandomDirecton3D_MultipleChecks(transform.position, 5);
		// Normalized so that roam speed depends only on the speed factors and not on the returned
		// length.
		roamTargetDirection.Normalize();
		// In about one case in five, the boss heads straight at the player instead.
		if (UnityEngine.Random.value < 0.2f) {
			// sometimes go right at the player too
			roamTargetDirection = TargetDirection;
		}
		decorTimer = roamInterval.Random;
	}

	private void Update_Mirroring() {

		timer += Time.deltaTime;

		// counter is 1 on entry, left there by the last OnTeleportIn, so with the default 5 this
		// spawns 5 fakes, matching counter2. timer starts at -1, so the first fake appears after
		// 1.35 seconds and the rest every 0.35 seconds.
		if (counter <= maxMirrorImages) { //While making the fakes
			if (timer >= 0.35f) {
				Vector3 pos = LevelLoader.GetBossRelay(2).transform.position;

				pos = GameUtil.RandomPositionInRange(pos, 3, 3);

				GameObject go = Instantiate(fakeBaron.prefab, pos, Quaternion.identity);
				fakeBarons.Add(go.GetComponent<Creature>());

				timer = 0;
				counter++;
			}
		}
		else { //While the fakes are there and not destroyed

			//Spawn icicles from around player
			if (timer >= 0.3f) {
				timer = 0;

				// decorTimer serves as a spike count here. Mathf.Round lets a fractional value
				// left over from FlyBlasting still reach 4, and every fourth spike lands right on
				// the player.
				decorTimer++;
				Vector3 pos = GameUtil.RandomPositionInRange(Level.Player1.transform.position, 2.5f, 2.5f);
				if (Mathf.Round(decorTimer) >= 4)
                {
                    pos = Level.Player1.transform.position;
                    decorTimer = 0;
                }
				GameObject go = Instantiate(iceSpike, pos, Quaternion.identity);
				IceSpike spike = go.GetComponent<IceSpike>();
				spike.Spawn();
			}

			//Monitor the fakes
			for (int i = 0; i < fakeBarons.Count; i++) {
				if (!fakeBarons[i].Alive) {
					//Spawn bomb flying torwards the player
					ThrowBomb(fakeBarons[i].transform.position, Level.Player1.transform.position);
					fakeBarons.RemoveAt(i);
					counter2--;
					break;
				}
			}

			// Once every fake is gone, the boss reappears at the room center. Dropping counter2 to
			// -1 stops this block from repeating while the animation plays, until OnTeleportIn
			// sets it back to 0.
			if (counter2 == 0) {

                transform.position = LevelLoader.GetBossRelay(4).transform.position;

                meshAnimator.PlayAnimation("teleport-out", () =>
                {
                    OnTeleportIn();
                });
                counter2--;

            }
		}

	}

	private void Update_Dying()
	{
		// One tick every 0.2 seconds. Gore particles also spawn only while ticks remain.
		if(treasureSpawned < amountOfTreasureToDrop)
		{
			timer += Time.deltaTime;
			if (timer >= 0.2f)
			{
				timer = 0;
				treasureSpawned++;
				
				// The last tick ends the death instead of dropping an item, so an amount of N
				// yields N-1 pickups. For example, 10 ticks over 4 prefabs drop indices
				// 1,2,3,0,1,2,3,0,1.
				if (treasureSpawned >= amountOfTreasureToDrop)
				{
					// Disabling the component stops Update. Unity keeps running coroutines on a
					// disabled component, so the portal still appears.
					enabled = false;
					meshAnimator.gameObject.SetActive(false);
					SpawnBrutalDeathParticles(Vector3.up * 0.5f);
					SoundPlayer.PlaySoundOnPosition(soundDieBrutal, transform.position, 1, UnityEngine.Random.Range(0.9f, 1.1f), 10);

                    StartCoroutine (SpawnPortal());
				}
				else
				{
					int idx = treasureSpawned % treasureToDrop.Length;

					Pickup collectable = Instantiate(treasureToDrop[idx].prefab, transform.position, Quaternion.identity).GetComponent<Pickup>();
					float dist = UnityEngine.Random.Range(1.5f, 3);
					collectable.PlayDropAnimation(transform.position, transform.position + GameUtil.RandomDirecton() * dist, dist);
					SoundPlayer.PlaySoundOnPosition(Game.Sounds.chestSpitTreasure, transform.position, 1, UnityEngine.Random.Range(0.9f, 1.1f), 5);
				}
			}
			
			goreTimer += Time.deltaTime;
			if (goreTimer >= 0.11f)
			{
				goreTimer = 0;
				GameUtil.SpawnParticles(Game.Defines.particlesBank.bloodPartHigh, 3, transform.position + Vector3.up * 0.5f, new Vector3(0.5f, 0.2f, 0.5f));
			}
		}
	}

    private float hurtTimer;

    /// <summary>
    /// Opens the episode 2 portal at relay 6, two seconds after the body is hidden.
    /// </summary>
    private IEnumerator SpawnPortal()
    {
        yield return new WaitForSeconds(2f);
        var go = Instantiate(prefabPortal, LevelLoader.GetBossRelay(6).transform.position, Quaternion.identity);
        go.GetComponent<Portal>().Spawn();
        go.GetComponent<Portal>().SetType(Portal.Type.episode2);
    }

    /// <summary>
    /// The direction is measured at the target's height, so the throw is aimed horizontally. The
    /// bomb spawns 0.5 units toward the target and is pushed with 7 horizontally and 2 upward.
    /// </summary>
    void ThrowBomb(Vector3 origin, Vector3 target)
	{
		Vector3 position = origin;
        position.y = target.y;

        Vector3 power = new Vector3(0, 2, 7);
		Vector3 direction = (target - position).normalized;


		GameObject bomb = Instantiate(magicOrbBomb, origin + direction * 0.5f, Quaternion.identity);
		Body3D body = bomb.GetComponent<Body3D>();
		body.AddForce(direction * power.z + Vector3.up * power.y);
	}

	private void EnableShield(bool enable)
	{
		shield.gameObject.SetActive(enable);
	}

    private void MoveToPosition(Vector3 position, State stateAfterWait)
	{
        // SetState runs first and SetNextState after, so the entry of MoveToPosition cannot be
        // affected by the pending state.
        targetPosition = position;
        SetState(State.MoveToPosition);
        SetNextState(stateAfterWait);
    }

    /// <summary>
    /// When timer reaches 0, Update_Wait switches to stateAfterWait.
    /// </summary>
    private void Wait(float seconds, State stateAfterWait)
    {
        SetState(State.Wait);
        SetNextState(stateAfterWait);
        timer = seconds;
    }

    private void ShowLightning(bool show)
    {
        lightningLinesRoot.gameObject.SetActive(show);
    }

    private void SetLightningTarget(Vector3 target, bool targetReached)
    {
        Vector3 right = GameUtil.RightVector((target - lightningLinesRoot.position).normalized);

        Vector3 randomOffset0 = GameUtil.RandomPositionInRange(Vector3.zero, 0.08f, 0.08f);
        Vector3 randomOffset1 = GameUtil.RandomPositionInRange(Vector3.zero, 0.08f, 0.085f);
        randomOffset0.y = 0;
        randomOffset1.y = 0;

        for (int i = 0; i < lightninLines.Length; i++)
        {
            Vector3 t = target - right * 0.2f + right * 0.4f * i;
            if (i == 0)
            {
                t += randomOffset0;
            }

            if (i == 1)
            {
                t += randomOffset1;
            }


            lightninLines[i].SetTarget(t);

            //Lightning particles follow the tip of the lightning

            lightningParticles[i].transform.position = t;
        }
    }

    //Setting states
    private void SetNextState(State newState)
    {
        nextState = newState;
    }
    
    private void SetState(State newState)
    {
        // Leaving the chase hides the two beam-tip particle objects and pauses the looping audio
        // started on entry.
        if (state == State.ElectricChase && newState != State.ElectricChase)
        {
            for (int i = 0; i < 2; i++)
            {
                lightningParticles[i].gameObject.SetActive(false);
            }
            audioSource.Pause();
        }
        
        state = newState;
        
        // Because of the enum order, saves are allowed only in None (-1) and Start (0).
        Level.EnableSaveGames(state <= State.Start);
        // Until the shield is broken for good, it is up in every state except GenericAttack.
        EnableShield(!shieldBroken && state != State.GenericAttack);

        if (state != State.Whirlwind && windParticles.isPlaying)
        {
            windParticles.Stop();
        }
        // The beams are visible only during ElectricChase, and isLightning is true only during
        // StaticBlasting.
        ShowLightning(state == State.ElectricChase);

        isLightning = state == State.StaticBlasting;

        switch (state)
        {
            case State.MoveToPosition: meshAnimator.PlayAnimation("idle"); break;
            case State.Start: meshAnimator.PlayAnimation("idle"); break;
            case State.Intro:
                timer = 0;
                meshAnimator.PlayAnimation("idle");
                Hud.ShowBossBar(this);
                LevelLoader.PlayMusic();
                break;
            case State.LightningCross:
                timer = 0;
                // Each entry creates a new cross, and lightningCross tracks only the newest one.
                Vector3 pos = startPosition + Vector3.up * 0.2f;
                GameObject go = Instantiate(prefabLightningCross, pos, Quaternion.identity);
                lightningCross = go.GetComponent<LightningCross>();


                meshAnimator.PlayAnimation("attack");
                SoundPlayer.PlaySound(audioSourceVoice, instance.soundTrick);
                break;
            case State.Whirlwind:
                timer = 0;
                counter = 0;
                windParticles.Play();
                meshAnimator.PlayAnimation("attack");
                SoundPlayer.PlaySound(audioSourceVoice, instance.soundTrick);
                break;
            case State.ElectricChase:
                // Records where the chase began, so that a timeout can return the boss there.
                startStartPosition = transform.position;
                moveDir = FlatDir();

                meshAnimator.PlayAnimation("attack");

                for (int i = 0; i < 2; i++)
                {
                    lightningParticles[i].gameObject.SetActive(true);
                }
                audioSource.Play();
                break;
            case State.PhaseOneEnd:
                meshAnimator.PlayAnimation("die");

                CameraShake.Shake();

                Level.Player1.fader.FadeOutWithSpeed(0.3f);
                Level.Player1.fader.SetFadeColor(Color.white);

                // Clears the arena: every other enemy within 30 units takes 100 damage.
                spawnedEnemies = Level.GetCreaturesInRange(transform.position, 30, Team.Enemy);
                foreach (Creature enemy in spawnedEnemies)
                {
                    if (enemy != this)
                    {
                        enemy.Damage(100, transform.position, ElementalEffect.none, true);
                    }
                }
                break;
            case State.GenericAttack:
                meshAnimator.PlayAnimation("attack");
                break;
            case State.Teleport:
                counter = 0;
                timer = 0;
                // The end of the animation drives OnTeleportOut, which chooses where the boss
                // reappears.
                meshAnimator.PlayAnimation("teleport",()=> { OnTeleportOut(); });
                break;
            case State.StaticBlasting:
                timer = 0;
                meshAnimator.PlayAnimation("attack");
                counter2++;
                break;
            case State.FlyBlasting:
                timer = 0;
                meshAnimator.PlayAnimation("attack");
                PickRandomDirection();
                break;
            case State.Mirroring:
                // The -1 start delays the first fake. counter2 starts equal to the number of fakes
                // to defeat.
                timer = -1;
                counter2 = maxMirrorImages;
                meshAnimator.PlayAnimation("teleport", () => { OnTeleportOut(); });
                break;
            case State.Dying:
                meshAnimator.PlayAnimation("die");
                break;
        }
    }

    /// <summary>
    /// Returns true only in PhaseOneEnd, the state OnKilled enters on the phase one kill.
    /// </summary>
    protected override bool FakeDeath => state == State.PhaseOneEnd;

    protected override void OnKilled()
    {
        // In phase two, the teleport animation calls OnTeleportOut, which sees the boss is no
        // longer alive and moves on to Dying.
        if(phase == Phase.Phase2)
        {
            SetState(State.Teleport);

            Hud.HideBossBar();

            SoundPlayer.PlaySound(Game.Sounds.soundGameWon, 0.7f);
            MusicPlayer.StopMusic();
        }
		else
		{
            SoundPlayer.PlaySound(audioSourceVoice, instance.soundPhaseOneEnd);

            SetState(State.PhaseOneEnd);
		}
    }

    private void InteruptCurrentStateGracefully()
	{
        // Only the lightning cross needs stopping. Other attacks are simply replaced by the Wait
        // that follows.
        if(state == State.LightningCross)
		{
            if (lightningCross)
			{
                lightningCross.Stop();
            }
		}
	}

    /// <summary>
    /// The vector from the boss to the player with the height difference removed. Without
    /// normalizing, its length is the horizontal distance.
    /// </summary>
    private Vector3 FlatDir(bool normalized = true)
    {
        Vector3 source = transform.position;
        Vector3 target = Level.Player1.transform.position;
        source.y = target.y;

        Vector3 diff = target - source;

        if (normalized)
        {
            return diff.normalized;
        }
        else
        {
            return diff;
        }
    }

    enum Phase
	{
        Phase1,
        Phase2
    }

    /// <summary>
    /// The numeric order matters: SetState allows saves only for values up to Start.
    /// </summary>
    enum State
    {
        None = -1,
        Start = 0,
        Intro = 1,
        LightningCross = 2,
        Whirlwind = 3,
        ElectricChase = 4,
        GenericAttack = 5,
        MoveToPosition = 6,
        Wait = 7,
        PhaseOneEnd = 8,
        Teleport = 9,
        StaticBlasting = 10,
        FlyBlasting = 11,
        Mirroring = 12,
        Dying = 13
    }

    //This function recieves a message designating that an antenae has been destroyed and the state of the boss is changed based on that
    private bool isLightning = true;
    /// <summary>
    /// Called once per destroyed antenna. The first antenna starts a 1.5 second wait before the
    /// chase, and later ones restart the pending wait or the running chase.
    /// </summary>
    internal static void OnAntenaeDestroyed()
	{
        //The last antenae breaks the shield
        if (LevelLoader.AntenaesRemaining() == 0)
        {
            // shieldBroken keeps the shield down permanently, because SetState checks it on every
            // transition.
            instance.shieldBroken = true;
            instance.shield.gameObject.SetActive(false);
        }

        // Without a chase running or pending, the current attack is interrupted and the chase
        // starts after 1.5 seconds.
        if (instance.state != State.ElectricChase && instance.nextState != State.ElectricChase)
        {
            instance.InteruptCurrentStateGracefully();
            instance.Wait(1.5f, State.ElectricChase);
        }
        else
        {
            if(instance.nextState == State.ElectricChase && instance.state == State.Wait)
			{
                //This is required for the second antenae destroyed while boss is in the wait state and has electric chase is next
                instance.timer = 1.5f;
            }
            else
            {
                // During ElectricChase this restarts the chaseDuration count, so each destroyed
                // antenna extends the chase.
                instance.timer = 0;
            }
        }

        SoundPlayer.PlaySound(instance.audioSourceVoice, instance.soundAngered);
    }
}
