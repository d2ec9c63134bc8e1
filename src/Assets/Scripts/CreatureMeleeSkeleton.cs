/*
 * Drives a melee skeleton enemy as a state machine whose current State picks which Update routine
 * runs each frame. Idle and move states look for the player by distance and raycasts, follow
 * steers the nav agent toward the target, and attack loops animation-driven swings gated by a
 * cooldown. Animation-end callbacks (attack, hurt, death, rise) move the machine between states. A
 * killed skeleton may fake its death and rise again once, either after a five-second timer or when
 * the player enters its trigger. All runtime fields are written to and read back from a
 * '='-separated save string in a fixed order.
 */
using static Game;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class CreatureMeleeSkeleton : Creature
{
    [Header("Links")]
    [SerializeField] MeshAtlasAnimation meshAnimator;
    [SerializeField] Transform trigger;

    [Header("Settings")]
    [SerializeField] float seekRange = 10f;
    [SerializeField] float hitRangeOffset = 0.1f;
    [SerializeField] float attackCooldown = 0.5f;
    [SerializeField] float fakeChance = 0.2f;
    [SerializeField] string brutalAnimation = "";

    [Header("Animations")]
    [SerializeField] string idleAnimation = default;
    [SerializeField] string walkAnimation = default;
    [SerializeField] string attackAnimation = default;
    [SerializeField] string hurtAnimation = default;
    [SerializeField] string dieAnimation = default;
    [SerializeField] string riseAnimation = default;

    [Header("Sounds")]
    [SerializeField] RangeFloat soundPitch = new RangeFloat(1f, 1f);
    [SerializeField] AudioClip soundAlarm;
    [SerializeField] AudioClip soundDamage;
    [SerializeField] AudioClip soundHitGround;
    [SerializeField] AudioClip soundConstruct;

    [Header("Settings")]
    [SerializeField] bool startFaking = false;

    protected override MeshAtlasAnimation CreatureMeshAnimator { get { return meshAnimator; } }

    /// <summary>
    /// Stun is refused while frozen, dead, or lying in the faking pose.
    /// </summary>
    protected override bool CanBeStunned { get { return Frozen == false && Alive && state != State.faking; } }

    private bool Stunned { get { return state == State.stunned; } }


    private Creature player = null;

    private State state = State.none;

    private bool attacking = false;
    private bool damaged = false;
    /// <summary>
    /// Only moves forward: 0 becomes 1 or 2 in OnKilled, 1 becomes 2 after rising, so a skeleton
    /// can fake death at most once.
    /// </summary>
    private int fakeDeathState = 0; // 0 = not fake dead, 1 = fake dead but need to rise, 2 = risen or really dead
    private float fakeDeathTimer = 0f;

    private IntervalTimer followTimer = new IntervalTimer();
    private IntervalTimer seekTimer = new IntervalTimer();
    private IntervalTimer cooldownTimer = new IntervalTimer();

    private float stunTimer = 0f;


    /// <summary>
    /// Skipped when restoring from a save, where LoadObject_AdditionalInfo sets the timers, state
    /// and player instead.
    /// </summary>
    protected override void OnStart()
    {
        if (Loaded == false)
        {
            seekTimer.Initialize(1f);
            followTimer.Initialize(0.5f);
            cooldownTimer.Initialize(attackCooldown);
            player = Level.GetPlayer(0);
            SetState(startFaking ? State.faking : State.idle);
        }
    }

    private void Update()
    {
        if (CinematicHud.IsOn) return;
        if (Frozen) return;

        // While stunned the rest of Update is skipped; when the 3 second stunTimer runs out the
        // skeleton goes idle and carries on with the idle logic in the same frame.
        if (state == State.stunned)
        {
            stunTimer -= Time.deltaTime;
            if (stunTimer <= 0f)
            {
                stunFx.gameObject.SetActive(false);
                SetState(State.idle);
            }
            else
            {
                return;
            }
        }

        // rise up after being dead
        if (!Alive && fakeDeathState == 1)
        {
            fakeDeathTimer += Time.deltaTime;
            if (fakeDeathTimer >= 5f)
            {
                // state is assigned directly rather than through SetState, so the faking setup
                // (trigger, colliders, frame) is skipped and ForceRise's faking check passes.
                // fakeDeathState is set to 2 only after ForceRise, so SetState(rising) still sees
                // 1 and plays "rise-fake". Health comes back at half, e.g. maxHealth 30 gives 15.
                state = State.faking;
                data.currentHealth = info.maxHealth / 2;
                ForceRise();
                fakeDeathState = 2;
                fakeDeathTimer = 0f;
            }
        }

        // Once the player is dead the skeleton drops to idle and stops all AI.
        if (Alive && player && player.Alive == false)
        {
            if (state != State.idle)
            {
                SetState(State.idle);
            }
            return;
        }

        if (state == State.idle) { UpdateIdle(); }
        else if (state == State.follow) { UpdateFollowing(); }
        else if (state == State.attack) { UpdateAttack(); }
        else if (state == State.move) { UpdateMove(); }

        // check what type of ground we touch
        CheckGroundType();
        UpdateShading();
    }

    private void UpdateIdle()
    {
        // An invisible player is ignored while idle unless the skeleton has already taken damage.
        if (player && damaged == false && player.IsInvisible())
        {
            return;
        }

        CheckForPlayer();
    }

    private void CheckForPlayer()
    {
        if (!Alarmed && player.IsInvisible())
        {
            return;
        }

        Vector3 direction = (player.transform.position - transform.position);
        if (direction.magnitude > seekRange)
        {
            return;
        }

        // Both rays start half a unit above the feet. The player counts as seen when no wall is
        // hit, or the wall hit is farther than the player hit, e.g. a wall at 6 and the player at
        // 4.
        Physics.Raycast(transform.position + Vector3.up * 0.5f, direction.normalized, out RaycastHit info, seekRange, (int)Defines.layers.player);
        Physics.Raycast(transform.position + Vector3.up * 0.5f, direction.normalized, out RaycastHit info2, seekRange, (int)Defines.layers.wall);
        if (info2.collider == null || info2.distance > info.distance)
        {
            if (info.collider)
            {
                if (!Alarmed)
                {
                    SoundPlayer.PlaySound(audioSource, soundAlarm, 1f, soundPitch.Random);
                    SetAlarmed(true);
                }
                FollowTarget(player);
            }
        }
    }

    /// <summary>
    /// The path is refreshed only when followTimer ticks, but the range check and attack run every
    /// frame.
    /// </summary>
    private void UpdateFollowing()
    {
        if (followTimer.Ticks())
        {
            if (targetCreature == null)
            {
                SetState(State.idle);
                return;
            }

            if (Agent_SetDestination(targetCreature.transform.position) == false)
            {
                SetState(State.idle);
                return;
            }

            RandomizePath(0.2f);
        }

        if (TargetInCreatureRange())
        {
            agent.isStopped = true;
            Attack();
        }
    }

    /// <summary>
    /// Strict distance test against the melee range plus an optional margin, e.g. range 1.5 and
    /// target 1.4 away gives true; no target gives false.
    /// </summary>
    private bool TargetInCreatureRange(float extraRange = 0f)
    {
        if (targetCreature == null)
        {
            return false;
        }
        return (
            (targetCreature.transform.position - transform.position).magnitude <
            info.attackRangeMelee + extraRange
        );
    }

    /// <summary>
    /// Stays in attack while a swing plays; once it has finished and the cooldown ticks, it swings
    /// again if the target is still close or goes back to follow.
    /// </summary>
    private void UpdateAttack()
    {
        if (!attacking && cooldownTimer.Ticks())
        {
            if (TargetInCreatureRange())
            {
                Attack();
            }
            else
            {
                SetState(State.follow);
            }
        }
    }

    private void UpdateMove()
    {
        // Arrival is when the agent has under 0.1 units of path left; the player check still runs
        // on the follow timer so a moving skeleton can notice the player.
        if (agent.remainingDistance < 0.1f)
        {
            SetState(State.idle);
        }
        if (followTimer.Ticks())
        {
            CheckForPlayer();
        }
    }

    protected override void OnLateUpdate()
    {
        if (transform.position.y < 0.05f || transform.position.y > 0.05f)
        {
            SetPosition(transform.position);
        }
    }

    public void SetPosition(Vector3 position)
    {
        transform.position = position;
    }


    protected override void OnDamaged(Vector3 direction, int healthTaken, int armorTaken, bool showEffects, Creature attacker)
    {
        // Play Damage Animation & Sound
        damaged = true;
        // A stagger is less likely mid-attack: 10 percent instead of 30, and never while frozen,
        // stunned or without a hurt animation.
        float hurtChance = state == State.attack ? 0.1f : 0.3f;
        if (!Frozen && !Stunned && Random.Range(0f, 1f) < hurtChance && hurtAnimation != "")
        {
            SoundPlayer.PlaySound(audioSource, soundDamage, 1f, soundPitch.Random);
            SetState(State.hurt);
        }

        // Spawn FX
        SpawnFx_Damaged(direction, Vector3.zero);
    }

    /// <summary>
    /// Runs when the hurt animation finishes: resume attacking if still in melee range, otherwise
    /// chase.
    /// </summary>
    private void OnHurtEnd()
    {
        if (TargetInCreatureRange())
        {
            Attack();
        }
        else
        {
            SetState(State.follow);
        }
    }

    public void OnWeaponSwing()
    {
        // Play Attack Sound
        SoundPlayer.PlaySound(audioSource, ref SoundPlayer.SoundBank.weaponSwing, 1f);
    }

    // called by the animation
    public void OnAttack()
    {
        // Hit End
        if (TargetInRange(info.attackRangeMelee + hitRangeOffset))
        {
            int adjustedDamage = GameUtil.GetAdjustedDamage(MeleeDamage);
            targetCreature.Damage(adjustedDamage, transform.position, ElementalEffect.none, true, null, this);
        }
    }

    private void OnAttackEnd()
    {
        // attacking must be cleared first so UpdateAttack can start the next swing. Staying in
        // range sets attack again, which SetState ignores as unchanged, so the next swing waits
        // for cooldownTimer.
        attacking = false;

        if (TargetInRange(info.attackRangeMelee + hitRangeOffset))
        {
            SetState(State.attack);
        }
        else
        {
            SetState(State.follow);
        }
    }


    /// <summary>
    /// Setting the current state again does nothing, so animations are not restarted; OnFrozen
    /// relies on this by clearing state to none first.
    /// </summary>
    private void SetState(State newState)
    {
        if (state == newState)
        {
            return;
        }
        state = newState;

        // Faking shows the first frame of the rise animation as a corpse pose, disables both
        // colliders and the agent, and enables the trigger used by OnPlayerEnter.
        if (state == State.faking)
        {
            trigger.gameObject.SetActive(true);

            meshAnimator.Stop();
            meshAnimator.SetFrame(meshAnimator.FindAnimation(riseAnimation).startFrame);

            creatureCollider.enabled = false;
            creatureSolidCollider.enabled = false;

            Agent_Stop();
        }

        if (state == State.rising)
        {
            meshAnimator.PlayAnimation(fakeDeathState == 1 ? "rise-fake" : riseAnimation);
            trigger.gameObject.SetActive(false);
            SoundPlayer.PlaySound(audioSource, soundConstruct, 1f, 1f);

            Agent_Resume();
        }

        if (state == State.move)
        {
            Agent_Resume();
            meshAnimator.PlayAnimation(walkAnimation); // when moving to position
            // Sets followTimer to 99 percent of its interval so the path is refreshed soon after
            // entering the state.
            followTimer.SetCurrentTimePercent(0.99f);
        }

        if (state == State.idle)
        {
            Agent_Stop();
            meshAnimator.PlayAnimation(idleAnimation);
        }

        if (state == State.follow)
        {
            Agent_Resume();
            meshAnimator.PlayAnimation(walkAnimation);
            followTimer.SetCurrentTimePercent(0.99f);
        }

        if (state == State.hurt)
        {
            agent.isStopped = true;
            meshAnimator.PlayAnimation(hurtAnimation, () => { OnHurtEnd(); });
        }

        if (state == State.stunned)
        {
            stunTimer = 3f;
            Agent_Stop();
            meshAnimator.PlayAnimation("stun");
        }
    }

    public void Attack()
    {
        // The state is set before the animation so the end callback is attached to the attack
        // animation; attacking is true until OnAttackEnd.
        SetState(State.attack);
        meshAnimator.PlayAnimation(attackAnimation, () => { OnAttackEnd(); });
        attacking = true;
    }

    public void FollowTarget(Creature creature)
    {
        targetCreature = creature;

        // The skeleton only switches to follow if the agent exists and a destination could be set;
        // otherwise its state is left as it was.
        if (agent && Agent_SetDestination(targetCreature.transform.position))
        {
            RandomizePath(0.2f);
            SetState(State.follow);
        }
    }


    protected override void OnBrutallyKilled()
    {
        meshAnimator.Stop();
        meshAnimator.enabled = false;
        mainMeshRenderer.gameObject.SetActive(false);
        // A brutal kill counts as a real death, so the skeleton cannot rise.
        fakeDeathState = 2;

        if (shadow)
        {
            shadow.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// True while no real death has been decided (0 or 1).
    /// </summary>
    protected override bool FakeDeath { get { return fakeDeathState < 2; } }

    private IEnumerator SpawnDieGroundFxWithDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (GameSettings.GoreAmount > 0 && CanSpawnSpillFx && GameUtil.Gore_SpawnSpill_Roll())
        {
            Instantiate(info.fxSpill, transform.position, Quaternion.identity);
        }
    }

    protected override void OnKilled()
    {
        // Play Die Animation & Sound
        SoundPlayer.PlaySound(audioSource, soundDie, 1f, soundPitch.Random);
        SetState(State.dead);

        // Spawn FX
        SpawnFx_Killed(Vector3.zero);

        // scenerios: fake death, real death, shatter and real death, shatter and fake death 
        if (fakeDeathState == 0 && Random.value <= fakeChance)
        {
            fakeDeathState = 1;
        }
        else
        {
            fakeDeathState = 2;
        }

        if (shattered)
        {
            fakeDeathState = 2;
        }

        meshAnimator.PlayAnimation(fakeDeathState == 1 ? "die-fake" : dieAnimation, () => { OnDeathAnimationEnds(); });
        creatureCollider.enabled = false;
    }

    protected override void OnDeAlarmed()
    {
        if (Alive)
        {
            SetState(State.idle);
        }
    }

    private void OnDeathAnimationEnds()
    {
        SoundPlayer.PlaySound(audioSource, soundHitGround);
        SpawnFx_OnDeathAnimation(Vector3.zero);
    }

    protected override string SaveObject_AdditionalInfo()
    {
        // The field order here must match the indices read in LoadObject_AdditionalInfo. Timers
        // are stored as whole hundredths, e.g. 0.537 seconds becomes 53.
        return "=" + ((int)state).ToString() + "=" +
            (targetCreature ? targetCreature.UID : "x") + "=" +
            (attacking ? "1" : "0") + "=" +
            (damaged ? "1" : "0") + "=" +
            ((int)(followTimer.CurrentTime * 100f)).ToString() + "=" +
            ((int)(seekTimer.CurrentTime * 100f)).ToString() + "=" +
            ((int)(cooldownTimer.CurrentTime * 100f)).ToString() + "=" +
            (fakeDeathState).ToString() + "=" +
            ((int)(fakeDeathTimer * 100f)).ToString() + "=" +
            meshAnimator.SaveString;
    }

    protected override void LoadObject_AdditionalInfo(ref string[] val, int idx)
    {
        if (meshAnimator) { meshAnimator.Stop(); }

        // val[idx] holds the state; any saved target other than "x" is restored as Level.Player1.
        SetState((State)int.Parse(val[idx]));
        if (val[idx + 1] != "x") { targetCreature = Level.Player1; }

        if (state == State.follow && targetCreature)
        {
            FollowTarget(targetCreature);
        }

        attacking = val[idx + 2] == "1";
        damaged = val[idx + 3] == "1";
        followTimer.SetTime(int.Parse(val[idx + 4]) / 100f);
        seekTimer.SetTime(int.Parse(val[idx + 5]) / 100f);
        cooldownTimer.SetTime(int.Parse(val[idx + 6]) / 100f);
        fakeDeathState = int.Parse(val[idx + 7]);
        fakeDeathTimer = int.Parse(val[idx + 8]) / 100f;

        meshAnimator.LoadSaveString(val[idx + 9]);
        // Animation end callbacks are not part of the save string, so the attack and hurt
        // callbacks are attached again while those animations are still playing.
        if (state == State.attack && meshAnimator.Playing)
        {
            meshAnimator.SetOnAnimationEndCallback(OnAttackEnd);
        }

        if (state == State.hurt && meshAnimator.Playing)
        {
            meshAnimator.SetOnAnimationEndCallback(OnHurtEnd);
        }

        player = Level.GetPlayer(0);

        if (data.currentHealth == -63)
        {
            meshAnimator.Stop();
            mainMeshRenderer.gameObject.SetActive(false);
        }
        else if (Alive == false && !meshAnimator.Playing)
        {
            if (fakeDeathState == 1)
            {
                meshAnimator.SetLastFrameFromAnimation("die-fake");
            }
            else
            {
                meshAnimator.SetLastFrameFromAnimation(BrutallyKilled ? brutalAnimation : dieAnimation);
            }
        }
    }

    /// <summary>
    /// Only a faking skeleton can be made to rise.
    /// </summary>
    internal override void ForceRise()
    {
        if (state != State.faking)
        {
            return;
        }

        SetState(State.rising);
    }


    // Smart Object

    public void OnPlayerEnter()
    {
        // With riseByTriggerOnly set, walking into the trigger does not wake the skeleton.
        if (riseByTriggerOnly)
        {
            return;
        }

        if (state != State.faking)
        {
            return;
        }

        SetState(State.rising);
    }

    /// <summary>
    /// Restores the agent and both colliders, goes idle and makes any later death real.
    /// </summary>
    public void OnRissen()
    {
        agent.enabled = true;
        Agent_Resume();

        creatureCollider.enabled = true;
        SetState(State.idle);

        creatureSolidCollider.enabled = true;

        if (fakeDeathState == 1)
        {
            fakeDeathState = 2;
        }
    }


    protected override void OnFrozen(bool set)
    {
        // The agent is switched off while frozen and the mesh is held on frozenFrame.
        agent.enabled = !set;

        if (set)
        {
            meshAnimator.SetFrame(frozenFrame);
            meshAnimator.enabled = false;
        }
        else
        {
            meshAnimator.enabled = true;

            if (Alive)
            {
                // go back to an alert state
                state = State.none; // did not update state if already in idle/follow mode, so it would not animate again
                // On thaw the skeleton follows if the target is within seekRange, otherwise idles.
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
    }


    // AI commands

    public override void Command_MoveToPosition(Vector3 position)
    {
        // The move state is set before the destination, so Agent_Resume runs first.
        SetState(State.move);
        Agent_SetDestination(position);
    }


    protected override void OnStun()
    {
        SetState(State.stunned);
    }


    /// <summary>
    /// The numbers are written to and parsed from save strings, so changing them changes how saved
    /// states load.
    /// </summary>
    enum State
    {
        none = -1,
        idle = 0,
        follow = 1,
        attack = 2,
        hurt = 3,
        dead = 4,
        faking = 5,
        rising = 6,
        move = 7,
        stunned = 8,
    }
}
