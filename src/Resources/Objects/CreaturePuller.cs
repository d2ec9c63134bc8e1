/*
 * Drives a melee enemy that chases the player, strikes in close range and, between strikes, throws
 * a line-and-hook "root" to drag a creature back to itself. Update runs a small state machine:
 * idle looks for the player, follow paths toward the target and may start a pull, attack loops
 * strikes, and pull and pullBack animate the line. Hurt, buff and dead have no per-frame logic and
 * leave their state only through animation-end callbacks or events. SetState is the single place
 * that switches animations, the agent and hook visibility. OnRootHit, when invoked, links the
 * trigger riding the hook tip to a caught creature that pullBack then reels in.
 */
using UnityEngine;
using System.Collections;
using static Game;

public class CreaturePuller : Creature
{
    #region Inspector

    [Header("Links")]
    [SerializeField] private MeshAtlasAnimation meshAnimator;
    [SerializeField] private LineRenderer lineRenderer;
    [SerializeField] private Transform hook;
    [SerializeField] private GameObject mushroomHat;

    [Header("Animations")]
    [SerializeField] private string idleAnimation;
    [SerializeField] private string walkAnimation;
    [SerializeField] private string attackAnimation;
    [SerializeField] private string hurtAnimation;
    [SerializeField] private string dieAnimation;
    [SerializeField] private string buffAnimation;
    [SerializeField] private string pullAnimation;

    [Header("Settings")]
    [SerializeField] private float seekRange = 10;
    [SerializeField] private float hitRangeOffset = 0.1f;
    [SerializeField] private float attackCooldown = 0.5f;
    [SerializeField] private RangeFloat pullDistance = new RangeFloat(3f, 7f);
    [SerializeField] private float pullInterval = 5;
    [SerializeField] private float pullSpeed = 3;
    [SerializeField] private string brutalAnimation = "";

    [SerializeField] private AudioClip soundAlarm;
    [SerializeField] private AudioClip soundDamage;
    [SerializeField] private AudioClip soundHitGround;
    [SerializeField] private AudioClip soundRootThrow;
    [SerializeField] private AudioClip soundRootPull;
    [SerializeField] private AudioClip soundRootHit;
    [Header("Sounds")]
    [SerializeField] private RangeFloat soundPitch = new RangeFloat(1, 1);

    #endregion

    #region Chaotic Void

    protected override MeshAtlasAnimation CreatureMeshAnimator => meshAnimator;

    /// <summary>
    /// none is used only as "not yet set". OnFrozen also resets to it, so the next SetState call is
    /// not skipped by its same-state check.
    /// </summary>
    private enum State { none = -1, idle, follow, attack, hurt, dead, buff, pull, pullBack }

    private State state = State.none;

    private IntervalTimer followTimer = new IntervalTimer();
    private IntervalTimer seekTimer = new IntervalTimer();
    private IntervalTimer cooldownTimer = new IntervalTimer();

    private Creature player;
    private bool attacking;
    private bool damaged;

    /// <summary>
    /// Seconds gathered toward pullInterval. It grows only in idle, follow and attack, so time
    /// spent pulling, hurt or buffing doesn't count toward the next throw.
    /// </summary>
    private float pullCooldown;
    /// <summary>
    /// Fraction of the line from the emitter to pullTarget, with 0 at the emitter and 1 at
    /// pullTarget. Pull raises it and pullBack lowers it. SetState does not reset it, so a throw
    /// starts from whatever value the last one left.
    /// </summary>
    private float pullPath;
    private Vector3 pullTarget;

    protected override void OnStart()
    {
        seekTimer.Initialize(1);
        followTimer.Initialize(0.5f);
        cooldownTimer.Initialize(attackCooldown);

        player = Level.GetPlayer(0);

        // Only enters idle if no state has been applied yet, so a state set earlier, for example
        // by loading, is kept.
        if (state == State.none)
            SetState(State.idle);
    }

    #endregion

    #region Main Methods

    private void Update()
    {
        if (Alive == false)
            return;

        if (CinematicHud.IsOn)
            return;

        if (Frozen)
            return;

        // Once the player is dead the creature settles into idle and skips all other logic,
        // including the pull cooldown.
        if (player && player.Alive == false)
        {
            if (state != State.idle)
                SetState(State.idle);

            return;
        }

        if (state == State.follow || state == State.idle || state == State.attack)
        {
            if (pullCooldown < pullInterval)
                pullCooldown += Time.deltaTime;
        }

        if (state == State.idle)
            UpdateIdle();
        else if (state == State.follow)
            UpdateFollowing();
        else if (state == State.attack)
            UpdateAttack();
        else if (state == State.pull || state == State.pullBack)
            UpdatePull();

        CheckGroundType();
        UpdateShading();
    }

    #endregion

    #region Update Methods

    private void UpdateIdle()
    {
        // A creature that has been damaged keeps searching even while the player is invisible.
        if (player && (!damaged && player.IsInvisible()))
            return;

        CheckForPlayer();
    }

    private void CheckForPlayer()
    {
        if (!Alarmed && player.IsInvisible())
            return;

        var target = player.LocalTransform.position - LocalTransform.position;

        if (target.magnitude > seekRange)
            return;

        var enemyRayHit = new RaycastHit();
        // Both rays start half a unit above the feet. The player counts as seen only if no wall
        // was hit or the wall lies beyond the player hit.
        Physics.Raycast(LocalTransform.position + Vector3.up * 0.5f, target.normalized, out enemyRayHit, seekRange, (int)Defines.layers.player);

        var wallRayHit = new RaycastHit();
        Physics.Raycast(LocalTransform.position + Vector3.up * 0.5f, target.normalized, out wallRayHit, seekRange, (int)Defines.layers.wall);

        if (wallRayHit.collider == null || wallRayHit.distance > enemyRayHit.distance)
        {
            if (enemyRayHit.collider)
            {
                // The alarm sound plays only on the first sighting. Later sightings while alarmed
                // just re-target.
                if (!Alarmed)
                {
                    SoundPlayer.PlaySound(audioSource, soundAlarm, 1, soundPitch.Random);
                    SetAlarmed(true);
                }

                FollowTarget(player);
            }
        }
    }

    private void UpdateFollowing()
    {
        // Re-paths on the follow timer, not every frame. Losing the target or failing to path
        // drops back to idle.
        if (followTimer.Ticks())
        {
            if (targetCreature == null)
            {
                SetState(State.idle);
                return;
            }

            if (!Agent_SetDestination(targetCreature.LocalTransform.position, true))
            {
                SetState(State.idle);
                return;
            }

            RandomizePath(0.2f);
        }

        // A throw needs a full cooldown and a distance inside pullDistance, 3 to 7 units by
        // default. The cooldown restarts as soon as the throw begins.
        if (targetCreature && pullCooldown >= pullInterval)
        {
            var targetDistance = DistanceToTargetCreature;

            if (pullDistance.InRange(targetDistance))
            {
                SetState(State.pull);
                pullCooldown = 0;
            }
        }

        // This check still runs after a pull has just been chosen, so a target within melee range
        // turns the pull straight into an attack.
        if (TargetInCreatureRange())
        {
            Agent_Stop();
            Attack();
        }
    }

    private bool TargetInCreatureRange(float extraRange = 0)
    {
        if (targetCreature == null)
            return false;

        // Strict comparison. With attackRangeMelee 1 and no extra range, a target exactly 1 unit
        // away is out of range.
        return (targetCreature.LocalTransform.position - LocalTransform.position).magnitude < info.attackRangeMelee + extraRange;
    }

    private void UpdatePull()
    {
        // Keeps the hit trigger on the tip of the line so OnRootHit fires where the hook currently
        // is.
        if (trigger)
            trigger.transform.position = lineRenderer.GetPosition(1);

        if (state == State.pull)
        {
            var speed = pullSpeed;
            // Converts world speed into path fraction per second. With pullSpeed 3 and pullTarget
            // 6 units away, pullPath grows 0.5 per second, so a full throw takes 2 seconds.
            var dSpeed = speed / (transform.position - pullTarget).magnitude;

            pullPath += Time.deltaTime * dSpeed;

            if (pullPath >= 1)
            {
                SetState(State.pullBack);
                return;
            }

            lineRenderer.SetPosition(0, lineRenderer.transform.position);
            lineRenderer.SetPosition(1, lineRenderer.transform.position + (pullTarget - lineRenderer.transform.position) * pullPath);
            hook.transform.position = lineRenderer.GetPosition(1);
        }
        else
        {
            var speed = pullSpeed;
            var dSpeed = speed / (transform.position - pullTarget).magnitude;

            // Reeling in is 1.5 times faster than throwing, or 1.05 times with a caught creature.
            // In the example above that gives 0.75 or 0.525 per second.
            dSpeed *= 1.5f;

            if (rootedTarget)
                dSpeed *= 0.7f;

            pullPath -= Time.deltaTime * dSpeed;
            lineRenderer.SetPosition(0, lineRenderer.transform.position);
            lineRenderer.SetPosition(1, lineRenderer.transform.position + (pullTarget - lineRenderer.transform.position) * pullPath);
            hook.transform.position = lineRenderer.GetPosition(1);

            // The half-unit drop cancels the upward offset added to pullTarget, so the dragged
            // creature stays near its own height.
            if (rootedTarget)
                rootedTarget.transform.position = lineRenderer.GetPosition(1) + Vector3.down * 0.5f;

            // Ends when the tip is almost home, or when the caught creature is within 0.4 units of
            // this one, whichever comes first.
            if (pullPath < 0.05 || (rootedTarget != null && (rootedTarget.transform.position - transform.position).magnitude < 0.4f))
            {
                if (rootedTarget)
                {
                    // The player is only dragged, not hit here. Any caught creature is followed by
                    // a normal attack.
                    if(rootedTarget != player)
                        rootedTarget.Damage(info.meleeDamage, transform.position, ElementalEffect.none, true, null, this);

                    Attack();
                }
                else
                {
                    SetState(State.idle);
                }

                ClearRootedTarget();
            }
        }
    }

    /// <summary>
    /// Gives a caught creature its systems back and hides the hook, line and trigger. It is called
    /// on every way out of a pull: reel-in done, hurt and death.
    /// </summary>
    private void ClearRootedTarget()
    {
        if (rootedTarget)
            rootedTarget.EnableSystems(true);

        rootedTarget = null;

        hook.gameObject.SetActive(false);
        lineRenderer.gameObject.SetActive(false);
        trigger.gameObject.SetActive(false);
    }

    /// <summary>
    /// Attacking is set by Attack and cleared by OnAttackEnd. Between swings the cooldown timer
    /// must also tick before the next range check.
    /// </summary>
    private void UpdateAttack()
    {
        if (attacking)
            return;

        if (!cooldownTimer.Ticks())
            return;

        if (TargetInCreatureRange())
            Attack();
        else
            SetState(State.follow);
    }

    protected override void OnLateUpdate()
    {
        if(LocalTransform.position.y < 0.05f || LocalTransform.position.y > 0.05f)
            SetPosition(LocalTransform.position);
    }

    public void SetPosition(Vector3 position)
    {
        LocalTransform.position = position;
    }

    #endregion

    #region Events

    protected override void OnDamaged(Vector3 direction, int healthTaken, int armorTaken, bool showEffects, Creature attacker)
    {
        damaged = true;
        // Hurt interrupts 30% of the time normally and 10% mid-attack. It never does so when
        // frozen or when no hurt animation is set, and any caught creature is released.
        var chanceToHurt = state == State.attack ? 0.1f : 0.3f;

        if (!Frozen && UnityEngine.Random.Range(0f, 1f) < chanceToHurt && hurtAnimation != "")
        {
            SoundPlayer.PlaySound(audioSource, soundDamage, 1, soundPitch.Random);
            ClearRootedTarget();
            SetState(State.hurt);
        }

        SpawnFx_Damaged(direction, Vector3.zero, 1f);
    }

    private void OnHurtEnd()
    {
        if (TargetInCreatureRange())
            Attack();
        else
            SetState(State.follow);
    }

    public void OnWeaponSwing()
    {
        SoundPlayer.PlaySound(audioSource, ref SoundPlayer.SoundBank.weaponSwing, 1f);
    }

    public void OnAttack()
    {
        // The hit uses the base range check with hitRangeOffset as slack, so a target that stepped
        // slightly back after the swing began is still struck.
        if (TargetInRange(info.attackRangeMelee + hitRangeOffset))
        {
            var damage = GameUtil.GetAdjustedDamage(MeleeDamage);
            targetCreature.Damage(damage, LocalTransform.position, ElementalEffect.none, true, null, this);
        }
    }

    private void OnAttackEnd()
    {
        attacking = false;

        if (TargetInRange(info.attackRangeMelee + hitRangeOffset))
            Attack();
        else
            SetState(State.follow);
    }

    #endregion

    #region Setters

    private void SetState(State newState)
    {
        // Re-entering the current state does nothing. Attack therefore replays its animation
        // itself instead of relying on this method.
        if (state == newState)
            return;

        state = newState;

        // The hook and line are shown only while pulling or reeling in, and hidden on every other
        // switch.
        lineRenderer.gameObject.SetActive(state == State.pull || state == State.pullBack);
        hook.gameObject.SetActive(state == State.pull || state == State.pullBack);

        if (state == State.idle)
        {
            Agent_Stop();
            meshAnimator.PlayAnimation(idleAnimation);
        }

        if (state == State.follow)
        {
            Agent_Resume();
            meshAnimator.PlayAnimation(walkAnimation);
            // Starts the follow timer near the end of its interval so the first path refresh comes
            // right after entering follow.
            followTimer.SetCurrentTimePercent(0.99f);
        }

        if (state == State.hurt)
        {
            Agent_Stop();
            meshAnimator.PlayAnimation(hurtAnimation, () => { OnHurtEnd(); });
        }

        if (state == State.buff)
        {
            Agent_Stop();
            meshAnimator.PlayAnimation(buffAnimation);
        }

        if (state == State.pull)
        {
            Agent_Stop();
            lineRenderer.SetPosition(0, lineRenderer.transform.position);
            var toTarget = targetCreature.transform.position - transform.position;
            // Aims past the target by 75% of the distance to it, plus half a unit up. With a
            // target 4 units away, pullTarget lies about 7 units out, so the hook passes the
            // target at roughly 4/7 of the path.
            pullTarget = targetCreature.transform.position + Vector3.up * 0.5f + toTarget * 0.75f;
            trigger.gameObject.SetActive(true);

            SoundPlayer.PlaySound(audioSource, soundRootThrow);
            // The throw shows a fixed frame instead of a playing animation. pullBack switches to
            // the next frame.
            meshAnimator.Stop();
            meshAnimator.SetFrame(29);
        }

        if (state == State.pullBack)
        {
            SoundPlayer.PlaySound(audioSource, soundRootPull);
            meshAnimator.SetFrame(30);
        }
    }

    #endregion

    #region Interactions

    public void Attack()
    {
        SetState(State.attack);
        meshAnimator.PlayAnimation(attackAnimation, () => { OnAttackEnd(); });
        // Set after the animation starts so UpdateAttack waits for OnAttackEnd before checking
        // range again.
        attacking = true;
    }

    public void FollowTarget(Creature creature)
    {
        targetCreature = creature;

        // The target is stored even when no agent exists or pathing fails. In that case the state
        // stays as it was.
        if (agent && Agent_SetDestination(targetCreature.LocalTransform.position, true))
        {
            RandomizePath(0.2f);
            SetState(State.follow);
        }
    }

    protected override void OnBrutallyKilled()
    {
        meshAnimator.PlayAnimation(brutalAnimation, null);

        if (CanSpawnSpillFx)
            StartCoroutine(SpawnDieGroundFxWithDelay(0.35f));

        if (shadow)
            shadow.gameObject.SetActive(false);
    }

    public void OnBuff()
    {
    }

    public void OnBuffEnd()
    {
        SetState(State.idle);
    }

    private IEnumerator SpawnDieGroundFxWithDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (GameSettings.GoreAmount > 0 && CanSpawnSpillFx && GameUtil.Gore_SpawnSpill_Roll())
            Instantiate(info.fxSpill, LocalTransform.position, Quaternion.identity);
    }

    protected override void OnKilled()
    {
        Agent_Stop();

        ClearRootedTarget();

        SoundPlayer.PlaySound(audioSource, soundDie, 1, soundPitch.Random);
        SetState(State.dead);
        SpawnFx_Killed(Vector3.zero);

        meshAnimator.PlayAnimation(dieAnimation, () => { OnDeathAnimationEnds(); });
        creatureCollider.enabled = false;
        Instantiate(mushroomHat, transform.position + Vector3.up * 0.45f + TargetDirection * 0.05f, Quaternion.identity).GetComponent<MushroomHat>().Spawn();
        // Disabling the component stops Update, so nothing runs after death except animation
        // callbacks and coroutines.
        enabled = false;
    }

    private void OnDeathAnimationEnds()
    {
        SoundPlayer.PlaySound(audioSource, soundHitGround);
        SpawnFx_OnDeathAnimation(Vector3.zero);
    }

    protected override void OnDeAlarmed()
    {
        if (Alive)
            SetState(State.idle);
    }

    #endregion

    #region Save & Load

    protected override string SaveObject_AdditionalInfo()
    {
        // Writes eight "="-separated fields in the order LoadObject_AdditionalInfo reads them.
        // Timers are stored in hundredths and truncated, so 0.376 seconds is saved as 37 and
        // loaded as 0.37.
        return string.Concat("=" + (int)state +
                             "=" + (targetCreature ? targetCreature.UID : "x") +
                             "=" + (attacking ? "1" : "0") +
                             "=" + (damaged ? "1" : "0") +
                             "=" + (int)(followTimer.CurrentTime * 100) +
                             "=" + (int)(seekTimer.CurrentTime * 100) +
                             "=" + (int)(cooldownTimer.CurrentTime * 100),
                             "=", meshAnimator.SaveString);
    }

    protected override void LoadObject_AdditionalInfo(ref string[] val, int idx)
    {
        // Stopped first so SetState's animation call and the saved animator string below decide
        // what is playing.
        if (meshAnimator)
            meshAnimator.Stop();

        if (val[idx + 1] != "x")
            targetCreature = Level.Player1;

        // Applied before the timers and the animator string are restored, so those values
        // overwrite whatever SetState and FollowTarget set.
        SetState((State)int.Parse(val[idx + 0]));

        if (state == State.follow && targetCreature)
            FollowTarget(targetCreature);

        attacking = (val[idx + 2] == "1");
        damaged = (val[idx + 3] == "1");
        followTimer.SetTime(int.Parse(val[idx + 4]) / 100f);
        seekTimer.SetTime(int.Parse(val[idx + 5]) / 100f);
        cooldownTimer.SetTime(int.Parse(val[idx + 6]) / 100f);
        meshAnimator.LoadSaveString(val[idx + 7]);

        // Animation-end callbacks are not part of the save string. They are reattached here so an
        // attack or hurt in progress still finishes into the right state.
        if (state == State.attack && meshAnimator.Playing)
            meshAnimator.SetOnAnimationEndCallback(OnAttackEnd);

        if (state == State.hurt && meshAnimator.Playing)
            meshAnimator.SetOnAnimationEndCallback(OnHurtEnd);

        if (!Alive)
            enabled = false;

        if (BrutallyKilled)
        {
            meshAnimator.Stop();
            mainMeshRenderer.gameObject.SetActive(false);
        }
        else if (Alive == false && !meshAnimator.Playing)
        {
            meshAnimator.Stop();
            meshAnimator.SetLastFrameFromAnimation(BrutallyKilled ? brutalAnimation : dieAnimation);
        }
    }

    #endregion

    #region Freeze

    protected override void OnFrozen(bool set)
    {
        agent.enabled = !set;

        if (set)
        {
            meshAnimator.SetFrame(frozenFrame);
            meshAnimator.enabled = false;
        }
        else
        {
            meshAnimator.enabled = true;

            if (Alive == false)
                return;

            // Cleared so the SetState below always reapplies animation and agent settings, even if
            // the state is unchanged.
            state = State.none;

            if (TargetInRange(seekRange))
                SetState(State.follow);
            else
                SetState(State.idle);
        }
    }

    #endregion

    #region Puller

    [SerializeField] private Trigger trigger;

    private Creature rootedTarget;

    public void OnRootHit()
    {
        // Only one creature can be caught per throw. Later hits are ignored until
        // ClearRootedTarget runs.
        if (rootedTarget)
            return;

        var detected = trigger.GetFirstDetected(gameObject);

        var rootHit = detected.GetComponent<Creature>();

        // The Creature may sit on the detected object or on its parent.
        if (rootHit == null)
            rootHit = detected.transform.parent.GetComponent<Creature>();

        if (rootHit)
        {
            // The caught creature's own systems are turned off while it is dragged.
            // ClearRootedTarget turns them back on.
            rootHit.EnableSystems(false);
            SetState(State.pullBack);
            trigger.gameObject.SetActive(false);
            rootedTarget = rootHit;
            SoundPlayer.PlaySoundOnPosition(soundRootHit, lineRenderer.GetPosition(1), 0.75f, UnityEngine.Random.Range(0.9f, 1.1f), 2f);
        }

        // Detections are cleared whether or not a creature was found.
        trigger.ClearDetected();
    }

    #endregion
}
