using UnityEngine;
using UnityEngine.Assertions;
using TMPro;
using static Game;
using System;
using UnityEngine.UI;

public class CreatureMeleeChaotic : Creature
{
    [Header("Melee Chaotic Properties")]
    [SerializeField] private int attacksBeforeRetreat = 2;
    [SerializeField] private float retreatInterval = 1.5f;
    [SerializeField] private float idleInterval = 1.5f;
    [SerializeField] private float attackInterval = 0.5f;
    [SerializeField] private float seekTargetInterval = 1.0f;
    [SerializeField] private bool sinkInWater = true;
    [SerializeField] private float extraAttackRangeAfterAttack = 0.3f;
    [SerializeField] private bool usePrepareState = false;
    [SerializeField] private bool flyingType = true;
    [SerializeField] private Floating floating;

    [Header("Animations")]
    [SerializeField] private string idleAnimation;
    [SerializeField] private string walkAnimation;
    [SerializeField] private string attackAnimation;
    [SerializeField] private string prepareAnimation;
    [SerializeField] private string hurtAnimation;
    [SerializeField] private string dieAnimation;
    [SerializeField] private string brutalDieAnimation;

    [Header("Sounds")]
    [SerializeField] private AudioClip soundAlarm;
    [SerializeField] private AudioClip soundDamage;
    [SerializeField] private AudioClip soundHitGround;
    [SerializeField] private AudioClip soundAttack;

    [Header("References")]
    [SerializeField] private MeshAtlasAnimation meshAnimator;

    protected override MeshAtlasAnimation CreatureMeshAnimator => meshAnimator;

    enum State { none = -1, idle, random, follow, retreat, attack, prepare, hurt, dead, move }
    State previousState = State.none;
    State state = State.none;

    
    static private float seekRange = 20.0f;
    private float attackCooldown = 0.0f;
    private float seekTargetTimer = 0.0f;
    private Creature player;
    private float timer = 0;
    private int attacksMade = 0;
    private float fallSpeed = 0;

    private bool CanAttack => attackCooldown <= 0;

    // ---------------
    // - Start/Game Initialization

    protected override void OnStart()
    {
        // Only freshly spawned creatures pick an initial state. Loaded ones get their state from
        // LoadObject_AdditionalInfo, but both need the player reference.
        if (!Loaded)
        {
            // Set Initial State
            SetState(State.idle);

            // Start with random fire cooldown so that creatures don't act all together
            attackCooldown = UnityEngine.Random.Range(attackInterval * 0.25f, attackInterval);

            // Sanitize
            if (string.IsNullOrEmpty(brutalDieAnimation)) brutalDieAnimation = dieAnimation;
        }

        player = Level.GetPlayer(0);
    }

    // ---------------
    // - Update

    private void ProcessAttackCooldown()
    {
        if (attackCooldown > 0)
        {
            attackCooldown -= Time.deltaTime;
        }
    }

    private void FixedUpdate()
    {
        // While frozen, Update lifts the creature and then lets it fall. Landing is tested only
        // once fallSpeed is negative, so the upward start never counts as ground. Dropping below y
        // -5 ends the fall as well.
        if (Frozen)
        {
            // Check if standing on ground
            if (transform.position.y < -5f || (fallSpeed < 0 && Physics.Raycast(transform.position + Vector3.up * 0.3f, Vector3.down, 0.15f, (int)Defines.layers.solidCollision)))
            {
                // Killed (if reaches floating state)
                Damage(40, Vector3.forward * 0.5f, ElementalEffect.none, true, null, null);

                // Force on ground
                transform.position = GameUtil.RoundToGroundPosition(transform.position);

                // Disable agent
                agent.enabled = false;

                // Update slid the mesh down by up to 0.3 while floating, so the animator is
                // stopped and the offset is reset.
                meshAnimator.Stop();
                meshAnimator.transform.localPosition = Vector3.zero;
                if (shadow) shadow.gameObject.SetActive(false); // disable shadow rendering
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (CinematicHud.IsOn) return;

        if(!Alive) return;

        // Is on floating state (praying charm was used)
        if (Frozen && Alive)
        {
            // Doing mesh animation its own thing
            if (meshAnimator.transform.localPosition.y > -0.3f)
            {
                // At 4 units per second the mesh reaches the -0.3 offset in about 0.075 s and then
                // stays there.
                meshAnimator.transform.localPosition += Vector3.down * Time.deltaTime * 4f;
            }

            // Floating force
            fallSpeed = fallSpeed - Time.deltaTime * 12f;
            transform.position = transform.position + Vector3.up * fallSpeed * Time.deltaTime;

            return;
        }

        // Process attack cooldown
        if (false == CanAttack && (state == State.follow || state == State.retreat || state == State.idle || state == State.hurt))
        {
            // The cooldown only ticks in these four states. It is paused during attack, prepare,
            // move and random.
            ProcessAttackCooldown();
        }

        // Update state
        if (state == State.idle) UpdateIdle();
        else if (state == State.attack) UpdateAttack();
        else if (state == State.retreat) UpdateRetreat();
        else if (state == State.follow) UpdateFollow();
        else if (state == State.move) UpdateMove();

        // Check water
        if (sinkInWater) CheckGroundType();

        // Rendering
        UpdateShading();
    }

    private void UpdateMove()
    {
        // Arrived at destination ?
        if (agent.remainingDistance < 0.1f) SetState(State.idle);

        // See player
        seekTargetTimer += Time.deltaTime;

        if (seekTargetTimer > 0.5f) {
            seekTargetTimer = 0;

            CheckForPlayer();

            // Go back to normal
            seekTargetTimer = seekTargetInterval;
        }
    }

    private void UpdateIdle()
    {
        // Player is invisible , don't engage
        if (false == Alarmed && player.IsInvisible()) return;

        // Update seek timer
        if (seekTargetTimer > 0)
        {
            seekTargetTimer -= Time.deltaTime;
        }

        // See player
        if (seekTargetTimer <= 0)
        {
            CheckForPlayer();

            // Go back to normal
            seekTargetTimer = seekTargetInterval;
        }
    }

    void CheckForPlayer()
    {
        // Player is invisible , don't engage
        if (false == Alarmed && player.IsInvisible()) return;

        // Check melee attack distance range
        Vector3 playerToMeDirection = (player.transform.position - base.transform.position);
        // Targets beyond seekRange are ignored before any raycast is made.
        if (playerToMeDirection.magnitude > seekRange) return;

        // Make line cast to target
        RaycastHit entityHit;
        Physics.Raycast(
            base.transform.position + Vector3.up * 0.5f,
            playerToMeDirection.normalized,
            out entityHit,
            seekRange,
            (int)Defines.layers.player);

        // Environment collider between creature and player ? (Assume we dont hit always the player, sometimes the environment collider is closer)
        RaycastHit walllayerHit;
        Physics.Raycast(
            base.transform.position + Vector3.up * 0.5f,
            playerToMeDirection.normalized,
            out walllayerHit,
            seekRange,
            (int)Defines.layers.solidCollision);

        // The player counts as seen only if the player ray hits and no solid collider lies nearer
        // along the same direction.
        bool playerAcquired = false;

        // No wall hit, or the wall is behind the player
        if (walllayerHit.collider == null || walllayerHit.distance > entityHit.distance)
        {
            // Player hit
            if (entityHit.collider)
            {
                playerAcquired = true;
            }
        }

        if (playerAcquired)
        {
            // Alert creature
            if (false == Alarmed)
            {
                // Set target creature
                targetCreature = player;

                // The alarm sound and target assignment happen only on first sighting. An already
                // alarmed creature just switches to follow.
                SoundPlayer.PlaySound(audioSource, soundAlarm);
                SetAlarmed(true);
            }

            // Switch state
            SetState(State.follow);

        }
    }

    void UpdateFollow()
    {
        timer -= Time.deltaTime;

        // Detect state change
        bool inMeleeRange = TargetInRange(info.attackRangeMelee);

        // Check if not close
        if (timer <= 0 && false == inMeleeRange) {
            // While out of melee range, the path is re-requested at most every 0.5 s.
            timer = 0.5f;
            Agent_MoveToTarget();
            
            // Retreat if we cannot reach player
            if (agent.pathStatus == UnityEngine.AI.NavMeshPathStatus.PathInvalid)
            {
                // An unreachable player makes the creature back off. UpdateRetreat then returns it
                // to follow once timer runs out.
                SetState(State.retreat);
            }
        }

        // Attack
        if (CanAttack && inMeleeRange && TargetInSight(info.attackRangeMelee))
        {
            SetState(State.attack);
            return;
        }
    }

    void UpdateRetreat()
    {
        // Update timer
        timer -= Time.deltaTime;

        // Check timer
        if (timer <= 0) {
            timer = 0;
            SetState(State.follow);
        }

        // Check if close and able to attack
        if (CanAttack && TargetInRange(info.attackRangeMelee) && TargetInSight(info.attackRangeMelee))
        {
            SetState(State.attack);
            return;
        }
    }

    void OnAttackEnd()
    {
        // OnFire is called at the end of this method, so attacksMade checked below does not yet
        // include this attack's hit.
        ResetFireCooldown();

        // Decide next state after attack sequence
        if (attacksBeforeRetreat < attacksMade || previousState == State.retreat) {

            // Reset Attacks made
            attacksMade = 0;

            // Retreat
            timer = retreatInterval;
            // UpdateRetreat counts this down and switches back to follow at zero.
            SetState(State.retreat);
        }
        else if (previousState == State.random)
        {
            SetState(State.random);
        }
        else if (usePrepareState) {
            SetState(State.prepare);
        } else {
            SetState(State.follow);
        }

        // We don't have on intermediate attack animations frame event - Fire right at the end
        OnFire();
    }

    // ---------------
    // - Fire

    // Event call (animation)
    public void OnFire()
    {
        Vector3 fireDirection = targetCreature.transform.position;
        fireDirection.y = (base.transform.position + (Vector3.up * 0.4f)).y;

        // Hit target if still in reach
        if (TargetInRange(info.attackRangeMelee + extraAttackRangeAfterAttack))
        {
            // The extra range lets a target that stepped back during the animation still be hit.
            // For example, a melee range of 1.5 becomes 1.8 with the default 0.3.
            targetCreature.Damage(
                MeleeDamage,
                base.transform.position,
                ElementalEffect.none,
                this ? true : false,
                null,
                null);

            // Increment attack counter
            attacksMade++;
        }

    }

    void UpdateAttack()
    {

    }

    private void OnHurtEnd()
    {
        // Check if close and able to attack
        if (TargetInRange(info.attackRangeMelee))
        {
            SetState(State.attack);
            return;
        }
        else {

            // SetState(State.hurt) stored the interrupted state in previousState, so this resumes
            // it.
            SetState(previousState);
        }
    }

    // ---------------
    // - Combat

    protected override void OnDeAlarmed()
    {
        // Dead creatures keep their dead state when the alarm ends.
        if (Alive) SetState(State.idle);
    }

    protected override void OnDamaged(Vector3 direction, int healthTaken, int armorTaken, bool showEffects, Creature attacker)
    {
        // Chance to play hurt when hit (Except when attacking!)
        float chanceToPlayAnim = state == State.attack ? 0.1f : 0.3f;
        // There is a 10% chance to flinch while attacking and 30% otherwise. Frozen creatures
        // never flinch.
        if (false == Frozen && UnityEngine.Random.Range(0.0f, 1.0f) < chanceToPlayAnim && hurtAnimation != "")
        {
            // Play hurt sound
            SoundPlayer.PlaySound(audioSource, ref hurtSounds, 1.0f, UnityEngine.Random.Range(0.9f, 1.1f));

            // Play hurt animation
            SetState(State.hurt);
        }

        // Spawn damaged effects
        SpawnFx_Damaged(direction, Vector3.zero, 1);

    }

    private void OnKilledCommon()
    {
        if (floating) floating.enabled = false;
        creatureSolidCollider.enabled = false;
        if (meshAnimator) meshAnimator.transform.localPosition = Vector3.zero;
        if (creatureCollider) creatureCollider.enabled = false;
        // Creatures that sink in water already check the ground every frame in Update. The rest
        // check once here on death.
        if (!sinkInWater) CheckGroundType();
        UpdateShading();
    }

    protected override void OnKilled()
    {
        // Ragdoll Push if not a brutal kill
        if(false == Frozen && false == Alive)
        {
            PushManager.Push(base.transform, 0.4f, 2.5f, lastDamageDirection, 0.3f);
        } 

        // Disable some garbage
        OnKilledCommon();

        // Play dying sound
        SoundPlayer.PlaySound(audioSource, soundDie);

        // Play dying animation
        SetState(State.dead);

        // Spawn killed effects
        SpawnFx_Killed(Vector3.zero);
        
        // Start animation
        meshAnimator.PlayAnimation(dieAnimation, OnDeathAnimationEnd);
    }

    public void OnDeathAnimationEnd()
    {
        // Play hits ground sound
        SoundPlayer.PlaySound(audioSource, Sounds.creatureHitGround);

        // Spawn FX
        SpawnFx_OnDeathAnimation(Vector3.zero);

        // Disable shadow (is laggy)
        if (shadow) shadow.gameObject.SetActive(false);
    }

    // ---------------
    // - Attack/Firing

    private void ResetFireCooldown()
    {
        // Every reset waits the full attackInterval, unlike the randomized first cooldown.
        attackCooldown = attackInterval;
    }

    private void OnPrepareEnd()
    {
        ResetFireCooldown();
        // ResetFireCooldown was also called when prepare started, so the creature follows with a
        // fresh full cooldown.
        SetState(State.follow);
    }

    // ---------------
    // - Agent/State control

    void SetState(State newState)
    {
        // Repeated calls with the current state are ignored. This keeps the running animation
        // going and keeps previousState from being overwritten with the same state.
        if (state == newState) return;
        previousState = state;
        state = newState;

        // Set animation
        switch (state)
        {
            case State.idle:
                Agent_Stop();
                meshAnimator.PlayAnimation(idleAnimation);
                break;

            case State.hurt:
                Agent_Stop();
                meshAnimator.PlayAnimation(hurtAnimation, OnHurtEnd);
                break;

            case State.attack:
                Agent_Stop();

                // Start interval (we do non-weapon sound effect but animation based)
                SoundPlayer.PlaySound(audioSource, soundAttack, 0.6f);
                // OnAttackEnd picks the next state and applies the hit, so attack damage depends
                // on this callback firing.
                meshAnimator.PlayAnimation(attackAnimation, () => { OnAttackEnd(); });
                break;

            case State.prepare:
                Agent_Stop();

                // Start animation
                meshAnimator.PlayAnimation(prepareAnimation, OnPrepareEnd);

                // Reset fire CD , we don't need to be in that state when creature had load CD and spawned in combat
                ResetFireCooldown();
                break;

            case State.retreat:
                {
                    meshAnimator.PlayAnimation(walkAnimation);
                    Agent_MoveAwayFromTarget();
                    break;
                }

            case State.random:
                {
                    meshAnimator.PlayAnimation(walkAnimation);
                    // The random destination is chosen within a radius of 4.
                    Agent_MoveToRandomDestination(4.0f);
                    break;
                }

            case State.follow:
                meshAnimator.PlayAnimation(walkAnimation);
                Agent_MoveToTarget();
                break;

            case State.move:
                Agent_Resume();
                meshAnimator.PlayAnimation(walkAnimation);
                break;

            case State.dead:
                break;

        }
    }

    protected override string SaveObject_AdditionalInfo()
    {
        // Dynamic data
        string dynamicData =
                "=" + ((int)state).ToString() +
                "=" + (targetCreature ? targetCreature.UID : "x") +
                "=" + ((int)previousState).ToString() +
                "=" + attacksMade.ToString() +
                "=" + ((int)(attackCooldown*100)).ToString() +
                "=" + ((int)(seekTargetTimer*100)).ToString() +
                "=" + ((int)(timer*100)).ToString();


        // The field order must match LoadObject_AdditionalInfo, which reads state at idx up to the
        // animator string at idx + 7. Floats are stored as truncated hundredths, e.g. a cooldown
        // of 0.379 is saved as "37".
        return dynamicData + "=" + meshAnimator.SaveString;
    }

    protected override void LoadObject_AdditionalInfo(ref string[] val, int idx)
    {
        // Reset state
        if (meshAnimator) meshAnimator.Stop();

        // Dynamic data
        var _state = (State)(int.Parse(val[idx]));
        // SetState runs before the timers are restored. Its side effects, such as the cooldown
        // reset for prepare and the animation it starts, are overwritten by the saved values
        // below.
        SetState(_state);
        if (Alive == false) OnKilledCommon();

        // Important targets to acquire
        // Either we are chasing after player (which is most likely) or time is too soon for another alert and we are still idle after exiting combat...
        if (val[idx + 1] != "x") targetCreature = Level.Player1;

        // This is assigned after SetState, because SetState has just overwritten previousState
        // with the pre-load state.
        previousState = (State)int.Parse(val[idx + 2]);
        attacksMade = int.Parse(val[idx + 3]);
        // The stored value is in hundredths, e.g. "37" becomes 0.37.
        attackCooldown = int.Parse(val[idx + 4])/100f;
        seekTargetTimer = int.Parse(val[idx + 5]) / 100f;
        timer = int.Parse(val[idx + 6]) / 100f;

        // Animation
        meshAnimator.LoadSaveString(val[idx + 7]); // Default in animation component is autoplay so nothing happens!

        // Restore state - Reset callbacks since those cant be saved
        if (state == State.attack && meshAnimator.Playing) meshAnimator.SetOnAnimationEndCallback(OnAttackEnd);
        if (state == State.hurt && meshAnimator.Playing) meshAnimator.SetOnAnimationEndCallback(OnHurtEnd);
        if (state == State.prepare && meshAnimator.Playing) meshAnimator.SetOnAnimationEndCallback(OnPrepareEnd);

        // Restore mesh state
        if (!Alive && !meshAnimator.Playing)
        {
            // Jump to final frame on model (Can be skipped if 'not visible on screen', but we are in save scene so it will serialize that data instead)
            // We are allowed to jump to final frame here only because it can be only stopped at that frame
            if(BrutallyKilled && string.IsNullOrEmpty(brutalDieAnimation))
            {
                meshAnimator.enabled = false;
                mainMeshRenderer.gameObject.SetActive(false);
            } else
            {
                meshAnimator.SetLastFrameFromAnimation(BrutallyKilled && !string.IsNullOrEmpty(brutalDieAnimation) ? brutalDieAnimation : dieAnimation);
                meshAnimator.enabled = false; // We are done with animation, mesh should visually remain still
            }
        }

        if (!Alive && shadow) shadow.gameObject.SetActive(false);
    }

    protected override void OnFrozen(bool set)
    {
        Agent_Stop();
        // The agent is disabled so it cannot fight the manual position changes that Update makes
        // while frozen.
        agent.enabled = !set;

        if (set)
        {
            meshAnimator.SetFrame(frozenFrame); // We use this to simulate freeze
            meshAnimator.enabled = false; // Stop updating, keep whatever state we are left in

            // The creature starts by rising at 3.5 and slows by 12 per second, so it climbs for
            // about 0.29 s and peaks about 0.51 above its start before falling.
            fallSpeed = 3.5f;
        } else
        {
            meshAnimator.enabled = true;

            // Do nothing if dead
            if (!Alive) return;

            // Reset state so it will trigger animations again
            state = State.none;
            
            // Find player
            if(TargetInRange(seekRange))
            {
                // State was reset to none just above, so this call always replays the animation
                // and re-paths the agent, even if the creature was already following.
                SetState(State.follow);
            } else
            {
                SetState(State.idle);
            }
        }
    }

    public override void Command_MoveToPosition(Vector3 position)
    {
        SetState(State.move);
        // The move state only resumes the agent, so the destination is set right after the state
        // change.
        Agent_SetDestination(position, true);
    }
}
