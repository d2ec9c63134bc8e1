/*
 * Drives a ranged enemy as a small state machine. Update advances timers and hands off to
 * per-state handlers. SetState plays each state's animation, and for attack, hurt and prepare the
 * animation-end callback picks the next state. Idle creatures periodically raycast toward player
 * 0; once they see the player they become alarmed and either walk toward it or, off the ground
 * layer, keep it as target and shoot from where they stand. State, target, timers and animator
 * progress are saved as '='-separated fields and restored in the same order, with the end
 * callbacks reattached.
 */
using UnityEngine;
using System;

public class CreatureRangedProjectile : Creature
{
    /// <summary>
    /// none is -1 so the first SetState from the initial value is never skipped as a same-state
    /// call; states are saved as integers, so their order matters for loading.
    /// </summary>
    enum State { none = -1, idle, move, attack, prepare, hurt, dead, stunned }

    [SerializeField] GameObject projectile;
    [Header("Ranged Properties")]
    [SerializeField] float attackInterval = 0.5f;
    [SerializeField] float seekTargetInterval = 1f;
    [SerializeField] bool usePrepareState;
    [Header("Animations")]
    [SerializeField] string idleAnimation;
    [SerializeField] string walkAnimation;
    [SerializeField] string attackAnimation;
    [SerializeField] string prepareAnimation;
    [SerializeField] string hurtAnimation;
    [SerializeField] string dieAnimation;
    [SerializeField] string brutalDeathAnimation;
    [Header("Sounds")]
    [SerializeField] AudioClip soundAlarm;
    [SerializeField] AudioClip soundDamage;
    [SerializeField] AudioClip soundHitGround;
    [SerializeField] AudioClip soundAttack;
    [Header("References")]
    [SerializeField] MeshAtlasAnimation meshAnimator;
    /// <summary>
    /// Static, so shared by every instance; it bounds the seek raycasts and the range check after
    /// unfreezing.
    /// </summary>
    static float seekRange = 20f;
    State state = State.none;
    float attackCooldown;
    float seekTargetTimer;
    Creature player;
    bool damaged;
    bool CanAttack => attackCooldown <= 0;

    protected override bool CanBeStunned => !Frozen && Alive;
    bool Stunned { get { return state == State.stunned; } }
    /// <summary>
    /// Set to 3 seconds on entering stunned and counted down in Update.
    /// </summary>
    float stunnedTimer;

    protected override void OnStart()
    {
        // Skipped when Loaded, so values set while loading are not overwritten.
        if (!Loaded)
        {
            SetState(State.idle);
            // Picks a first cooldown between a quarter of the interval and the full interval, e.g.
            // 0.125 to 0.5 s for 0.5, staggering first shots across creatures.
            attackCooldown = UnityEngine.Random.Range(attackInterval * 0.25f, attackInterval);
        }
        player = Level.GetPlayer(0);
    }
    void ProcessAttackCooldown()
    {
        if (attackCooldown > 0)
        {
            attackCooldown -= Time.deltaTime;
        }
    }
    protected override void OnDeAlarmed()
    {
        if (Alive)
        {
            SetState(State.idle);
        }
    }
    void Update()
    {
        // Cinematics and freezing pause all logic, including the stun countdown.
        if (CinematicHud.IsOn || Frozen) return;

        // While stunned nothing else runs; when the timer runs out the stun effect is hidden and
        // the idle logic runs in the same frame.
        if (state == State.stunned)
        {
            stunnedTimer -= Time.deltaTime;
            if (stunnedTimer <= 0)
            {
                stunFx.gameObject.SetActive(false);
                SetState(State.idle);
            }
            else return;
        }
        // The cooldown only ticks in move, idle or hurt; in attack and prepare it holds, and
        // OnAttackEnd and OnPrepareEnd reset it anyway.
        if (!CanAttack && (state == State.move || state == State.idle || state == State.hurt))
        {
            ProcessAttackCooldown();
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
        CheckGroundType();
        UpdateShading();
    }
    void UpdateIdle()
    {
        if (!Alarmed)
        {
            if (player.IsInvisible()) return;
        }
        if (seekTargetTimer > 0)
        {
            seekTargetTimer -= Time.deltaTime;
        }
        if (seekTargetTimer <= 0)
        {
            if (!Alarmed)
            {
                if (player.IsInvisible()) return;
            }
            // A creature off the ground layer that already has a target stands and shoots when
            // cooldown, range and sight allow, and skips the seek raycasts.
            if (!IsOnGroundLayer && targetCreature)
            {
                if (CanAttack && TargetInRange(info.attackRangeRanged) && TargetInSight(info.attackRangeRanged))
                {
                    SetState(State.attack);
                }
                return;
            }
            var dif = player.transform.position - this.transform.position;
            // Beyond seekRange the timer is not reset, so this check repeats every frame until the
            // player comes close.
            if (dif.magnitude > seekRange) return;
            {
                seekTargetTimer = seekTargetInterval;
                RaycastHit hit;
                // Casts from half a unit above the pivot against the player layer and, separately,
                // against solid collision.
                Physics.Raycast(transform.position + Vector3.up * 0.5f, dif.normalized, out hit, seekRange, (int)Game.Defines.layers.player);
                RaycastHit hitSolid;
                Physics.Raycast(transform.position + Vector3.up * 0.5f, dif.normalized, out hitSolid, seekRange, (int)Game.Defines.layers.solidCollision);
                // The player counts as seen when no solid is hit or the solid is farther than the
                // player hit; e.g. a wall at 8 and the player at 5 passes, a wall at 3 blocks.
                if (hitSolid.collider == null || hitSolid.distance > hit.distance)
                {
                    if (hit.collider)
                    {
                        if (!Alarmed)
                        {
                            targetCreature = player;
                            SoundPlayer.PlaySound(audioSource, soundAlarm);
                            SetAlarmed(true);
                        }
                        // Ground creatures chase by entering move; others only take the player as
                        // target and attack through the branch above on later frames.
                        if (IsOnGroundLayer)
                        {
                            SetState(State.move);
                        }
                        else
                        {
                            this.targetCreature = player;
                        }
                    }
                }
            }
        }
    }
    void UpdateMove()
    {
        // Move ends in an attack when it is allowed, or in idle once the agent is within 0.1 of
        // its destination.
        if (CanAttack && TargetInRange(info.attackRangeRanged) && TargetInSight(info.attackRangeRanged))
        {
            SetState(State.attack);
        }
        else if (agent.remainingDistance < 0.1f)
        {
            SetState(State.idle);
        }
    }
    /// <summary>
    /// Runs when the attack animation ends; the cooldown restarts at the full interval.
    /// </summary>
    void OnAttackEnd()
    {
        ResetFireCooldown();
        if (usePrepareState) SetState(State.prepare);
        else if (IsOnGroundLayer) SetState(State.move);
        else SetState(State.idle);
    }
    public void OnFire()
    {
        Vector3 targetPos = targetCreature.transform.position;
        var weaponPos = WeaponCenter.position + Vector3.up * 0.4f;
        targetPos.y = weaponPos.y;
        var direction = targetCreature.transform.position - transform.position;
        // The projectile spawns 0.4 above the weapon center plus 0.1 along world forward, aimed
        // along the full vector from this creature to the target, including height.
        GameUtil.SpawnProjectile(projectile, weaponPos + Vector3.forward * 0.1f, direction, info.team, RangedDamage);
        SoundPlayer.PlaySound(audioSource, soundAttack, 1, UnityEngine.Random.Range(0.9f, 1.1f));
    }
    void UpdateAttack()
    {
    }
    void OnHurtEnd()
    {
        // Hurt checks the melee range, not the ranged one, to decide whether to attack at once.
        if (TargetInRange(info.attackRangeMelee))
        {
            SetState(State.attack);
        }
        else if (IsOnGroundLayer)
        {
            SetState(State.move);
        }
        else SetState(State.idle);
    }
    void ResetFireCooldown()
    {
        attackCooldown = attackInterval;
    }
    void OnPrepareEnd()
    {
        ResetFireCooldown();
        if (IsOnGroundLayer) SetState(State.move);
        else SetState(State.idle);
    }
    void SetState(State newState)
    {
        // Same-state requests are ignored, so a repeated request restarts neither the animation
        // nor the random destination. Dead has no branch below; OnKilled plays the death animation
        // itself.
        if (state == newState) return;
        state = newState;
        if (state == State.idle)
        {
            Agent_Stop();
            meshAnimator.PlayAnimation(idleAnimation, null);
        }
        else if (state == State.hurt)
        {
            Agent_Stop();
            meshAnimator.PlayAnimation(hurtAnimation, OnHurtEnd);
        }
        else if (state == State.attack)
        {
            Agent_Stop();
            meshAnimator.PlayAnimation(attackAnimation, () => { OnAttackEnd(); });
        }
        else if (state == State.prepare)
        {
            Agent_Stop();
            meshAnimator.PlayAnimation(prepareAnimation, OnPrepareEnd);
            // Prepare resets the cooldown on entry and again when it ends.
            ResetFireCooldown();
        }
        else if (state == State.move)
        {
            Agent_Resume();
            meshAnimator.PlayAnimation(walkAnimation);
            Agent_MoveToRandomDestination(4);
        }
        else if (state == State.stunned)
        {
            stunnedTimer = 3f;
            Agent_Stop();
            meshAnimator.PlayAnimation("stun");
        }
    }
    protected override void OnDamaged(Vector3 direction, int healthTaken, int armorTaken, bool showEffects, Creature attacker)
    {
        damaged = true;
        float prob = state == State.attack ? 0.1f : 0.3f; //Higher chance to be hurt given the current state.
        // E.g. a roll of 0.2 causes a hurt outside attack (below 0.3) but not during attack (below
        // 0.1); frozen or stunned creatures never enter hurt.
        if (!Frozen && !Stunned && UnityEngine.Random.Range(0f, 1f) < prob && hurtAnimation != "")
        {
            SoundPlayer.PlaySound(audioSource, ref hurtSounds, 1f, UnityEngine.Random.Range(0.9f, 1.1f));
            SetState(State.hurt);
        }
        if (showEffects)
        {
            SpawnFx_Damaged(direction, Vector3.zero);
        }
    }
    protected override void OnKilled()
    {
        // Both colliders are disabled so the corpse no longer blocks or takes hits.
        creatureSolidCollider.enabled = false;
        SoundPlayer.PlaySound(audioSource, soundDie);
        SetState(State.dead);
        SpawnFx_Killed(Vector3.zero);
        meshAnimator.PlayAnimation(dieAnimation, OnDeathAnimationEnd);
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
    protected override void OnFrozen(bool set)
    {
        if (agent)
        {
            // The agent stays enabled only on the ground layer while not frozen.
            agent.enabled = IsOnGroundLayer && !set;
        }
        if (set)
        {
            meshAnimator.SetFrame(this.frozenFrame);
            meshAnimator.enabled = false;
        }
        else
        {
            meshAnimator.enabled = true;
            if (Alive)
            {
                // Resetting to none keeps SetState from skipping, so the animation restarts after
                // thawing.
                state = State.none;
                if (TargetInRange(seekRange) && IsOnGroundLayer)
                {
                    SetState(State.move);
                }
                else
                {
                    SetState(State.idle);
                }
            }
        }
    }
    protected override string SaveObject_AdditionalInfo()
    {
        // Fields are the state number, the target UID or x, the damaged flag, cooldown and seek
        // timer in truncated hundredths (0.456 s saved as 45), then the animator string;
        // LoadObject_AdditionalInfo reads them in this order.
        return string.Format("={0}={1}={2}={3}={4}",
            ((int)state),
            targetCreature ? targetCreature.UID : "x",
            damaged ? "1" : "0",
            ((int)(attackCooldown * 100f)),
            ((int)(seekTargetTimer * 100f))) + "=" + meshAnimator.SaveString;
    }
    protected override void LoadObject_AdditionalInfo(ref string[] val, int idx)
    {
        SetState((State)int.Parse(val[idx]));
        if (val[idx + 1] != "x")
        {
            // Any saved value other than x restores Player1 as target; the UID itself is not
            // looked up.
            this.targetCreature = Level.Player1;
        }
        damaged = val[idx + 2] == "1";
        // Hundredths turn back into seconds, e.g. 45 becomes 0.45.
        attackCooldown = int.Parse(val[idx + 3]) / 100f;
        seekTargetTimer = int.Parse(val[idx + 4]) / 100f;
        meshAnimator.LoadSaveString(val[idx + 5]);
        // The end callbacks are reattached only for states whose animation is still playing after
        // the animator string is loaded.
        if (state == State.attack && meshAnimator.Playing)
        {
            meshAnimator.SetOnAnimationEndCallback(OnAttackEnd);
        }
        if (state == State.hurt && meshAnimator.Playing)
        {
            meshAnimator.SetOnAnimationEndCallback(OnHurtEnd);
        }
        if (state == State.prepare && meshAnimator.Playing)
        {
            meshAnimator.SetOnAnimationEndCallback(OnPrepareEnd);
        }
        // Health of exactly -63 stops the animator and hides the mesh. Otherwise a dead creature
        // with no running animation is posed on the last frame of its brutal or normal death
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
                meshAnimator.SetLastFrameFromAnimation(BrutallyKilled ? brutalDeathAnimation : dieAnimation);
            }
        }
    }
    protected override void OnStun()
    {
        SetState(State.stunned);
    }
    public override void Command_MoveToPosition(Vector3 position)
    {
        // Entering move first resumes the agent and plays the walk animation; the given position
        // then replaces the random destination.
        SetState(State.move);
        Agent_SetDestination(position);
    }
}
