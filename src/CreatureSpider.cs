/*
 * Drives a spider enemy through a state machine. Update runs the handler for the current state,
 * FixedUpdate runs the fall, and animation callbacks such as OnAttackEnd and OnHurtEnd move the
 * spider to its next state. Detection leads through FollowTarget into either path following or
 * zigzag approaches, broken up by leaps to random nearby floor points and by melee or ranged
 * attacks. A spider can also start hung from a ceiling on a line and drop when the player comes
 * near or when it is hit. SetState is the single place where entering a state changes the agent,
 * the animation and the line renderer. The save and load methods write and read the same ordered
 * list of "="-separated fields.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class CreatureSpider : Creature
{
    /// <summary>
    /// The states are saved as their int values, so reordering or renumbering members breaks
    /// existing saves.
    /// </summary>
    private enum State
    {
        /// <summary>
        /// Means no state has been assigned yet; OnStart only picks idle when the state is still
        /// this value.
        /// </summary>
        none = -1,
        idle = 0,
        follow,
        attack,
        leapingIntro,
        leaping,
        hurt,
        dead,
        navigating,
        spawnWaiting,
        spawning,
        falling
    }

    public enum Type
    {
        melee = 0,
        ranged = 1
    }

    //Settings

    [Header("Settings")]
    [SerializeField] private Type type;
    /// <summary>
    /// The distance within which CheckForPlayer casts its sight rays, and the range OnFrozen uses
    /// to choose between follow and idle after thawing.
    /// </summary>
    [SerializeField] private float seekRange = 10;
    /// <summary>
    /// Extra reach added to the melee range when the hit lands and when a melee attack chains, so a
    /// target that drifts just outside the range during the swing can still be hit.
    /// </summary>
    [SerializeField] private float hitRangeOffset = 0.1f;
    [SerializeField] private float attackCooldown = 0.5f;
    [SerializeField] private float leapPrepareTime = 0.5f;
    [SerializeField] private float leapCooldown = 1.5f;
    [SerializeField] private float leapSpeed = 3;
    [SerializeField] private float followUpdateInterval = 1;
    /// <summary>
    /// The length of each random ray in GetRandomPositionInRange, which is the farthest a leap can
    /// aim before the target is snapped to the nav mesh.
    /// </summary>
    [SerializeField] private float maxJumpDistance = 3;
    [SerializeField] private LayerMask jumpCheckMask;
    [SerializeField] private float spawnSpeed = 1;
    [SerializeField] private float fallSpeed = 4;
    /// <summary>
    /// Sampled from 0 to 1 over a leap and scaled by 0.25 to give the mesh's vertical arc while the
    /// root moves in a straight line.
    /// </summary>
    [SerializeField] private AnimationCurve leapCurve;

    //Ranged

    [Header("Ranged Settings")]
    [SerializeField] private GameObject projectile;
    /// <summary>
    /// The seconds of ranged following that attackCooldownTimer must add up before a volley of
    /// shotsPerRound shots starts.
    /// </summary>
    [SerializeField] private float fireIntervalInterval = 2;
    [SerializeField] private int shotsPerRound = 2;

    //Links    
    [Header("Links")]
    [SerializeField] private MeshAtlasAnimation meshAnimator;
    [SerializeField] private LineRenderer lineRenderer;

    //Animations
    [Header("Animations")]
    [SerializeField] private string idleAnimation;
    [SerializeField] private string walkAnimation;
    [SerializeField] private string attackAnimation;
    [SerializeField] private string hurtAnimation;
    [SerializeField] private string dieAnimation;
    [SerializeField] private string brutalDieAnimation;
    [SerializeField] private string spawnAnimation;

    [Header("Sounds")]
    [SerializeField] private AudioClip soundAlarm;
    [SerializeField] private AudioClip[] soundDamage;
    [SerializeField] private AudioClip soundAttack;
    [SerializeField] private AudioClip soundLeap;
    [SerializeField] private AudioClip soundMeleeAttack;
    [SerializeField] private AudioClip soundHitGround;

    //Private
    private State state = State.none;

    //timers
    private IntervalTimer followTimer = new IntervalTimer();
    private IntervalTimer cooldownTimer = new IntervalTimer();
    /// <summary>
    /// Starts at 0.25 rather than 0, so the first leap can happen only after a quarter second of
    /// follow or navigate updates.
    /// </summary>
    private float leapCooldownTimer = 0.25f;
    private float timerLeapPrepare = 0;
    /// <summary>
    /// Leap progress from 0 to 1. It is saved as hundredths, so a value like 0.257 comes back as
    /// 0.25.
    /// </summary>
    private float leapingPath = 0;

    //Flags
    private bool leaping = false;
    private bool attacking = false;
    private bool damaged = false;
    private bool movingLeft = false;

    /// <summary>
    /// Used only by ranged spiders. It builds up during following and is reset only after a full
    /// volley in OnAttack.
    /// </summary>
    private float attackCooldownTimer = 0;

    private Creature player;

    //Leaping event
    private Vector3 leapStart;
    private Vector3 leapTarget;
    private Vector3 leapDirection = Vector3.zero;
    /// <summary>
    /// Defaults to 1 so the divisor in UpdateLeaping is set before any leap has been measured.
    /// </summary>
    private float leapDitance = 1;

    //Spaning
    private bool spawnOnStart = false;
    /// <summary>
    /// The ground point under a ceiling spawn. UpdateSpawning ends the descent below its height and
    /// measures player distance from it.
    /// </summary>
    private Vector3 landPosition = Vector3.zero;

    //Rise variables
    private int shootsFired = 0;
    private bool fallen;

    /// <summary>
    /// Counts the leaping flag as well as the two leap states, so a loaded leaping flag still
    /// blocks the hurt reaction in OnDamaged.
    /// </summary>
    private bool LeapState => leaping || state == State.leaping || state == State.leapingIntro;
    private bool Spawning => state == State.spawning || state == State.spawnWaiting;

    /// <summary>
    /// brutalDieAnimation falls back to dieAnimation, so the dead pose restored on load always has
    /// a name. The state is only set here when nothing has assigned one yet. A spawnOnStart set
    /// earlier through SetLoadParameter(1) then moves the spider to the ceiling.
    /// </summary>
    protected override void OnStart()
    {
        if (string.IsNullOrEmpty(brutalDieAnimation))
        {
            brutalDieAnimation = dieAnimation;
        }

        followTimer.Initialize(followUpdateInterval);
        cooldownTimer.Initialize(attackCooldown);

        player = Level.GetPlayer();

        movingLeft = Random.value <= 0.5f;

        if (state == State.none)
        {
            SetState(State.idle);
            if (spawnOnStart)
            {
                SpawnOnStart();
            }
        }
    }

    /// <summary>
    /// Cinematics and freezing pause all state logic. A dead player forces idle each frame. The
    /// hurt, dead, falling and none states have no case here: hurt leaves through its animation
    /// callback, and falling runs in FixedUpdate.
    /// </summary>
    private void Update()
    {
        if (CinematicHud.IsOn)
        {
            return;
        }

        if (Frozen)
        {
            return;
        }

        if (player.Alive == false)
        {
            if (state != State.idle)
            {
                SetState(State.idle);
            }

            return;
        }

        switch (state)
        {
            case State.idle:
                UpdateIdle();
                break;
            case State.follow:
                UpdateFollowing();
                break;
            case State.navigating:
                UpdateNavigating();
                break;
            case State.leaping:
            case State.leapingIntro:
                UpdateLeaping();
                break;
            case State.attack:
                UpdateAttack();
                break;
            case State.spawnWaiting:
            case State.spawning:
                UpdateSpawning();
                break;
        }
        // Ground type and shading update every frame that gets past the early returns, whatever
        // the state.
        CheckGroundType();
        UpdateShading();
    }

    private void FixedUpdate()
    {
        if (state == State.falling)
        {
            UpdateFalling();
        }
    }

    /// <summary>
    /// An invisible player is ignored until the spider has been damaged. CheckForPlayer also
    /// requires Alarmed, so spotting an invisible player needs both flags.
    /// </summary>
    private void UpdateIdle()
    {
        if (damaged == false && player.IsInvisible())
        {
            return;
        }

        CheckForPlayer();
    }

    private void CheckForPlayer()
    {
        if (Alarmed == false && player.IsInvisible())
        {
            return;
        }

        // A vector from the spider to the player; its length is the distance compared against
        // seekRange.
        Vector3 dir = -(transform.position - player.transform.position);

        if (dir.magnitude <= seekRange)
        {
            //ray from enemy to player
            Physics.Raycast(transform.position + Vector3.up * 0.5f, dir.normalized, out RaycastHit rPlayer, seekRange, (int)Game.Defines.layers.player);

            //same ray but fo checking wall collisions
            Physics.Raycast(transform.position + Vector3.up * 0.5f, dir.normalized, out RaycastHit rWall, seekRange, (int)Game.Defines.layers.solidCollision);

            // Sight counts when no wall is hit, or when the wall lies beyond the player. For
            // example, with the player 6 away and a wall at 4, 4 > 6 fails and the player stays
            // unseen. A missed player ray leaves rPlayer.collider null, so nothing follows.
            if (rWall.collider == null || rWall.distance > rPlayer.distance)
            {
                if (rPlayer.collider)
                {
                    if (Alarmed == false)
                    {
                        SoundPlayer.PlaySound(audioSource, soundAlarm);
                        SetAlarmed(true);
                    }

                    FollowTarget(player);
                }
            }
        }
    }

    /// <summary>
    /// Runs when FollowTarget found a path whose length was reported as Infinity or 0. On each
    /// follow tick it re-targets the creature directly, and drops to idle when no destination can
    /// be set while the last path was complete.
    /// </summary>
    private void UpdateNavigating()
    {
        if (leapCooldownTimer > 0)
        {
            leapCooldownTimer -= Time.deltaTime;
        }

        if (CanLeap())
        {
            Leap();
            return;
        }

        if (followTimer.Ticks())
        {
            if (targetCreature == null)
            {
                SetState(State.idle);
                return;
            }

            // The false argument is passed here as in FollowTarget, unlike the true used by the
            // follow handlers.
            if (Agent_SetDestination(targetCreature.transform.position, false) == false && agent.pathStatus == NavMeshPathStatus.PathComplete)
            {
                SetState(State.idle);
            }
        }

        // The range check runs every frame, not just on ticks, so the attack starts as soon as the
        // target is close enough.
        if (TargetInRange(info.attackRangeMelee))
        {
            Agent_Stop();
            Attack();
        }
    }

    private void UpdateFollowing()
    {
        if (type == Type.ranged)
        {
            UpdateFollowing_Ranged();
            return;
        }

        UpdateFollowing_Melee();
    }

    /// <summary>
    /// A ranged spider leaps only when the target is inside the ranged attack range. It fires when
    /// attackCooldownTimer reaches fireIntervalInterval. Between path ticks it either closes in
    /// while the target is unseen or keeps its distance when the target is seen.
    /// </summary>
    private void UpdateFollowing_Ranged()
    {
        if (leapCooldownTimer > 0)
        {
            leapCooldownTimer -= Time.deltaTime;
        }

        if (CanLeap())
        {
            if (TargetInRange(info.attackRangeRanged))
            {
                Leap();
                return;
            }
        }

        // The timer is kept across attacks. After the first shot of a volley it is still at or
        // above the interval, so the next follow frame fires again until OnAttack resets it. With
        // shotsPerRound 2 and an interval of 2, two back-to-back shots come about every 2 seconds
        // of following.
        attackCooldownTimer += Time.deltaTime;

        if (attackCooldownTimer >= fireIntervalInterval)
        {
            Agent_Stop();
            Attack();
            return;
        }

        //agent.update
        if (followTimer.Ticks())
        {
            if (targetCreature == null)
            {
                SetState(State.idle);
                return;
            }

            // If the step toward the target fails, the target's own position is tried next, and
            // failing both returns the spider to idle.
            bool foundWay = false;
            //update path follow player
            if (TargetInSight(info.attackRangeRanged) == false)
            {
                //if cant see the player, move to his direction
                var direction = TargetDirection;
                Vector3 dir = Vector3.zero;

                dir = direction * 4;
                foundWay = Agent_SetDestination(transform.position + dir, true);

                if (!foundWay)
                {
                    foundWay = Agent_SetDestination(targetCreature.transform.position, true);
                }

                if (!foundWay)
                {
                    SetState(State.idle);
                    return;
                }
            }
            else //if can see target, try to maintain distance, and shoot to him
            {
                // Closer than 3 units, the spider backs off 3 units along the reverse target
                // direction. Otherwise, or if backing off finds no path,
                // Agent_MoveToRandomDestination(4) is called.
                if (DistanceToTargetCreature < 3)
                {
                    foundWay = Agent_SetDestination(transform.position - TargetDirection * 3, true);
                    if (!foundWay)
                        Agent_MoveToRandomDestination(4);
                }
                else
                    Agent_MoveToRandomDestination(4);
            }
        }

        if (TargetInRange(info.attackRangeMelee))
        {
            Agent_Stop();
            Attack();
        }
    }

    /// <summary>
    /// A melee spider leaps only when the target is farther than 3.5 units and within the 10 units
    /// that CanLeap requires. When the target is seen within 10 units, each path tick moves it 4
    /// units along a sideways-weighted vector. Otherwise it paths straight to the target.
    /// </summary>
    private void UpdateFollowing_Melee()
    {
        if (leapCooldownTimer > 0)
        {
            leapCooldownTimer -= Time.deltaTime;
        }

        if (CanLeap())
        {
            // This keeps the spider from leaping away when it is already close to the target.
            if (!TargetInRange(3.5f))
            {
                Leap();
                return;
            }
        }

        if (followTimer.Ticks())
        {
            if (targetCreature == null)
            {
                SetState(State.idle);
                return;
            }

            bool foundWay = false;
            //update path follow player
            if (TargetInSight(10))
            {
                //if we can see the player, approach him from the side
                var direction = TargetDirection;
                var right = GameUtil.RightVector(direction);
                Vector3 dir = Vector3.zero;

                // Beyond 4 units the step direction is 0.4 times the target direction plus 0.6
                // times a side vector. The side flips on every tick, so the approach zigzags.
                // Within 4 units it heads straight in.
                if (!TargetInRange(4))
                {
                    if (movingLeft)
                        dir = Vector3.Lerp(direction, right, 0.6f);
                    else
                        dir = Vector3.Lerp(direction, -right, 0.6f);

                    // The flip happens only on ticks that take the sideways branch, and it is
                    // randomized again after each leap.
                    movingLeft = !movingLeft;

                    dir *= 4;
                }
                else
                {
                    dir = direction * 4;
                }

                foundWay = Agent_SetDestination(transform.position + dir, true);
                if (!foundWay)
                {
                    foundWay = Agent_SetDestination(targetCreature.transform.position, true);
                }
            }
            else //if we can't see the target, follow him along the path
            {
                foundWay = Agent_SetDestination(targetCreature.transform.position, true);
            }

            if (!foundWay)
            {
                SetState(State.idle);
                return;
            }
        }

        if (TargetInRange(info.attackRangeMelee))
        {
            Agent_Stop();
            Attack();
        }
    }

    /// <summary>
    /// Moves down by fallSpeed × frame time. The downward probe is twice that step, so the ground
    /// is caught one step early instead of being passed. On a hit the spider snaps to the ground
    /// and plays "fall", and the animation end returns it to idle. The fallen flag keeps the spider
    /// from moving again afterwards.
    /// </summary>
    private void UpdateFalling()
    {
        if (fallen == false)
        {
            float amount = fallSpeed * Time.deltaTime;

            Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit, amount * 2, (int)Game.Defines.layers.solidCollision);

            if (hit.collider)
            {
                transform.position = hit.point;
                meshAnimator.PlayAnimation("fall");
                meshAnimator.SetOnAnimationEndCallback(() =>
                {
                    SetState(State.idle);
                });
                fallen = true;
                return;
            }
            else
            {
                transform.position += Vector3.down * amount;
            }

        }
    }

    private void Detach()
    {
        Level.RemoveLineRenderer(lineRenderer);
    }

    /// <summary>
    /// While spawning, the body and the line's first point sink by the same amount, so the line
    /// stays attached. Once below landPosition the agent comes back and the line is detached. While
    /// waiting, only player distance from landPosition (under 4) starts the drop, unless
    /// riseByTriggerOnly is set.
    /// </summary>
    private void UpdateSpawning()
    {
        if (state == State.spawning)
        {
            float amount = spawnSpeed * Time.deltaTime;
            transform.position += Vector3.down * amount;

            // Only point 0 moves; any other points of the line stay where they are.
            lineRenderer.SetPosition(0, lineRenderer.GetPosition(0) + Vector3.down * amount);

            if (transform.position.y < landPosition.y)
            {
                agent.enabled = true;
                SetState(State.idle);
                Detach();
            }
        }
        else
        {
            if (!riseByTriggerOnly)
            {
                Vector3 dirToPlayer = Level.Player1.transform.position - landPosition;
                if (dirToPlayer.magnitude < 4)
                {
                    SetState(State.spawning);
                }
            }
        }
    }

    /// <summary>
    /// The intro counts down leapPrepareTime before the agent is disabled and the flight starts.
    /// Progress advances at leapSpeed / leapDitance per second, so a 2.4-unit leap at speed 3 takes
    /// 0.8 s. With a zero distance the speed is infinite, and Min clamps progress to 1 on the first
    /// frame with positive frame time.
    /// </summary>
    private void UpdateLeaping()
    {
        if (state == State.leapingIntro)
        {
            timerLeapPrepare -= Time.deltaTime;
            if (timerLeapPrepare < 0)
            {
                agent.enabled = false;
                SetState(State.leaping);
                leaping = true;
            }
        }
        else if (state == State.leaping)
        {
            float speed = leapSpeed / leapDitance;
            leapingPath += Time.deltaTime * speed;
            leapingPath = Mathf.Min(1, leapingPath);
            transform.position = leapStart + ((leapTarget - leapStart) * leapingPath);
            // Only the child mesh is raised along the curve; the root position stays on a flat
            // line between start and target.
            meshAnimator.transform.localPosition = Vector3.up * leapCurve.Evaluate(leapingPath) * 0.25f;

            // FollowTarget picks the next state here. The state stays leaping until it does, which
            // can also be idle if no path is found.
            if (leapingPath >= 1)
            {
                agent.enabled = true;
                leaping = false;
                FollowTarget(targetCreature);
                leapingPath = 1;
                movingLeft = Random.value <= 0.5f;
            }
        }
    }

    /// <summary>
    /// Picks a target and shortens it if a horizontal ray from 0.3 units up hits jumpCheckMask
    /// geometry. Then it records the start, distance and cooldown and enters the intro.
    /// </summary>
    private void Leap()
    {
        agent.enabled = false;

        leapTarget = GetLeapPosition();

        //check leap path
        Vector3 leapDirection = leapTarget - (transform.position + (Vector3.up * 0.3f));
        leapDirection.y = 0;

        if (Physics.Raycast(transform.position + (Vector3.up * 0.3f), leapDirection, out RaycastHit hit, leapDirection.magnitude, jumpCheckMask))
        {
            // Steps back from the hit by 40% of the blocked flat vector. For a blocked 3-unit leap
            // that is 1.2 units short of the obstacle, at the spider's own height.
            leapTarget = hit.point - (leapDirection * 0.4f);
            leapTarget.y = transform.position.y;
        }

        SetState(State.leapingIntro);
        timerLeapPrepare = leapPrepareTime;
        leapingPath = 0;
        leapStart = transform.position;
        // The distance is measured before the target's height is flattened, so a height difference
        // still adds to the leap duration.
        leapDitance = (leapTarget - leapStart).magnitude;
        leapTarget.y = transform.position.y;
        leapCooldownTimer = leapCooldown;
        Agent_Stop();
    }

    /// <summary>
    /// Casts 5 random directions up to maxJumpDistance, stopping at solid walls. At half and full
    /// reach it probes 0.5 units down for floor, giving up to 10 candidates. One candidate is
    /// picked at random, or the spider's own position if none hit. With maxJumpDistance 3 and a
    /// wall at 2, the probes sit at 1 and 2.
    /// </summary>
    private Vector3 GetRandomPositionInRange()
    {
        List<Vector3> random = new List<Vector3>();
        Vector3 center = transform.position + Vector3.up * 0.2f;

        for (int i = 0; i < 5; i++)
        {
            Vector3 dir = GameUtil.RandomDirecton();
            float dist = maxJumpDistance;
            if (Physics.Raycast(center, dir, out RaycastHit hit, maxJumpDistance, (int)Game.Defines.layers.solidCollision))
            {
                dist = hit.distance;
            }

            for (int j = 0; j < 2; j++)
            {
                if (Physics.Raycast(center + dir * dist * (0.5f + j * 0.5f), Vector3.down, out RaycastHit floorHit, 0.5f, (int)Game.Defines.layers.solidCollision))
                {
                    random.Add(floorHit.point);
                }
            }
        }

        if (random.Count > 0)
        {
            return random[Random.Range(0, random.Count)];
        }
        else
        {
            return transform.position;
        }
    }

    /// <summary>
    /// Snaps the candidate to the nav mesh within 0.2 units on area mask 1, and keeps the raw point
    /// if sampling fails. The debug line shows each pick for 5 seconds in the editor.
    /// </summary>
    private Vector3 GetLeapPosition()
    {
        var random = GetRandomPositionInRange();

        Debug.DrawLine(transform.position + Vector3.up * 0.2f, random + Vector3.up * 0.2f, Color.red, 5);

        NavMesh.SamplePosition(random, out var randomHit, 0.2f, 1);

        if (randomHit.hit)
        {
            random = randomHit.position;
        }

        return random;
    }

    /// <summary>
    /// The only conditions are an expired cooldown and a target within 10 units; each follow
    /// handler adds its own range rule.
    /// </summary>
    private bool CanLeap()
    {
        if (leapCooldownTimer > 0) //waing for leapt to cooldownTimer
        {
            return false;
        }

        return TargetInRange(10) == true;
    }

    /// <summary>
    /// True only when the distance lies strictly between minRange and range + extraRange. A null
    /// target is never in range.
    /// </summary>
    private bool TargetInRange(float range, float minRange, float extraRange)
    {
        if (targetCreature == null)
        {
            return false;
        }

        float distance = (targetCreature.transform.position - transform.position).magnitude;
        if (distance < range + extraRange && distance > minRange)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Strictly less than range + extraRange. Used with hitRangeOffset as extraRange for melee hits
    /// and for chaining attacks.
    /// </summary>
    private bool TargetInRange(float range, float extraRange = 0)
    {
        if (targetCreature == null)
        {
            return false;
        }

        float distance = (targetCreature.transform.position - transform.position).magnitude;
        return distance < range + extraRange;
    }

    /// <summary>
    /// Acts only once the attack animation has cleared attacking and cooldownTimer ticks. It then
    /// attacks again if still in melee range and goes back to follow otherwise.
    /// </summary>
    private void UpdateAttack()
    {
        if (attacking == false && cooldownTimer.Ticks())
        {
            if (TargetInRange(info.attackRangeMelee))
            {
                Attack();
            }
            else
            {
                SetState(State.follow);
            }
        }
    }

    protected override void OnLateUpdate()
    {
        if (transform.position.y < 0.05f || transform.position.y > 0.05f)
            SetPosition(transform.position);
    }

    /// <summary>
    /// A spider in mid-leap cannot be frozen, though one in the leap intro can.
    /// </summary>
    protected override bool CanFreeze => state != State.leaping;

    /// <summary>
    /// Freezing disables the agent and holds frozenFrame. Thawing a living spider resets the state
    /// to none first, so SetState's same-state guard cannot skip re-entering follow or idle.
    /// </summary>
    protected override void OnFrozen(bool set)
    {
        agent.enabled = !set;

        if (set == true)
        {
            meshAnimator.SetFrame(frozenFrame);
            meshAnimator.enabled = false;
        }
        else
        {
            meshAnimator.enabled = true;

            if (!Alive)
            {
                return;
            }

            state = State.none;
            if (TargetInRange(seekRange))
            {
                SetState(State.follow);
            }
            else
            {
                SetState(State.idle);
            }
        }
    }

    public void SetPosition(Vector3 position)
    {
        transform.position = position;
    }

    /// <summary>
    /// Damage clears any leap arc offset. An idle, unalarmed spider starts following. Otherwise
    /// there is a chance of the hurt reaction, blocked while falling, spawning, frozen or leaping.
    /// A hit then advances a ceiling spawn: waiting starts the drop, and a spider already dropping
    /// falls.
    /// </summary>
    protected override void OnDamaged(Vector3 direction, int healthTaken, int armorTaken, bool showEffects, Creature attacker)
    {
        damaged = true;

        if (meshAnimator)
        {
            meshAnimator.transform.localPosition = Vector3.zero;
        }

        SpawnFx_Damaged(direction, Vector3.zero);

        if (state == State.idle && Alarmed == false)
        {
            SetState(State.follow);
        }
        else
        {
            // 10% while attacking and 30% otherwise, compared with Random.value.
            float chance = (state == State.attack) ? 0.1f : 0.3f;

            if (state != State.falling && !Spawning && !Frozen && !LeapState && Random.value < chance)
            {
                if (hurtAnimation != "")
                {
                    SoundPlayer.PlaySound(audioSource, ref soundDamage, 1, Random.Range(0.9f, 1.1f));
                    SetState(State.hurt);
                }
            }
        }

        // These checks run after the hurt branch. Spawning states are excluded from the hurt
        // reaction, so a hit here only moves the spawn on.
        if (state == State.spawnWaiting)
        {
            SetState(State.spawning);
        }
        else if (state == State.spawning)
        {
            SetState(State.falling);
        }
    }

    protected override void OnDeAlarmed() { }

    /// <summary>
    /// Called at the end of the hurt animation, so the spider attacks at once if the target is
    /// still in reach.
    /// </summary>
    private void OnHurtEnd()
    {
        if (TargetInRange(info.attackRangeMelee))
        {
            Attack();
        }
        else
        {
            SetState(State.follow);
        }
    }

    //Anim events

    public void OnLeap()
    {
        SoundPlayer.PlaySound(audioSource, soundLeap, 1);
    }

    /// <summary>
    /// An animation event. Melee deals adjusted damage only if the target is still within melee
    /// range plus hitRangeOffset. Ranged spawns a projectile 0.25 up and 0.3 toward the target and
    /// counts it toward the volley.
    /// </summary>
    public void OnAttack()
    {
        if (type == Type.melee)
        {
            if (TargetInRange(info.attackRangeMelee, hitRangeOffset))
            {
                int damage = GameUtil.GetAdjustedDamage(MeleeDamage);

                targetCreature.Damage(damage, transform.position, ElementalEffect.none, true, null, this);
            }
        }
        else
        {
            GameUtil.SpawnProjectile(projectile, transform.position + Vector3.up * 0.25f + TargetDirection * 0.3f, TargetDirection, Team, RangedDamage);
            shootsFired++;
            // Finishing a volley zeroes the ranged fire timer, so the next volley needs another
            // full fireIntervalInterval of following.
            if (shootsFired >= shotsPerRound)
            {
                attackCooldownTimer = 0;
                shootsFired = 0;
            }
        }
    }

    /// <summary>
    /// Melee spiders chain straight into another attack while the target stays in reach. Ranged
    /// spiders always go back to follow, where the fire timer decides whether to shoot again.
    /// </summary>
    private void OnAttackEnd()
    {
        attacking = false;

        if (type == Type.melee)
        {
            if (TargetInRange(info.attackRangeMelee, hitRangeOffset))
            {
                Attack();
                return;
            }
        }

        SetState(State.follow);
    }

    //Outside calls

    private void SetState(State newState)
    {
        // Same-state calls return early, so the entry effects below run only on a real change.
        // Callers reset the state to none when they need a re-entry.
        if (state == newState)
        {
            return;
        }

        state = newState;

        if (state == State.idle)
        {
            agent.enabled = true;
            Agent_Stop();
            meshAnimator.PlayAnimation(idleAnimation);
        }

        if (state == State.follow)
        {
            Agent_Resume();
            meshAnimator.PlayAnimation(walkAnimation);
            // Setting the follow timer to 99% of its span makes the first path update come shortly
            // after entering follow or navigating.
            followTimer.SetCurrentTimePercent(0.99f);
        }

        if (state == State.navigating)
        {
            Agent_Resume();
            meshAnimator.PlayAnimation(walkAnimation);
            followTimer.SetCurrentTimePercent(0.99f);
        }

        if (state == State.falling)
        {
            meshAnimator.Stop();
            // Frame 8 is held as the falling pose, and the line is detached from the level's
            // renderers.
            meshAnimator.SetFrame(8);
            Detach();
        }

        if (state == State.spawnWaiting)
        {
            meshAnimator.PlayAnimation(spawnAnimation);
            // The spawn animation is selected and then stopped at once, so the hanging spider
            // holds still until spawning plays it.
            meshAnimator.Stop();
            lineRenderer.gameObject.SetActive(true);
        }

        if (state == State.spawning)
        {
            mainMeshRenderer.gameObject.SetActive(true);
            meshAnimator.PlayAnimation(spawnAnimation);
            lineRenderer.gameObject.SetActive(true);
            lineRenderer.transform.parent = null;
        }

        if (state == State.hurt)
        {
            Agent_Stop();
            meshAnimator.PlayAnimation(hurtAnimation, OnHurtEnd);
        }

        if (state == State.leapingIntro)
        {
            meshAnimator.Stop();
            // The leap intro holds frame 16 while timerLeapPrepare counts down.
            meshAnimator.SetFrame(16);
        }

        if (state == State.leaping)
        {
            SoundPlayer.PlaySound(audioSource, soundLeap, 1, Random.Range(0.9f, 1.1f));
            meshAnimator.PlayAnimation("leap");
            SetGroundType(GroundType.normal);
        }
    }

    /// <summary>
    /// The animation is played here rather than in SetState, so a chained attack replays it even
    /// though SetState ignores attack → attack.
    /// </summary>
    public void Attack()
    {
        SetState(State.attack);
        meshAnimator.PlayAnimation(attackAnimation, OnAttackEnd);
        SoundPlayer.PlaySound(audioSource, soundAttack);
        attacking = true;
    }

    /// <summary>
    /// Sets the target and asks the agent for a path. A remaining distance of Infinity, which is
    /// unknown, or 0 goes to navigating. Any other value randomizes the path and goes to follow. A
    /// failed destination goes to idle.
    /// </summary>
    public void FollowTarget(Creature creature)
    {
        targetCreature = creature;

        agent.enabled = true;

        if (agent)
        {
            if (Agent_SetDestination(targetCreature.transform.position, false))
            {
                if ((agent.remainingDistance == Mathf.Infinity)
                    || (agent.remainingDistance == 0))
                    SetState(State.navigating);
                else
                {
                    RandomizePath();
                    SetState(State.follow);
                }
            }
            else
            {
                SetState(State.idle);
            }
        }
        else
        {
            SetState(State.idle);
        }
    }

    // Creature state
    protected override void OnKilled()
    {
        // The death animation's end callback plays the ground-hit sound and effects and hides the
        // shadow. The collider is disabled right away so the body stops taking hits.
        SoundPlayer.PlaySound(audioSource, soundDie);
        SetState(State.dead);

        if (meshAnimator)
        {
            meshAnimator.transform.localPosition = Vector3.zero;
        }

        SpawnFx_Killed(Vector3.zero);
        meshAnimator.PlayAnimation(dieAnimation, OnDeathAnimationEnds);
        creatureCollider.enabled = false;

        // The spider kill statistic is only counted on studio levels.
        if (LiveData.IsStudioLevel)
        {
            ProfileManager.IncreaseStat(ZENVOTRO.StatisticType.spiderkills);
        }
    }

    private void OnDeathAnimationEnds()
    {
        SoundPlayer.PlaySound(audioSource, soundHitGround);
        SpawnFx_OnDeathAnimation(Vector3.zero);

        if (shadow)
        {
            shadow.gameObject.SetActive(false);
        }
    }

    //save and load

    protected override string SaveObject_AdditionalInfo()
    {
        // Each field is written as "=" followed by a value, in the order LoadObject_AdditionalInfo
        // reads from idx to idx+12. Timers are stored as whole hundredths, the target as its UID
        // or "x", and the animator's own save string comes last.
        return string.Concat("=" + ((int)state).ToString() +
            "=" + ((targetCreature) ? targetCreature.UID : "x") +
            "=" + ((attacking) ? "1" : "0") +
            "=" + ((damaged) ? "1" : "0") +
            "=" + ((movingLeft) ? "1" : "0") +
            "=" + ((leaping) ? "1" : "0") +
            "=" + ((int)(followTimer.CurrentTime * 100)).ToString() +
            "=" + ((int)(cooldownTimer.CurrentTime * 100)).ToString() +
            "=" + ((int)(leapCooldownTimer * 100)).ToString() +
            "=" + ((int)(timerLeapPrepare * 100)).ToString() +
            "=" + ((int)(leapingPath * 100)).ToString() +
            "=" + SaveGame.Vector3ToString(leapDirection, "*")
           , "=", meshAnimator.SaveString);
    }

    /// <summary>
    /// Reads fields in the order they were written. Entering the saved state runs its SetState
    /// effects, but the timers and the animator are restored afterwards and override them.
    /// </summary>
    protected override void LoadObject_AdditionalInfo(ref string[] val, int idx)
    {
        if (meshAnimator)
        {
            meshAnimator.Stop();
        }

        // The animator was stopped first, so the animation SetState starts is replaced later by
        // the saved animator string.
        SetState((State)int.Parse(val[idx]));

        // Any saved UID other than "x" restores Level.Player1 as the target; the stored UID itself
        // is not read.
        if (val[idx + 1] != "x")
        {
            targetCreature = Level.Player1;
        }
        
        // FollowTarget runs before the fields below are restored, so the saved follow timer
        // overwrites the one FollowTarget primed.
        if (state == State.follow && targetCreature)
        {
            FollowTarget(targetCreature);
        }

        attacking = (val[idx + 2] == "1");
        damaged = (val[idx + 3] == "1");
        movingLeft = (val[idx + 4] == "1");
        leaping = (val[idx + 5] == "1");
        // The saved hundredths are divided by 100, so 25 becomes 0.25 seconds.
        followTimer.SetTime(int.Parse(val[idx + 6]) / 100f);
        cooldownTimer.SetTime(int.Parse(val[idx + 7]) / 100f);
        leapCooldownTimer = int.Parse(val[idx + 8]) / 100f;
        timerLeapPrepare = int.Parse(val[idx + 9]) / 100f;
        leapingPath = int.Parse(val[idx + 10]) / 100f;

        leapDirection = SaveGame.StringToVector3(val[idx + 11], "*");

        meshAnimator.LoadSaveString(val[idx + 12]);

        // The restored attack or hurt animation gets the end callback that moves the spider out of
        // that state again.
        if (state == State.attack && meshAnimator.Playing)
        {
            meshAnimator.SetOnAnimationEndCallback(OnAttackEnd);
        }

        if (state == State.hurt && meshAnimator.Playing)
        {
            meshAnimator.SetOnAnimationEndCallback(OnHurtEnd);
        }

        // A health of exactly -63 stops the animator and hides the mesh. Any other dead spider
        // without a playing animation shows the last frame of its brutal or normal death
        // animation.
        if (data.currentHealth == -63)
        {
            meshAnimator.Stop();
            mainMeshRenderer.gameObject.SetActive(false);
        }
        else
        {
            if (!Alive && !meshAnimator.Playing)
            {
                meshAnimator.SetLastFrameFromAnimation(BrutallyKilled ? brutalDieAnimation : dieAnimation);
            }
        }
    }
    /// <summary>
    /// Only the flight phase blocks damage; the leap intro can still be hit.
    /// </summary>
    public override bool CanBeDamaged()
    {
        return (state != State.leaping);
    }

    /// <summary>
    /// Only parameter 1 has an effect. It marks the spider for a ceiling spawn, which OnStart
    /// carries out.
    /// </summary>
    public override void SetLoadParameter(int parameter)
    {
        if (parameter == 1)
        {
            spawnOnStart = true;
        }
    }

    /// <summary>
    /// Looks up to 7 units for the wall layer. On a hit the spider moves to the ceiling point,
    /// keeps its old position as landPosition and waits with the agent off. With or without a hit,
    /// the line and mesh are hidden here and only shown again by SetState.
    /// </summary>
    public void SpawnOnStart()
    {
        spawnOnStart = true;

        if (Physics.Raycast(transform.position, Vector3.up, out RaycastHit hit, 7, (int)Game.Defines.layers.wall))
        {
            agent.enabled = false;
            landPosition = transform.position;
            transform.position = hit.point;
            SetState(State.spawnWaiting);
        }

        lineRenderer.gameObject.SetActive(false);
        mainMeshRenderer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts the drop directly, without the player-distance check in UpdateSpawning.
    /// </summary>
    internal override void ForceRise()
    {
        SetState(State.spawning);
    }
}
