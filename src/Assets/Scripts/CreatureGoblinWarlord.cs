/*
 * Drives a boss creature through a repeating fight cycle built on two enums: State picks which
 * per-frame routine Update runs and what animation plays, while NextStep records the phase of the
 * cycle and is advanced by SetNextStep. After an entrance leap triggered by the player nearing its
 * start point, the boss idles until the player comes within range. It then fires three volleys,
 * retreats to the waypoint furthest from its target, opens enemy spawners, waits for those enemies
 * to die or for a time limit, leaps at the target several times, returns to its start point to
 * rain fire, and fires again. Animation end callbacks and arrival checks in UpdateMove carry
 * control from one phase to the next. On death it damages its living minions, drops treasure over
 * time and opens a portal, and its phase, timers and animation are written to and read back from
 * an '='-separated save string.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class CreatureGoblinWarlord : Creature
{
    [HeaderAttribute("Ranged Properties")]
    //S Attack Info
    [SerializeField] private float attackInterval = 0.5f;  // How much time in between each attack
    //E

    //S Detection/Sight/Seek Info
    private static float seekRange = 20f; // How far away player needs to be from creature for it to seek target.
    [SerializeField] private float seekTargetInterval = 1f; // How long to wait between seek target checks

    /// <summary>
    /// Projectile prefab launched by OnFire at the current target.
    /// </summary>
    [SerializeField] private GameObject projectile;
    //E

    [SerializeField] private CreatureInfo[] enemiesPool;
    /// <summary>
    /// Pool entries are picked at random for the first EnemiesToSpawn + 1 spawners of a round;
    /// ogreElite is used for the one spawner after them.
    /// </summary>
    [SerializeField] private CreatureInfo ogreElite;

    [HeaderAttribute("Behavior Info")]
    //S Behavior Info
    [SerializeField] private float waypointDistance = 5f;
    /// <summary>
    /// Sampled with leap progress from 0 to 1 and multiplied by leapHeight to lift the mesh above
    /// the ground during a leap.
    /// </summary>
    [SerializeField] private AnimationCurve leapCurve;
    /// <summary>
    /// Seconds the fire-rain phase lasts before the boss returns to firing.
    /// </summary>
    [SerializeField] private float rainOfFireDuration = 15f;
    /// <summary>
    /// Base minion count, adjusted by difficulty in _EnemiesToSpawn.
    /// </summary>
    [SerializeField] private int enemiesToSpawn = 3;
    [SerializeField] private ShakeInfo leapShake;
    [SerializeField] private ParticleSpawnInfo leapHitGroundParticles;
    /// <summary>
    /// Landings made in a row after the kill wait before the boss walks back to its start point for
    /// fire rain.
    /// </summary>
    [SerializeField] private int leapsPerRound = 3;
    /// <summary>
    /// Volley count that ends the fireIdle step; the fire step uses a fixed count of three instead.
    /// </summary>
    [SerializeField] private int idleFires = 3;
    [SerializeField] private float[] projectileAngles;
    /// <summary>
    /// Upper limit in seconds on the kill wait; the leaps start when it runs out even if minions
    /// still live.
    /// </summary>
    [SerializeField] private float waitForKillsDuration = 15f;
    [SerializeField] private float leapPrepareTime = 0.5f;
    /// <summary>
    /// Delay before each leap launches; it is copied into timerLeapPrepare when the leapingIntro
    /// state starts.
    /// </summary>
    [SerializeField] private float leapCooldown = 0.75f;
    /// <summary>
    /// Leap progress per second; with 3 and a speed factor of 1 a leap takes about a third of a
    /// second.
    /// </summary>
    [SerializeField] private float leapSpeed = 3f;
    /// <summary>
    /// Area damage spawned at each landing when doesDamage is set.
    /// </summary>
    [SerializeField] private AoeDamageInfo leapDamageInfo;
    //E

    [SerializeField] private int amountOfTreasureToDrop;
    /// <summary>
    /// Cycled through by index while dropping treasure after death.
    /// </summary>
    [SerializeField] private PickupInfo[] treasureToDrop;

    [HeaderAttribute("Animations")]
    //S Animations
    [SerializeField] private string idleAnimation;
    [SerializeField] private string walkAnimation;
    [SerializeField] private string attackAnimation;
    [SerializeField] private string prepareAnimation;
    [SerializeField] private string hurtAnimation;
    [SerializeField] private string dieAnimation;
    /// <summary>
    /// Frame shown when the dead state stops the animator.
    /// </summary>
    [SerializeField] private int defeatedFrame;
    //E

    [HeaderAttribute("Sounds")]
    //S Sounds
    [SerializeField] private AudioClip soundAlarm;
    [SerializeField] private AudioClip soundDamage;
    [SerializeField] private AudioClip soundHitGround;
    [SerializeField] private AudioClip soundAttack;
    [SerializeField] private AudioClip soundLeap;
    //E

    [HeaderAttribute("References")]
    //S Objects/Points/etc.
    [SerializeField] private MeshAtlasAnimation meshAnimator;
    [SerializeField] private GameObject fireRainPrefab;
    [SerializeField] private GameObject prefabObjectSpawner;
    /// <summary>
    /// Ground crack placed at landings; one instance is created and afterwards moved and
    /// reactivated.
    /// </summary>
    [SerializeField] private GameObject prefabCrack;
    /// <summary>
    /// Spawned two seconds after the treasure drop ends.
    /// </summary>
    [SerializeField] private GameObject prefabPortal;
    /// <summary>
    /// Played at the start point when the entrance leap is triggered.
    /// </summary>
    [SerializeField] private AudioClip soundWarHorn;
    //E

    private State state = State.none;
    /// <summary>
    /// Spawn point: target of the entrance leap, centre for minion spawn positions, destination for
    /// the fire-rain phase and anchor for the portal.
    /// </summary>
    private Vector3 startPosition = Vector3.zero;
    /// <summary>
    /// Seconds until CanAttack turns true; set from attackInterval after each attack and saved in
    /// hundredths.
    /// </summary>
    private float attackCooldown = 0f;
    private float seekTargetTimer = 0f;
    /// <summary>
    /// Player 0, cached in OnStart and checked for distance while idle.
    /// </summary>
    private Creature player;
    /// <summary>
    /// Intro progress: 0 waits for the player, 1 waits before the entrance leap, 2 after landing
    /// waits before idling.
    /// </summary>
    private int introState = 0;

    /// <summary>
    /// Ring of eight points around the position the boss had when they were built, used as movement
    /// destinations.
    /// </summary>
    private List<Vector3> waypoints = new List<Vector3>();

    private bool CanAttack
    {
        get
        {
            return attackCooldown <= 0f;
        }
    }

    /// <summary>
    /// Builds the ring only once; the guard keeps a second call from OnStart or loading from adding
    /// duplicates. Axis points lie waypointDistance away and diagonal ones about 1.41 times that,
    /// e.g. 5 and 7.07 with the default distance.
    /// </summary>
    private void CreateWaypoints()
    {
        if (waypoints.Count > 0)
            return;

        waypoints.Add(transform.position + Vector3.right * waypointDistance);
        waypoints.Add(transform.position + Vector3.left * waypointDistance);

        waypoints.Add(transform.position + Vector3.forward * waypointDistance);
        waypoints.Add(transform.position + Vector3.back * waypointDistance);

        waypoints.Add(transform.position + new Vector3(1, 0, 1) * waypointDistance);
        waypoints.Add(transform.position + new Vector3(-1, 0, -1) * waypointDistance);

        waypoints.Add(transform.position + new Vector3(-1, 0, 1) * waypointDistance);
        waypoints.Add(transform.position + new Vector3(1, 0, -1) * waypointDistance);
    }

    /// <summary>
    /// When Loaded is set the intro setup, random cooldown and start point are skipped so restored
    /// values stand. The initial cooldown lies between a quarter of attackInterval and all of it,
    /// e.g. 0.125 to 0.5 seconds by default.
    /// </summary>
    protected override void OnStart()
    {
        CreateWaypoints();

        if (!Loaded)
        {
            SetState(State.intro);

            attackCooldown = Random.Range(attackInterval * 0.25f, attackInterval);
            startPosition = transform.position;
        }

        player = Level.GetPlayer(0);

        // Minion spawners open one per half-second tick during the spawning state.
        enemySpawnTimer.SetInterval(0.5f);

        agent.speed = MovementSpeed;
    }

    /// <summary>
    /// Picks a random waypoint other than the one nearest the boss. A roll on the nearest index
    /// steps to the next one and wraps: with eight points and nearest 7, a roll of 7 becomes 8 and
    /// then 0, so the index after the nearest has two rolls leading to it.
    /// </summary>
    private Vector3 GetRandomWaypoint()
    {
        int closest = GetClosestWaypointFromTaret(transform.position);

        int id = Random.Range(0, waypoints.Count);
        if (id == closest)
        {
            id++;
        }
        if (id >= waypoints.Count)
        {
            id = 0;
        }

        return waypoints[id];
    }

    /// <summary>
    /// Linear scan returning the index of the waypoint nearest target, or -1 when there are none;
    /// on ties the earlier index wins because the comparison is strict.
    /// </summary>
    private int GetClosestWaypointFromTaret(Vector3 target)
    {
        int closest = -1;

        for (int i = 0; i < waypoints.Count; i++)
        {
            if (closest == -1)
                closest = i;
            else if ((waypoints[i] - target).magnitude < (waypoints[closest] - target).magnitude)
            {
                closest = i;
            }
        }

        return closest;
    }

    /// <summary>
    /// Same scan as the nearest search but keeps the largest distance; used by the moveToBack step
    /// to retreat away from the target.
    /// </summary>
    private Vector3 GetFurthestWaypointFromTarget(Vector3 target)
    {
        int furthest = -1;

        for (int i = 0; i < waypoints.Count; i++)
        {
            if (furthest == -1)
                furthest = i;
            else if ((waypoints[i] - target).magnitude > (waypoints[furthest] - target).magnitude)
            {
                furthest = i;
            }
        }

        return waypoints[furthest];
    }

    /// <summary>
    /// Counts the cooldown down to zero or slightly below; nothing changes once it has expired.
    /// </summary>
    private void ProcessAttackCooldown()
    {
        if (attackCooldown > 0f)
        {
            attackCooldown -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Drops spawned in the current fire-rain phase; selects which drops aim at the player.
    /// </summary>
    private int rainCount = 0;
    /// <summary>
    /// General timer shared by the intro wait, fire-rain drop interval, kill wait and treasure
    /// drop; a phase sees whatever value the previous one left unless it resets it.
    /// </summary>
    private float timer = 0f;
    /// <summary>
    /// Paces blood particles during the treasure drop, one burst every 0.11 seconds.
    /// </summary>
    private float goreTimer = 0f;
    private int treasureSpawned = 0;

    /// <summary>
    /// Outside Easy, every fourth drop (0, 4, 8...) lands on player 1, and drops whose count is a
    /// multiple of six but not four (6, 18, 30...) land at the player's position plus five times
    /// their velocity when they move; all others fall at a random spot near the boss.
    /// </summary>
    private void SpawnFireRain()
    {
        Vector3 randomPos = GameUtil.RandomPositionInRange(transform.position, 8f, 8f);

        if (LiveData.CurrentDifficulty != Difficulty.Easy)
        {
            if (rainCount % 4 == 0)
            {
                randomPos = Level.Player1.transform.position;
            }
            else if (rainCount % 6 == 0)
            {
                if (Level.Player1.Velocity.magnitude > 0f)
                    randomPos = Level.Player1.transform.position + Level.Player1.Velocity * 5f;
            }
        }

        Instantiate(fireRainPrefab, randomPos, Quaternion.identity);

        rainCount++;
    }

    /// <summary>
    /// Waits two seconds, then places the portal five units along world forward from the start
    /// point and calls Spawn on it.
    /// </summary>
    private IEnumerator SpawnPortal()
    {
        yield return new WaitForSeconds(2f);

        Portal portal = Instantiate(prefabPortal, startPosition + Vector3.forward * 5f, Quaternion.identity).GetComponent<Portal>();

        portal.Spawn();
    }

    /// <summary>
    /// Per-frame dispatcher whose order matters: the kill-wait timer runs first, the intro and dead
    /// phases return early, fire rain ticks before the cinematic check so it keeps going during
    /// cinematics, and only then does an active cinematic pause the remaining behaviour.
    /// </summary>
    private void Update()
    {
        if (nextStep == NextStep.waitForKills)
        {
            timer += Time.deltaTime;
        }

        if (state == State.intro)
        {
            UpdateIntro();
            return;
        }
        else if (state == State.dead)
        {
            // With amountOfTreasureToDrop at zero or below this block never runs, so the death
            // sequence below never starts.
            if (treasureSpawned < amountOfTreasureToDrop)
            {
                timer += Time.deltaTime;
                if (timer >= 0.2f)
                {
                    timer = 0f;

                    // The count is raised before the check, so the last tick ends the sequence
                    // instead of dropping: with 5, ticks one to four drop pickups and tick five
                    // disables the component, hides the mesh and starts the portal.
                    treasureSpawned++;

                    if (treasureSpawned >= amountOfTreasureToDrop)
                    {
                        enabled = false;

                        meshAnimator.gameObject.SetActive(false);

                        SpawnBrutalDeathParticles(Vector3.up * 0.5f);

                        SoundPlayer.PlaySoundOnPosition(soundDieBrutal, transform.position, 1f, Random.Range(0.9f, 1.1f), 10f);

                        StartCoroutine(SpawnPortal());
                    }
                    else
                    {
                        // Indices start at 1 and wrap: with three treasure entries and five ticks
                        // the drops use entries 1, 2, 0, 1.
                        int index = treasureSpawned % treasureToDrop.Length;

                        Pickup pickup = Instantiate(treasureToDrop[index].prefab, transform.position, Quaternion.identity).GetComponent<Pickup>();

                        float distance = Random.Range(1.5f, 3f);

                        pickup.PlayDropAnimation(transform.position, transform.position + GameUtil.RandomDirecton() * distance, distance);

                        SoundPlayer.PlaySoundOnPosition(Game.Sounds.chestSpitTreasure, transform.position, 1f, Random.Range(0.9f, 1.1f), 5f);
                    }
                }

                goreTimer += Time.deltaTime;
                if (goreTimer >= 0.11f)
                {
                    goreTimer = 0f;

                    GameUtil.SpawnParticles(Game.Defines.particlesBank.bloodPartHigh, 3, transform.position + Vector3.up * 0.5f, new Vector3(0.5f, 0.2f, 0.5f));
                }
            }

            return;
        }

        if (state == State.rainOfFire)
        {
            // Drops fall every 0.09 seconds, about 166 over the default 15 seconds; the timer is
            // normally zeroed when the kill wait ends, so the first drop comes on the first frame.
            timer -= Time.deltaTime;

            if (timer < 0f)
            {
                SpawnFireRain();
                timer = 0.09f;
            }

            // When the phase time runs out the boss goes straight to the fire step, which starts
            // an attack.
            timerEvent -= Time.deltaTime;
            if (timerEvent < 0f)
            {
                SetNextStep(NextStep.fire);
                return;
            }
        }

        if (CinematicHud.IsOn)
            return;

        // Minions are only checked once at least EnemiesToSpawn spawners have opened; dead ones
        // are pruned, and an empty list ends the wait.
        if (nextStep == NextStep.waitForKills)
        {
            if (spawnCount >= EnemiesToSpawn)
            {
                for (int i = 0; i < spawnedEnemies.Count; i++)
                {
                    if (!spawnedEnemies[i].Alive)
                    {
                        spawnedEnemies.RemoveAt(i);
                        // Step the index back so the element shifted into slot i is not skipped.
                        i--;
                    }
                }

                if (spawnedEnemies.Count == 0)
                {
                    timer = 0f;
                    SetNextStep(NextStep.leaping);
                }
            }

            // The time limit ends the wait even with minions alive.
            if (timer >= waitForKillsDuration)
            {
                timer = 0f;
                SetNextStep(NextStep.leaping);
            }
        }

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
        else if (state == State.spawning)
        {
            UpdateEnemySpawning();
        }
        else if (state == State.leaping || state == State.leapingIntro)
        {
            UpdateLeaping();
        }

        CheckGroundType();

        UpdateShading();
    }

    // variables
    private float leapHeight = 1f;
    /// <summary>
    /// Scales leap progress; the entrance leap uses 0.5 so it takes twice as long, while normal
    /// leaps reset it to 1. leapHeight scales the arc, 5 for the entrance and 1 for normal leaps.
    /// </summary>
    private float leapSpeedFactor = 1f;

    /// <summary>
    /// True only in the airborne state, not during leapingIntro.
    /// </summary>
    public bool Leaping
    {
        get
        {
            return state == State.leaping;
        }
    }

    /// <summary>
    /// Landings in the current round, compared with leapsPerRound.
    /// </summary>
    private int leapCount = 0;
    /// <summary>
    /// Remaining seconds of the fire-rain phase.
    /// </summary>
    private float timerEvent = 0f;
    private float timerLeapPrepare = 0f;
    /// <summary>
    /// Leap progress from 0 at leapStart to 1 at leapTarget.
    /// </summary>
    private float leapingPath = 0f;
    private GameObject crack = null;

    private Vector3 leapTarget = Vector3.zero;
    private Vector3 leapStart = Vector3.zero;

    /// <summary>
    /// Two stages: leapingIntro counts timerLeapPrepare down and then launches, and leaping moves
    /// the boss along a straight line from leapStart to leapTarget while the mesh rises along
    /// leapCurve. A landing finishes the entrance, chains another leap, or after leapsPerRound
    /// landings heads back to the start point for fire rain.
    /// </summary>
    private void UpdateLeaping()
    {
        if (state == State.leapingIntro)
        {
            timerLeapPrepare -= Time.deltaTime;

            if (timerLeapPrepare < 0f)
            {
                agent.enabled = false;
                SetState(State.leaping);
            }
        }
        else if (state == State.leaping)
        {
            leapingPath += Time.deltaTime * leapSpeed * leapSpeedFactor;

            if (leapingPath >= 1f)
            {
                // The agent is turned back on before the landing branches so later moves can use
                // it.
                agent.enabled = true;

                leapCount++;

                // Clamping to 1 and snapping to leapTarget remove any overshoot from this frame's
                // step.
                leapingPath = 1f;
                transform.position = leapTarget;

                Vector3 pos = transform.position;
                pos.y = 0.01f;

                if (crack == null)
                {
                    crack = Instantiate(prefabCrack, pos, prefabCrack.transform.rotation);
                }
                else
                {
                    crack.gameObject.SetActive(true);
                }

                crack.transform.position = pos;

                int amount = leapHitGroundParticles.amount.Random;
                for (int i = 0; i < amount; i++)
                {
                    ObjectsPool.Spawn_ParticleSmall(leapHitGroundParticles.Particle, GameUtil.RandomPositionInRange(transform.position + Vector3.up * 0.2f, 1.25f, 1.25f));
                }

                SoundPlayer.PlaySoundOnPosition(Game.Sounds.wallCollapse, transform.position);

                CameraShake.Shake(leapShake, 1f);

                if (leapDamageInfo.doesDamage)
                {
                    AreaDamage areaDamage = Instantiate(Game.Defines.areaOfDamagePrefab, transform.position, Quaternion.identity).GetComponent<AreaDamage>();
                    areaDamage.Setup((int)leapDamageInfo.baseDamage, leapDamageInfo.range);
                }

                int dusts = 2;
                for (int i = 0; i < dusts; i++)
                {
                    ObjectsPool.GetPooledObject(Game.Defines.smokeSplashFx).transform.position = GameUtil.RandomPositionInRange(transform.position, 0.7f, 0.7f) + Vector3.down * 0.5f;
                }

                // Entrance landing: the state is assigned directly instead of through SetState, so
                // the intro setup that hides the mesh and disables colliders is not run again;
                // introState moves to 2.
                if (nextStep == NextStep.intro)
                {
                    meshAnimator.PlayAnimation(idleAnimation, null);

                    state = State.intro;

                    introState++;

                    creatureSolidCollider.enabled = true;
                }
                else
                {
                    if (leapCount < leapsPerRound)
                    {
                        SetState(State.leapingIntro);
                    }
                    else
                    {
                        // SetNextStep(fireRain) only records the step; the rain begins in
                        // UpdateMove once the boss reaches the start point.
                        SetNextStep(NextStep.fireRain);

                        SetState(State.move);
                        Agent_SetDestination(startPosition);
                    }
                }
            }

            // After a landing the state has changed, so the snapped position is not overwritten;
            // the mesh offset is still evaluated at the final path value.
            if (Leaping)
                transform.position = leapStart + (leapTarget - leapStart) * leapingPath;
            meshAnimator.transform.localPosition = Vector3.up * leapCurve.Evaluate(leapingPath) * leapHeight;
        }
    }

    /// <summary>
    /// Opens one temporary spawner per timer tick at a random spot around the start point. With
    /// EnemiesToSpawn 3, counts 0 to 3 draw from the pool, count 4 is the elite, and reaching 5
    /// starts the kill wait.
    /// </summary>
    private void UpdateEnemySpawning()
    {
        if (enemySpawnTimer.Ticks())
        {
            Vector3 direction = (startPosition - transform.position).normalized;
            Vector3 cross = new Vector3(direction.z, 0f, -direction.x);

            Vector3 randomSpawnPosition = GameUtil.RandomPositionInRange(startPosition, 8f, 8f);

            CreatureInfo randomEnemy = spawnCount <= EnemiesToSpawn ? enemiesPool[Random.Range(0, enemiesPool.Length)] : ogreElite;

            ObjectSpawner objectSpawner = Instantiate(prefabObjectSpawner, randomSpawnPosition, Quaternion.identity).GetComponent<ObjectSpawner>();
            objectSpawner.SetTemporary();
            objectSpawner.SetEnemy(randomEnemy, "Ds" + Random.Range(500, 1000));
            objectSpawner.OnPowerNodeActivated();
            // Spawned creatures are collected through OnEnemySpawned so the kill wait and OnKilled
            // can reach them.
            objectSpawner.RegisterOnSpawnedEvent(OnEnemySpawned);
            spawnCount++;

            if (spawnCount > EnemiesToSpawn + 1)
            {
                SetNextStep(NextStep.waitForKills);
            }
        }
    }

    /// <summary>
    /// Runs only while state is intro; introState tracks progress and timer accumulates the waits.
    /// </summary>
    private void UpdateIntro()
    {
        if (introState == 0)
        {
            // Triggers once player 0 is within 10 units of the start point; saving is switched off
            // and the boss is moved 15 units along its forward direction to begin the leap back to
            // the start point.
            float distance = GameUtil.GetDistanceToPlayer(0, startPosition);

            if (distance < 10f)
            {
                SaveGame.FlagSaveable(this);

                agent.enabled = false;

                leapStart = startPosition + transform.forward * 15f;
                leapTarget = startPosition;
                transform.position = leapStart;

                SoundPlayer.PlaySoundOnPosition(soundWarHorn, startPosition, 1f, 1f, 15f);
                Level.EnableSaveGames(false);
                introState++;
            }
        }

        if (introState == 1)
        {
            timer += Time.deltaTime;
            if (timer >= 2.5f)
            {
                // The leap goes straight into the airborne state at half speed; SetState(leaping)
                // retargets to targetCreature if one is already set.
                SetNextStep(NextStep.intro);
                SetState(State.leaping);
                leapSpeedFactor = 0.5f;

                mainMeshRenderer.gameObject.SetActive(true);
            }
        }

        if (introState == 2)
        {
            timer += Time.deltaTime;
            if (timer >= 2f)
            {
                // Idle re-enables the agent and colliders; seekTargetTimer at 0 makes the next
                // idle frame look for the player at once.
                SetState(State.idle);

                seekTargetTimer = 0f;
            }
        }
    }

    /// <summary>
    /// The seek timer is only refilled when the player is within seekRange, so an out-of-range
    /// player is checked again every frame. The first in-range check alarms the boss and starts the
    /// fire step.
    /// </summary>
    private void UpdateIdle()
    {
        if (seekTargetTimer > 0f)
            seekTargetTimer -= Time.deltaTime;

        if (seekTargetTimer <= 0f)
        {
            Vector3 diffpos = player.transform.position - transform.position;
            if (diffpos.magnitude > seekRange)
            {
                return;
            }

            seekTargetTimer = seekTargetInterval;

            if (!Alarmed)
            {
                targetCreature = player;

                SoundPlayer.PlaySound(audioSource, soundAlarm);

                SetAlarmed(true);
                SetState(State.move);

                Agent_MoveToRandomDestinationAroundOrigin(GetRandomWaypoint());
                SetNextStep(NextStep.fire);
            }
        }
    }

    /// <summary>
    /// Arrival is taken as less than 0.15 units of remaining path; what follows depends on the step
    /// that sent the boss moving.
    /// </summary>
    private void UpdateMove()
    {
        if (agent.remainingDistance < 0.15f)
        {
            if (nextStep == NextStep.waitForKills)
            {
                Attack();
            }
            else if (nextStep == NextStep.moveToBack)
            {
                // Reaching the retreat point starts enemy spawning.
                SetNextStep(NextStep.spawnEnemies);
            }
            else if (nextStep == NextStep.fireRain)
            {
                // At the start point the rain phase begins with a fresh drop count and
                // rainOfFireDuration seconds.
                rainCount = 0;
                timerEvent = rainOfFireDuration;
                SetState(State.rainOfFire);
            }
            else if (nextStep == NextStep.fire)
            {
                Attack();
            }
            else if (nextStep == NextStep.fireIdle)
            {
                Attack();
            }
        }
    }

    private void Attack()
    {
        SetState(State.attack);
    }

    /// <summary>
    /// Called when the attack animation finishes. The fire step chains three volleys then retreats;
    /// during the kill wait each volley is followed by a move to a random waypoint, which leads
    /// back to another attack on arrival.
    /// </summary>
    private void OnAttackEnd()
    {
        ResetFireCooldown();

        if (nextStep == NextStep.fireIdle)
        {
            firesMade++;

            if (firesMade >= idleFires)
            {
                SetNextStep(NextStep.moveToBack);
            }
        }
        else if (nextStep == NextStep.fire)
        {
            firesMade++;

            if (firesMade < 3)
            {
                Attack();
            }
            else
            {
                SetNextStep(NextStep.moveToBack);
                firesMade = 0;
            }
        }
        else if (nextStep == NextStep.fireIdle || nextStep == NextStep.waitForKills)
        {
            SetState(State.move);
            Agent_MoveToRandomDestinationAroundOrigin(GetRandomWaypoint());
        }
    }

    /// <summary>
    /// Launches one projectile from the weapon centre raised 0.4 units and nudged 0.1 along world
    /// forward, aimed at a point 0.5 above the target and handed the target object; targetCreature
    /// must be set, since its transform is read unconditionally.
    /// </summary>
    public void OnFire()
    {
        Vector3 direction = targetCreature.transform.position;
        Vector3 pos = WeaponCenter.position + Vector3.up * 0.4f;
        direction.y = pos.y;

        Vector3 startDir = (targetCreature ? targetCreature.transform.position : direction) - transform.position;

        if (firesMade > 0)
        {
            if (projectileAngles != null && projectileAngles.Length > 0)
            {
                int index = firesMade - 1;

                startDir = Quaternion.AngleAxis(projectileAngles[index], Vector3.up) * startDir;
            }
        }

        Vector3 playerDir = targetCreature.transform.position + Vector3.up * 0.5f - transform.position;

        GameUtil.SpawnProjectile_Follow(projectile, pos + Vector3.forward * 0.1f, targetCreature.gameObject, playerDir.normalized, Team.Enemy, RangedDamage);

        SoundPlayer.PlaySound(audioSource, soundAttack, 1f, Random.Range(0.9f, 1.1f));
    }

    private void UpdateAttack()
    {

    }

    /// <summary>
    /// After the hurt animation, attack when the target is within melee range, otherwise move.
    /// </summary>
    private void OnHurtEnd()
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

    private void ResetFireCooldown()
    {
        attackCooldown = attackInterval;
    }

    /// <summary>
    /// Restarts the fire cooldown and switches to moving.
    /// </summary>
    private void OnPrepareEnd()
    {
        ResetFireCooldown();

        SetState(State.move);
        return;
    }

    /// <summary>
    /// Assigns the state and applies its entry effects on agent, colliders, animation and leap
    /// setup. Any state ordered after idle turns saving off; this method never turns it back on.
    /// </summary>
    private void SetState(State newState)
    {
        state = newState;

        if (state > State.idle)
        {
            Level.EnableSaveGames(false);
        }

        switch (state)
        {
            case State.idle:
                {
                    agent.enabled = true;
                    meshAnimator.PlayAnimation(idleAnimation, null);
                    creatureSolidCollider.enabled = true;
                    creatureCollider.enabled = true;
                    break;
                }
            case State.attack:
                {
                    Agent_Stop();
                    // OnAttackEnd runs when the attack animation completes, driving the volley
                    // chain.
                    meshAnimator.PlayAnimation(attackAnimation, () => { OnAttackEnd(); });
                    break;
                }
            case State.hurt:
                {
                    meshAnimator.PlayAnimation(hurtAnimation, OnHurtEnd);
                    break;
                }
            case State.move:
                {
                    meshAnimator.PlayAnimation(walkAnimation, null);
                    break;
                }
            case State.dead:
                {
                    // The dead state freezes the mesh on defeatedFrame and disables the animator.
                    meshAnimator.Stop();
                    meshAnimator.SetFrame(defeatedFrame);
                    meshAnimator.enabled = false;
                    break;
                }
            case State.leapingIntro:
                {
                    Agent_Stop();
                    agent.enabled = false;

                    mainMeshRenderer.gameObject.SetActive(true);

                    meshAnimator.Stop();
                    meshAnimator.SetFrame(25);

                    // Prepare time comes from leapCooldown; the target set here is replaced at
                    // launch by SetState(leaping), so the leap aims where the target is after the
                    // wait.
                    timerLeapPrepare = leapCooldown;
                    leapingPath = 0f;
                    leapStart = transform.position;
                    leapTarget = targetCreature.transform.position;

                    leapHeight = 1f;
                    leapSpeedFactor = 1f;
                    break;
                }
            case State.leaping:
                {
                    agent.enabled = false;

                    SoundPlayer.PlaySound(audioSource, soundLeap, 1f, Random.Range(0.9f, 1.1f));

                    meshAnimator.PlayAnimation("leap", null);

                    if (targetCreature)
                        leapTarget = targetCreature.transform.position;
                    break;
                }
            case State.rainOfFire:
                {
                    meshAnimator.PlayAnimation("cast-fire", null);

                    break;
                }
            case State.intro:
                {
                    // Entrance setup: the boss is hidden and intangible until UpdateIntro starts
                    // its leap; leapHeight 5 gives a higher arc than normal leaps.
                    agent.enabled = false;
                    leapTarget = transform.position;
                    leapStart = transform.forward * 15f;
                    leapHeight = 5f;

                    creatureSolidCollider.enabled = false;
                    creatureCollider.enabled = false;

                    mainMeshRenderer.gameObject.SetActive(false);
                    break;
                }
            case State.spawning:
                {
                    break;
                }
        }
    }

    /// <summary>
    /// A 30% chance per hit plays the damage sound when a hurt animation is named; no hurt state is
    /// entered here.
    /// </summary>
    protected override void OnDamaged(Vector3 direction, int healthTaken, int armorTaken, bool showEffects, Creature attacker)
    {
        if (Random.Range(0f, 1f) < 0.3f && hurtAnimation != "")
        {
            SoundPlayer.PlaySound(audioSource, soundDamage, 0.6f, Random.Range(0.9f, 1.1f));
        }

        if (showEffects)
            SpawnFx_Damaged(direction);
    }

    /// <summary>
    /// Hides the boss bar, stops music, plays the win sound, enters the dead state, which starts
    /// the treasure drop in Update, and deals 100 damage to every spawned creature still alive.
    /// </summary>
    protected override void OnKilled()
    {
        Hud.HideBossBar();

        bool killedByPlayer = Alive;

        SoundPlayer.PlaySound(Game.Sounds.soundGameWon, 0.7f);

        MusicPlayer.StopMusic();

        creatureSolidCollider.enabled = false;

        SoundPlayer.PlaySound(audioSource, soundDie);

        SetState(State.dead);

        SpawnFx_Killed(Vector3.up * 0.5f);

        foreach (Creature spawn in spawnedEnemies)
        {
            if (spawn == null)
                continue;

            if (spawn.Alive)
                spawn.Damage(100, transform.position, ElementalEffect.none, true);
        }

        creatureCollider.enabled = false;
    }

    /// <summary>
    /// Hides the shadow once the death animation has ended.
    /// </summary>
    public void OnDeathAnimationEnd()
    {
        SpawnFx_OnDeathAnimation();

        SoundPlayer.PlaySound(audioSource, Game.Sounds.creatureHitGround);

        if (shadow)
        {
            shadow.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Values are ordered: SetState compares against idle and the saved integer is cast back on
    /// load, so inserting or reordering entries changes both.
    /// </summary>
    private enum State
    {
        none = -1,

        intro = 0,
        idle,
        move,
        attack,
        rainOfFire,
        hurt,
        dead,
        spawning,
        leapingIntro,
        leaping
    }

    // Behavior Info
    private enum NextStep
    {
        /// <summary>
        /// Saved as an integer like State, so the order must stay fixed.
        /// </summary>
        fire = 0,
        fireIdle,
        moveToBack,
        spawnEnemies,
        waitForKills,
        leaping,
        fireRain,
        intro
    }

    /// <summary>
    /// Volleys fired in the current fire or fireIdle step.
    /// </summary>
    private int firesMade = 0;
    /// <summary>
    /// Spawners opened this round; reset by the spawnEnemies step.
    /// </summary>
    private int spawnCount = 0;

    // timers
    private IntervalTimer enemySpawnTimer = new IntervalTimer();

    /// <summary>
    /// Minions reported by spawners; pruned of dead ones during the kill wait.
    /// </summary>
    private List<Creature> spawnedEnemies = new List<Creature>();

    private int EnemiesToSpawn
    {
        get
        {
            return _EnemiesToSpawn();
        }
    }

    /// <summary>
    /// Difficulty offsets the base count: with 3, Easy gives 2, Hard 4, Nightmare 5 and any other
    /// difficulty 3. The spawning state opens this many plus two spawners in total.
    /// </summary>
    private int _EnemiesToSpawn()
    {
        if (LiveData.CurrentDifficulty == Difficulty.Easy)
        {
            return enemiesToSpawn - 1;
        }
        else if (LiveData.CurrentDifficulty == Difficulty.Hard)
        {
            return enemiesToSpawn + 1;
        }
        else if (LiveData.CurrentDifficulty == Difficulty.Nightmare)
        {
            return enemiesToSpawn + 2;
        }
        else
        {
            return enemiesToSpawn;
        }
    } 

    // Nextstep
    private NextStep nextStep = NextStep.fire;

    // Behavior Info
    private void SetNextStep(NextStep step)
    {
        // Records the step and runs its entry action: fire and fireIdle reset the volley count and
        // attack, moveToBack retreats, spawnEnemies begins spawning, waitForKills resets the timer
        // and moves, and leaping resets the landing count. fireRain and intro only record the
        // step.
        nextStep = step;

        if (nextStep == NextStep.fire)
        {
            firesMade = 0;
            Attack();
        }
        else if (nextStep == NextStep.fireIdle)
        {
            firesMade = 0;
            Attack();
        }
        else if (nextStep == NextStep.moveToBack)
        {
            SetState(State.move);
            // targetCreature must be set here; loading assigns it before calling this.
            Agent_MoveToRandomDestinationAroundOrigin(GetFurthestWaypointFromTarget(targetCreature.transform.position));
        }
        else if (nextStep == NextStep.spawnEnemies)
        {
            meshAnimator.PlayAnimation("cast-fire", null);

            spawnCount = 0;

            SetState(State.spawning);
        }
        else if (nextStep == NextStep.waitForKills)
        {
            timer = 0f;

            SetState(State.move);
            Agent_MoveToRandomDestinationAroundOrigin(GetRandomWaypoint());
        }
        else if (nextStep == NextStep.leaping)
        {
            leapCount = 0;
            SetState(State.leapingIntro);
        }
    }

    private void OnEnemySpawned(Creature enemy)
    {
         spawnedEnemies.Add(enemy);
    }

    /// <summary>
    /// Starts the boss music and shows its health bar when the boss is alarmed.
    /// </summary>
    protected override void OnAlarmed()
    {
        LevelLoader.PlayMusic();
        Hud.ShowBossBar(this);
    }

    /// <summary>
    /// Fields are joined with '=' and read back by offset in LoadObject_AdditionalInfo: state,
    /// step, seven values stored as hundredths, leap count, fires, spawn count, start point, a path
    /// flag, destination and the animator string. Hundredths truncate, so an attackCooldown of
    /// 0.347 is saved as 34 and loads as 0.34.
    /// </summary>
    protected override string SaveObject_AdditionalInfo()
    {
        bool destination = agent != null && agent.hasPath;

        string s = "=" + ((int)state).ToString() + "=" + ((int)nextStep).ToString() + "=" + ((int)(attackCooldown * 100f)).ToString() + "=" + ((int)(seekTargetTimer * 100f)).ToString();

        s += "=" + ((int)(timerEvent * 100f)).ToString() + "=" + ((int)(leapHeight * 100f)).ToString() + "=" + ((int)(leapSpeedFactor * 100f)).ToString() + "=" + ((int)(timerLeapPrepare * 100f)).ToString() + "=" + ((int)(leapingPath * 100f)).ToString() + "=" + leapCount.ToString();
        s += "=" + firesMade.ToString() + "=" + spawnCount.ToString() + "=" + SaveGame.Vector3ToString(startPosition, "*");

        // The flag is inverted: '0' means the agent has a path and its destination follows, '1'
        // means none and 'x' fills the slot.
        s += "=" + (destination == false ? "1" : "0") + "=" + (destination == true ? SaveGame.Vector3ToString(agent.destination, "*") : "x");

        s += "=" + meshAnimator.SaveString;

        return s;
    }

    /// <summary>
    /// startPosition is read before CreateWaypoints, and targetCreature is set before SetNextStep,
    /// since the moveToBack step needs the target.
    /// </summary>
    protected override void LoadObject_AdditionalInfo(ref string[] val, int idx)
    {
        startPosition = SaveGame.StringToVector3(val[idx + 12], "*");

        CreateWaypoints();

        targetCreature = Level.Player1;

        if (meshAnimator)
        {
            meshAnimator.Stop();
        }

        // SetNextStep runs its entry action and may reset counters or change state; SetState then
        // overrides the state, and the values parsed afterwards overwrite any counters those calls
        // reset.
        SetNextStep((NextStep)int.Parse(val[idx + 1]));
        SetState((State)int.Parse(val[idx + 0]));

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

        // '0' marks a saved destination.
        if (val[idx + 13] == "0")
        {
            agent.destination = SaveGame.StringToVector3(val[idx + 14], "*");
        }

        meshAnimator.LoadSaveString(val[idx + 15]);

        // OnAttackEnd is attached again so the restored attack animation continues the volley
        // chain when it ends.
        if (state == State.attack)
        {
            if (meshAnimator.Playing)
            {
                meshAnimator.SetOnAnimationEndCallback(OnAttackEnd);
            }
        }

        // A dead boss whose animation is not playing is shown on the last frame of its death
        // animation.
        if (!Alive && !meshAnimator.Playing)
        {
            meshAnimator.Stop();
            meshAnimator.SetLastFrameFromAnimation(dieAnimation);
        }
    }
}
