/*
 * Drives a melee creature that spots the player by line of sight and chases it with a NavMesh
 * agent, zigzagging while the target is in view. Within a band of distances it pauses and then
 * leaps in a straight line, hurting the target if it touches it. Update routes each frame to a
 * per-state handler. SetState starts or stops the agent and plays the state's animation.
 * Animation-end callbacks (OnAttackEnd, OnHurtEnd) lead back into attacking or following. The save
 * string stores the state and timers as '='-separated fields, which the load reads back by the
 * same index order.
 */
using System;
using static Game;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.Serialization;


public class CreatureLeaper : Creature
{
    /// <summary>
    /// Sampled at leapingPath (0 to 1) and scaled by 0.25 to lift the mesh during a leap; the
    /// horizontal motion is handled separately.
    /// </summary>
    [SerializeField] private AnimationCurve leapCurve;
    [Header("Settings")]
    [SerializeField] private float seekRange = 10f;
    [SerializeField] private float hitRangeOffset = 0.1f;
    [SerializeField] private float attackCooldown = 0.5f;
    [SerializeField] private float leapPrepareTime = 0.5f;
    [SerializeField] private float leapCooldown = 1.5f;
    [SerializeField] private float leapSpeed = 3f;
    [SerializeField] private float followUpdateInterval = 1f;
    [Header("Links")]
    [SerializeField] private MeshAtlasAnimation meshAnimator;
    [Header("Animations")]
    [SerializeField] private string idleAnimation;
    [SerializeField] private string walkAnimation;
    [SerializeField] private string attackAnimation;
    [SerializeField] private string hurtAnimation;
    [SerializeField] private string dieAnimation;
    [SerializeField] private string brutalDieAnimation;
    [Header("Sounds")]
    [SerializeField] private AudioClip soundAlarm;
    [SerializeField] private AudioClip[] soundDamage;
    [SerializeField] private AudioClip soundAttack;
    [SerializeField] private AudioClip soundLeap;
    [SerializeField] private AudioClip soundMeleeAttack;
    [SerializeField] private AudioClip soundHitGround;
    // State
    private State state = State.none;
    private IntervalTimer followTimer = new IntervalTimer();
    private IntervalTimer cooldownTimer = new IntervalTimer();
    /// <summary>
    /// Starts at 0.25, so no leap can begin during the first quarter second of chasing; it only
    /// counts down in the follow and navigating states.
    /// </summary>
    private float leapCooldownTimer = 0.25f;
    private float timerLeapPrepare;
    /// <summary>
    /// Leap progress from 0 to 1, advanced at twice deltaTime, so every flight lasts about half a
    /// second; at leapSpeed 3 it covers at most about 1.5 units.
    /// </summary>
    private float leapingPath;
    private Vector3 leapDirection = Vector3.zero;
    /// <summary>
    /// Cleared by a raycast hit before the flight ends; the mesh then keeps following the arc while
    /// the creature stays in place.
    /// </summary>
    private bool leaping;
    private bool attacking;
    private bool damaged; // True if the creature has ever been in a damaged state. When damaged, it notices the player even when invisible.
    private bool movingLeft;

    /// <summary>
    /// The state is saved as its int value, so reordering these members changes the meaning of
    /// existing saves.
    /// </summary>
    enum State
    {
        none = -1,
        idle,
        follow,
        attack,
        leapingIntro,
        leaping,
        hurt,
        dead,
        navigating,
        move
    }

    private Creature player;

    /// <summary>
    /// Used to block the hurt interruption during leap preparation and flight.
    /// </summary>
    private bool LeapState => leaping || state is State.leaping or State.leapingIntro;

    protected override MeshAtlasAnimation CreatureMeshAnimator => meshAnimator;

    protected override void OnStart()
    {
        if (string.IsNullOrEmpty(brutalDieAnimation))
            brutalDieAnimation = dieAnimation;

        followTimer.Initialize(followUpdateInterval);
        cooldownTimer.Initialize(attackCooldown);
        player = Level.GetPlayer();
        movingLeft = UnityEngine.Random.value > 0.5 ? false : true;

        // Any state already set before OnStart runs is kept; otherwise the creature starts idle.
        if (state == State.none)
            SetState(State.idle);
    }

    private void Update()
    {
        // No timers advance while a cinematic plays or the creature is frozen.
        if (CinematicHud.IsOn)
            return;

        if (Frozen)
            return;

        // Once the player is dead, the creature stays idle and skips the ground and shading
        // updates as well.
        if (!player.Alive)
        {
            if (state != State.idle)
                SetState(State.idle);
            return;
        }

        // The hurt and dead states have no per-frame handler; hurt is left only through its
        // animation callback.
        if (state == State.idle)
            UpdateIdle();
        else if (state == State.follow)
            UpdateFollowing();
        else if (state == State.navigating)
            UpdateNavigating();
        else if (state is State.leaping or State.leapingIntro)
            UpdateLeaping();
        else if (state == State.attack)
            UpdateAttack();
        else if (state == State.move)
            UpdateMove();

        CheckGroundType();
        UpdateShading();
    }

    private void UpdateIdle()
    {
        // An undamaged idle creature ignores an invisible player; once damaged, it goes on to
        // CheckForPlayer, which still ignores invisibility only when alarmed.
        if (!damaged && player.IsInvisible())
            return;
        CheckForPlayer();
    }

    private void CheckForPlayer()
    {
        if (!Alarmed && player.IsInvisible())
            return;

        Vector3 dir = player.transform.position - transform.position;
        if (dir.magnitude > seekRange)
            return;

        // Casts two rays, one per layer. The player counts as seen only if its ray hits and no
        // wall is closer. Example: a wall at 4 units and the player at 6 means the player is not
        // seen.
        Physics.Raycast(transform.position + Vector3.up * 0.5f, dir.normalized, out RaycastHit playerHit, seekRange, (int)Defines.layers.player);
        Physics.Raycast(transform.position + Vector3.up * 0.5f, dir.normalized, out RaycastHit collHit, seekRange, (int)Defines.layers.solidCollision);
        if (collHit.collider == null || collHit.distance > playerHit.distance)
        {
            if (playerHit.collider)
            {
                if (!Alarmed)
                {
                    // The alarm sound plays only on the first detection.
                    SoundPlayer.PlaySound(audioSource, soundAlarm);
                    SetAlarmed(true);
                }
                FollowTarget(player);
            }
        }
    }

    private void UpdateNavigating()
    {
        if (leapCooldownTimer > 0)
            leapCooldownTimer -= Time.deltaTime;

        // The leap check runs every frame, before the slower path refresh.
        if (CanLeap())
        {
            Leap();
            return;
        }

        // The path is rebuilt only when followTimer ticks, once per followUpdateInterval.
        if (followTimer.Ticks())
        {
            if (targetCreature == null)
            {
                SetState(State.idle);
                return;
            }

            // Unlike the follow state, navigating accepts partial paths.
            if (!Agent_SetDestination(targetCreature.transform.position, onlyFullPath: false) && agent.pathStatus == NavMeshPathStatus.PathComplete)
            {
                SetState(State.idle);
            }
        }

        // The melee range is checked every frame, not only on timer ticks.
        if (TargetInRange(info.attackRangeMelee))
        {
            Agent_Stop();
            Attack();
            return;
        }
    }

    private void UpdateFollowing()
    {
        if (leapCooldownTimer > 0)
            leapCooldownTimer -= Time.deltaTime;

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

            bool set = false;
            // While the target is in sight within 10 units, the creature runs 3 units toward a
            // point halfway between forward and the right vector (or its opposite), switching
            // sides on each tick. With forward (0,0,1) and right (1,0,0), the lerp gives
            // (0.5,0,0.5), about 0.71 long, so the step is about 2.1 units diagonally.
            if (TargetInSight(10f))
            {
                // Strafing running
                Vector3 forward = TargetDirection;
                Vector3 right = GameUtil.RightVector(forward);
                Vector3 runVector = Vector3.zero;
                if (movingLeft)
                {
                    runVector = Vector3.Lerp(forward, right, 0.5f);
                }
                else
                {
                    runVector = Vector3.Lerp(forward, -right, 0.5f);
                }

                movingLeft = !movingLeft;

                set = Agent_SetDestination(transform.position + runVector * 3f, onlyFullPath: true);
                // If the strafe point has no full path, it heads straight for the target instead.
                if (!set)
                    set = Agent_SetDestination(targetCreature.transform.position, onlyFullPath: true);
            }
            else
            {
                set = Agent_SetDestination(targetCreature.transform.position, onlyFullPath: true);
            }

            // With no full path to either point, it gives up and goes idle.
            if (!set)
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

    private void UpdateLeaping()
    {
        // The preparation countdown ends by disabling the agent, so the flight can move the
        // transform directly.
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
            // On landing, FollowTarget re-enables pathing and picks follow or navigating, and the
            // strafe side is chosen again at random.
            leapingPath += Time.deltaTime * 2f;
            if (leapingPath >= 1f)
            {
                agent.enabled = true;
                FollowTarget(targetCreature);
                // Clamped so the curve is sampled exactly at its end point.
                leapingPath = 1f;
                leaping = false;
                movingLeft = UnityEngine.Random.value > 0.5 ? false : true;
            }

            if (leaping)
            {
                Vector3 vel = leapDirection * leapSpeed * Time.deltaTime;
                // These are short 0.25-unit probes ahead of the creature. Damage applies only when
                // the player is closer than any wall. Because any hit clears leaping, damage lands
                // at most once per leap.
                Physics.Raycast(transform.position + Vector3.up * 0.1f, leapDirection, out RaycastHit collHit, 0.25f, (int)Defines.layers.solidCollision);
                Physics.Raycast(transform.position + Vector3.up * 0.1f, leapDirection, out RaycastHit hit, 0.25f, (int)Defines.layers.player);

                if (hit.collider != null)
                {
                    if (collHit.collider == null || hit.distance < collHit.distance)
                        targetCreature.Damage(RangedDamage, transform, this);
                }

                if (hit.collider || collHit.collider)
                    leaping = false;

                if(leaping)
                    transform.position += vel;
            }

            // Only a visual height offset for the mesh; the creature's own transform stays on the
            // ground.
            meshAnimator.transform.localPosition = Vector3.up * leapCurve.Evaluate(leapingPath) * 0.25f;
        }
    }

    private void Leap()
    {
        SetState(State.leapingIntro);
        timerLeapPrepare = leapPrepareTime;
        leapingPath = 0f;
        // The direction is fixed when the leap starts, so later movement by the target does not
        // steer the flight.
        leapDirection = (targetCreature.transform.position - transform.position).normalized;
        // Because the cooldown only drains in follow and navigating, the whole leapCooldown
        // elapses after landing, not during the leap.
        leapCooldownTimer = leapCooldown;
        Agent_Stop();
    }

    private bool CanLeap()
    {
        if (leapCooldownTimer > 0f)
            return false;

        // The leap needs a distance strictly between 2 units and the ranged attack range. With a
        // range of 6, a target at 1.5 or 6 units is refused and one at 4 units qualifies.
        if (!TargetInRange(info.attackRangeRanged, 2f, 0f))
            return false;

        return TargetInSight(info.attackRangeRanged);
    }

    /// <summary>
    /// Both bounds are exclusive.
    /// </summary>
    private bool TargetInRange(float range, float minRange, float extraRange)
    {
        if (targetCreature == null)
            return false;
        float mag = (targetCreature.transform.position - transform.position).magnitude;
        return mag < (range + extraRange) && mag > minRange;
    }

    /// <summary>
    /// extraRange widens the reach; OnAttack and OnAttackEnd pass hitRangeOffset here.
    /// </summary>
    private bool TargetInRange(float range, float extraRange = 0f)
    {
        if (targetCreature == null)
            return false;
        return (targetCreature.transform.position - transform.position).magnitude < (range + extraRange);
    }

    private void UpdateAttack()
    {
        // Used while no attack animation is running: when the cooldown ticks, it either attacks
        // again or goes back to chasing.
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
    /// The return value is ignored, so an unreachable target still leaves the creature in the move
    /// state.
    /// </summary>
    public override void Command_MoveToPosition(Vector3 position)
    {
        SetState(State.move);
        Agent_SetDestination(position, onlyFullPath: true);
    }

    void UpdateMove()
    {
        // It goes idle near the destination, and meanwhile checks for the player on each
        // followTimer tick, which can switch it to following.
        if (agent.remainingDistance < 0.1f)
            SetState(State.idle);

        if(followTimer.Ticks())
            CheckForPlayer();
    }

    /// <summary>
    /// Freezing is refused mid-flight, while the agent is disabled.
    /// </summary>
    protected override bool CanFreeze => state is not State.leaping;

    protected override void OnFrozen(bool set)
    {
        // The agent is switched off while frozen so it stops moving.
        agent.enabled = !set;

        if (set)
        {
            meshAnimator.SetFrame(frozenFrame);
            meshAnimator.enabled = false;
        }
        else
        {
            meshAnimator.enabled = true;
            if (!Alive)
                return;

            // Resetting to none keeps SetState from returning early, so the agent resumes and the
            // animation restarts.
            state = State.none;
            // Only distance is checked here, with no line of sight.
            if (TargetInRange(seekRange))
                SetState(State.follow);
            else
                SetState(State.idle);
        }
    }

    public void SetPosition(Vector3 position)
    {
        transform.position = position;
    }

    protected override void OnDamaged(Vector3 direction, int healthTaken, int armorTaken, bool showEffects, Creature attacker)
    {
        damaged = true;

        // Clears any leftover height offset from a leap arc.
        if (meshAnimator)
            meshAnimator.transform.localPosition = Vector3.zero;

        SpawnFx_Damaged(direction, Vector3.zero, 1f);

        // Animation
        float stopChance = state == State.attack ? 0.1f : 0.3f;

        // No interruption while frozen, while leaping, or if no hurt animation is set.
        if (!Frozen && !LeapState && UnityEngine.Random.Range(0f, 1f) < stopChance && hurtAnimation != "")
        {
            SoundPlayer.PlaySound(audioSource, ref soundDamage, 1f, UnityEngine.Random.Range(0.9f, 1.1f));
            SetState(State.hurt);
        }
    }

    protected override void OnDeAlarmed()
    {
    }

    #region Animations & Sounds
    private void OnHurtEnd()
    {
        if (TargetInRange(info.attackRangeMelee))
            Attack();
        else
            SetState(State.follow);
    }
    #endregion

    #region Animation Events
    public void OnLeap()
    {
        SoundPlayer.PlaySound(audioSource, soundLeap, 1f);
    }

    public void OnAttack()
    {
        // hitRangeOffset lets the blow land slightly beyond the range that started it. With a
        // melee range of 1.5 and an offset of 0.1, targets closer than 1.6 are hit.
        if (TargetInRange(info.attackRangeMelee, hitRangeOffset))
        {
            var adjustedDamage = GameUtil.GetAdjustedDamage(MeleeDamage);
            targetCreature.Damage(adjustedDamage, transform.position, ElementalEffect.none, true, null, this);
        }
    }

    private void OnAttackEnd()
    {
        // Clearing this flag lets UpdateAttack's cooldown path run again.
        attacking = false;
        if (TargetInRange(info.attackRangeMelee, hitRangeOffset))
        {
            Attack();
        }
        else
        {
            SetState(State.follow);
        }
    }
    #endregion

    /// <summary>
    /// Set state to newState and start its animation
    /// </summary>
    /// <param name="newState"></param>
    private void SetState(State newState)
    {
        // Re-entering the current state does nothing, which is why Attack plays its animation
        // itself.
        if (state == newState)
            return;

        state = newState;

        if (state == State.idle)
        {
            Agent_Stop();
            meshAnimator.PlayAnimation(idleAnimation);
        }

        if (state == State.follow)
        {
            Agent_Resume();
            meshAnimator.PlayAnimation(walkAnimation);
            // Presetting the timer to 99% makes the first path refresh happen almost at once.
            followTimer.SetCurrentTimePercent(0.99f);
        }

        if (state == State.navigating)
        {
            Agent_Resume();
            meshAnimator.PlayAnimation(walkAnimation);
            followTimer.SetCurrentTimePercent(0.99f);
        }

        if (state == State.move)
        {
            Agent_Resume();
            meshAnimator.PlayAnimation(walkAnimation);
            followTimer.SetCurrentTimePercent(0.99f);
        }

        if (state == State.hurt)
        {
            Agent_Stop();
            meshAnimator.PlayAnimation(hurtAnimation, OnHurtEnd);
        }

        // The animator is held on a fixed frame during preparation; Leap has already stopped the
        // agent.
        if(state == State.leapingIntro)
        {
            meshAnimator.Stop();
            meshAnimator.SetFrame(8);
        }

        if(state == State.leaping)
        {
            SoundPlayer.PlaySound(audioSource, soundLeap, 1f, UnityEngine.Random.Range(0.9f, 1.1f));
            meshAnimator.PlayAnimation("leap");
        }
    }

    /// <summary>
    /// Called to start creature attacking.
    /// </summary>
    public void Attack()
    {
        // The animation is played outside SetState so that back-to-back attacks restart it even
        // though the state is already attack.
        SetState(State.attack);
        meshAnimator.PlayAnimation(attackAnimation, OnAttackEnd);
        SoundPlayer.PlaySound(audioSource, soundAttack, 1f);
        attacking = true;
    }

    /// <summary>
    /// Called by external logic to trigger creature to seek the player.
    /// </summary>
    public void FollowTarget(Creature creature)
    {
        targetCreature = creature;
        // The agent is re-enabled first because it is off after a leap.
        agent.enabled = true;

        if (agent && Agent_SetDestination(targetCreature.transform.position, false))
        {
            // A remaining distance of infinity or zero sends the creature to the navigating state,
            // which accepts partial paths; otherwise it randomizes its path and follows.
            if (agent.remainingDistance == Mathf.Infinity || agent.remainingDistance == 0f)
            {
                SetState(State.navigating);
                return;
            }

            RandomizePath(0.2f);
            SetState(State.follow);
        }
    }

    protected override void OnKilled()
    {
        SoundPlayer.PlaySound(audioSource, soundDie);
        SetState(State.dead);

        if (meshAnimator)
            meshAnimator.transform.localPosition = Vector3.zero;

        SpawnFx_Killed(Vector3.zero);
        meshAnimator.PlayAnimation(dieAnimation, OnDeathAnimationEnds);

        // The collider is turned off as soon as the death animation starts.
        creatureCollider.enabled = false;
    }

    /// <summary>
    /// Runs as the death animation's end callback and hides the shadow.
    /// </summary>
    void OnDeathAnimationEnds()
    {
        SoundPlayer.PlaySound(audioSource, soundHitGround);
        SpawnFx_OnDeathAnimation(Vector3.zero);
        if (shadow)
            shadow.gameObject.SetActive(false);
    }

    #region Saving
    protected override string SaveObject_AdditionalInfo()
    {
        // Float timers are multiplied by 100 and truncated to integers, so 1.237 is stored as
        // "123" and loads back as 1.23. The field order must match the indices read in
        // LoadObject_AdditionalInfo.
        string add = "=" + ((int)state).ToString()
            + "=" + (targetCreature != null ? targetCreature.UID : "x")
            + "=" + (attacking ? "1" : "0")
            + "=" + (damaged ? "1" : "0")
            + "=" + (movingLeft ? "1" : "0")
            + "=" + (leaping ? "1" : "0")
            + "=" + ((int)(followTimer.CurrentTime * 100f)).ToString()
            + "=" + ((int)(cooldownTimer.CurrentTime * 100f)).ToString()
            + "=" + ((int)(leapCooldownTimer * 100f)).ToString()
            + "=" + ((int)(timerLeapPrepare * 100f)).ToString()
            + "=" + ((int)(leapingPath * 100f)).ToString()
            + "=" + SaveGame.Vector3ToString(leapDirection, "*");

        return add + "=" + meshAnimator.SaveString;
    }

    protected override void LoadObject_AdditionalInfo(ref string[] val, int idx)
    {
        if (meshAnimator)
            meshAnimator.Stop();

        // SetState runs first, so the timers and animator values restored below overwrite what
        // entering the state set up.
        SetState((State)int.Parse(val[idx + 0]));
        // Any saved value other than "x" sets the target to Level.Player1; the stored UID itself
        // is not read.
        if (val[idx + 1] != "x")
            targetCreature = Level.Player1;
        if (state == State.follow)
        {
            if(targetCreature != null)
                FollowTarget(targetCreature);
        }
        attacking = val[idx + 2] == "1";
        damaged = val[idx + 3] == "1";
        movingLeft = val[idx + 4] == "1";
        leaping = val[idx + 5] == "1";
        followTimer.SetTime(int.Parse(val[idx + 6]) / 100f);
        cooldownTimer.SetTime(int.Parse(val[idx + 7]) / 100f);
        leapCooldownTimer = int.Parse(val[idx + 8]) / 100f;
        timerLeapPrepare = int.Parse(val[idx + 9]) / 100f;
        leapingPath = int.Parse(val[idx + 10]) / 100f;
        leapDirection = SaveGame.StringToVector3(val[idx + 11], "*");
        // The saved animator state replaces the animation that SetState just started.
        meshAnimator.LoadSaveString(val[idx + 12]);

        // Animation-end callbacks are not part of the animator's save string, so attack and hurt
        // callbacks are re-attached here to keep the chain going.
        if (state == State.attack && meshAnimator.Playing)
        {
            meshAnimator.SetOnAnimationEndCallback(OnAttackEnd);
        }

        if (state == State.hurt && meshAnimator.Playing)
        {
            meshAnimator.SetOnAnimationEndCallback(OnHurtEnd);
        }

        // A stored health of exactly -63 hides the mesh; other dead creatures are shown on the
        // last frame of their death animation.
        if (data.currentHealth == -63)
        {
            meshAnimator.Stop();
            mainMeshRenderer.gameObject.SetActive(false);
        }
        else if (!Alive)
        {
            if (!meshAnimator.Playing)
                meshAnimator.SetLastFrameFromAnimation(BrutallyKilled ? brutalDieAnimation : dieAnimation);
        }
    }
    #endregion

    /// <summary>
    /// The creature is immune only in flight; during leap preparation it can still be damaged.
    /// </summary>
    public override bool CanBeDamaged()
    {
        return state != State.leaping;
    }
}
