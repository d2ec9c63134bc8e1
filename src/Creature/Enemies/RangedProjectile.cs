/*
 * Drives a ranged enemy as a per-frame state machine. Update counts down the teleport and
 * attack-cooldown timers and then runs one handler for the current state, while SetState plays the
 * entry animation and agent setup for each state it switches to. Seeing the player along a clear
 * raycast alarms the creature and leads it into follow, walk or attack. Attack plays the attack
 * animation, OnFire (not called in this class) spawns each projectile, and OnAttackEnd moves on to
 * walk or idle. Teleporting hides the creature with its colliders and agent off, then relocates it
 * and shows it again. State, timers and targets round-trip through an '='-separated save string.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RangedProjectile : Creature
{
    [UnityEngine.Header("Settings")]
    [SerializeField]
    private float seekRange = 10f;
    [UnityEngine.SerializeField]
    private float attackCooldown = 0.5f;
    [UnityEngine.SerializeField]
    private GameObject projectile;
    [SerializeField]
    private bool staticEnemy;
    [SerializeField]
    private bool projectileFollowTarget;
    [SerializeField]
    private float[] projectileAngles;

    [UnityEngine.Header("Links")]
    [UnityEngine.SerializeField]
    private MeshAtlasAnimation meshAnimator;

    [UnityEngine.Header("Animations")]
    [UnityEngine.SerializeField]
    private string idleAnimation;
    [UnityEngine.SerializeField]
    private string walkAnimation;
    [UnityEngine.SerializeField]
    private string attackAnimation;
    [UnityEngine.SerializeField]
    private string hurtAnimation;
    [UnityEngine.SerializeField]
    private string dieAnimation;
    [SerializeField]
    private string brutalDeathAnimation;

    [UnityEngine.Header("Sounds")]
    [UnityEngine.SerializeField]
    private AudioClip soundAlarm;
    [UnityEngine.SerializeField]
    private AudioClip soundDamage;
    [UnityEngine.SerializeField]
    private AudioClip soundHitGround;
    [UnityEngine.SerializeField]
    private AudioClip soundAttack;
    [UnityEngine.SerializeField]
    private AudioClip soundTeleportOut;
    [UnityEngine.SerializeField]
    private AudioClip soundTeleportIn;
    /// <summary>
    /// Countdown until UpdateFollowing re-paths toward the target.
    /// </summary>
    private float timerFollow;
    /// <summary>
    /// Countdown until the next CheckForPlayer. It is set to 1 only once the player is within
    /// seekRange, so while the player is farther away the check runs every frame.
    /// </summary>
    private float timerSeek;
    /// <summary>
    /// Only counts down while canAttack is false.
    /// </summary>
    private float timerCooldown;
    private Creature player;
    private bool attacking;
    /// <summary>
    /// Set by any damage and not cleared in this class. Once it is set, UpdateIdle keeps looking
    /// for the player even while the player is invisible.
    /// </summary>
    private bool damaged;

    /// <summary>
    /// none is the value before the first SetState, so the SetState(idle) in OnStart is not skipped
    /// by the same-state check.
    /// </summary>
    private State state = State.none;
    private bool canAttack = true;
    private Vector3 targetLocation = Vector3.zero;
    /// <summary>
    /// Last aim point used by OnFire, reused as the aim point when there is no target creature.
    /// </summary>
    private Vector3 firePos = Vector3.zero;
    /// <summary>
    /// Serves two phases. While the creature is visible it counts toward the next teleport; during
    /// State.teleport it holds the hidden time set by SetState.
    /// </summary>
    private float teleportTimer = 6;
    private UnityEngine.AI.NavMeshPath querryPath;
    /// <summary>
    /// Index of the next shot within the current attack. OnFire increments it and OnAttackEnd
    /// resets it to 0.
    /// </summary>
    private int attackSequence;

    protected override MeshAtlasAnimation CreatureMeshAnimator => meshAnimator;

    protected override void OnStart()
    {
        // Only fresh spawns are initialised here. A loaded creature gets its state and timers from
        // LoadObject_AdditionalInfo, while the player reference below is fetched in both cases.
        if (!Loaded)
        {
            timerFollow = 0;
            timerCooldown = Random.Range(0, attackCooldown);
            if (staticEnemy) canAttack = false;

            SetState(State.idle);
        }

        player = Level.GetPlayer(0);
    }

    private void Update()
    {
        // Nothing runs during cinematics or while frozen, so every timer pauses too.
        if (CinematicHud.IsOn) return;
        if (Frozen) return;

        // The teleport countdown runs only for living, alarmed creatures on the ground layer that
        // are neither attacking nor already teleporting. The return skips the state handlers in
        // the frame of the switch.
        if (info.teleporting && Alive && Alarmed && IsOnGroundLayer && state != State.attack && state != State.teleport)
        {
            teleportTimer -= Time.deltaTime;
            if (teleportTimer < 0)
            {
                SetState(State.teleport);
                return;
            }
        }

        // Once canAttack is cleared, the cooldown counts down. At zero it restores canAttack and
        // refills the timer to attackCooldown.
        if (!canAttack && timerCooldown >= 0)
        {
            timerCooldown -= Time.deltaTime;
            if (timerCooldown <= 0)
            {
                canAttack = true;
                timerCooldown = attackCooldown;
            }
        }

        // One handler runs per frame. hurt, dead and none have none, so hurt is left only through
        // the hurt animation's end callback.
        if (state == State.idle) UpdateIdle();
        else if (state == State.follow) UpdateFollowing();
        else if (state == State.attack) UpdateAttack();
        else if (state == State.walk) UpdateWalk();
        else if (state == State.teleport) UpdateTeleport();
        else if (state == State.move) UpdateMove();

        CheckGroundType();
        UpdateShading();
    }

    private void UpdateTeleport()
    {
        // In State.teleport this timer holds the hidden time, and the creature reappears when it
        // runs out.
        teleportTimer -= Time.deltaTime;
        if (teleportTimer < 0)
        {
            float minDist = 10;

            Vector3 telePos = transform.position;
            // The creature relocates only when it is within 10 units of player 0; farther away it
            // reappears where it was. The random scan location is snapped to the nav mesh within
            // 10 units using area mask 1, and if sampling fails the unsnapped point is used.
            if (GameUtil.GetDistanceToPlayer(0, transform.position) < minDist)
            {
                telePos = Minimap.RandomScanLocation();
                UnityEngine.AI.NavMesh.SamplePosition(telePos, out UnityEngine.AI.NavMeshHit hit, minDist, 1);
                if (hit.hit) telePos = hit.position;
            }

            transform.position = telePos;

            // The agent comes back before teleport-in plays, but the colliders stay off until
            // OnTeleportIn runs at that animation's end.
            agent.enabled = true;
            teleportTimer = info.teleportInterval;

            mainMeshRenderer.enabled = true;
            meshAnimator.enabled = true;
            meshAnimator.PlayAnimation("teleport-in", OnTeleportIn);
            SoundPlayer.PlaySound(audioSource, soundTeleportIn);
        }
    }

    private void UpdateWalk()
    {
        // Attacking takes priority over moving whenever the cooldown is over and the target is
        // both within ranged range and in sight.
        if (canAttack && TargetInCreatureRange() && TargetInSight())
        {
            Agent_Stop();
            Attack();
            return;
        }

        // A new goal is chosen only after the current path ends or the agent is stopped. Out of
        // range, the creature chases the target; in range, it wanders to a random nearby point. If
        // chasing fails, it simply stays in walk.
        if (!agent.hasPath || agent.isStopped)
        {
            if (!staticEnemy)
            {
                if (!TargetInCreatureRange())
                {
                    if (TryToFollowPlayer()) SetState(State.follow);
                }
                else GoToRandomLocationInRange();
            }
        }
    }

    private void UpdateIdle()
    {
        // An invisible player is ignored until the creature has taken damage.
        if (!damaged && player.IsInvisible()) return;

        // CheckForPlayer sets targetCreature directly for creatures off the ground layer, so those
        // attack from where they stand instead of following.
        if (targetCreature && targetCreature.Alive && canAttack)
        {
            Agent_Stop();
            Attack();
            return;
        }

        if (timerSeek > 0)
        {
            timerSeek -= Time.deltaTime;
        }

        if (timerSeek <= 0)
        {
            CheckForPlayer();
        }
    }

    private void CheckForPlayer()
    {
        // An alarmed creature notices the player even through invisibility.
        if (!Alarmed && player.IsInvisible()) return;

        Vector3 dir = player.transform.position - transform.position;

        if (dir.magnitude > seekRange) return;

        // The one-second seek delay starts only once the player is within range.
        timerSeek = 1;

        // Two rays run along the same line, one against the player layer and one against level
        // geometry. The player counts as seen when no wall is hit or the wall is farther than the
        // player. If a wall is hit but the player ray misses, the reported distance of 0 passes
        // the comparison, but the collider check below rejects the result.
        Physics.Raycast(transform.position + (Vector3.up * .5f), dir.normalized, out RaycastHit playerHit, seekRange, (int)Game.Defines.layers.player);
        Physics.Raycast(transform.position + (Vector3.up * .5f), dir.normalized, out RaycastHit levelHit, seekRange, (int)Game.Defines.layers.solidCollision);
        if (levelHit.collider == null || levelHit.distance > playerHit.distance)
        {
            if (playerHit.collider)
            {
                if (!Alarmed)
                {
                    SoundPlayer.PlaySound(audioSource, soundAlarm);
                    SetAlarmed();
                }

                // Ground creatures chase the player; others just keep the player as their target,
                // for UpdateIdle to attack.
                if (IsOnGroundLayer) FollowTarget(player);
                else targetCreature = player;
            }
        }
    }

    private void UpdateMove()
    {
        // Arriving within 0.1 units returns the creature to idle, but the seek check below still
        // runs this frame.
        if (agent.remainingDistance < .1f) SetState(State.idle);

        if (timerSeek > 0)
        {
            timerSeek -= Time.deltaTime;
        }

        if (timerSeek <= 0)
        {
            CheckForPlayer();
        }
    }

    public override void Command_MoveToPosition(Vector3 position)
    {
        // SetState(move) resumes the agent and plays the walk animation before the destination is
        // handed over.
        SetState(State.move);
        Agent_SetDestination(position);
    }

    protected override void OnDeAlarmed()
    {
        if (Alive) SetState(State.idle);
    }

    private void UpdateFollowing()
    {
        if (TargetInCreatureRange() && TargetInSight() && canAttack)
        {
            Agent_Stop();
            Attack();
            return;
        }
        // The creature re-paths every 0.5 s. If no destination toward the target can be set, it
        // falls back to wandering in walk.
        if (timerFollow > 0)
        {
            timerFollow -= Time.deltaTime;
        }
        if (timerFollow <= 0 && !staticEnemy)
        {
            timerFollow = .5f;
            if (!TryToFollowPlayer()) SetState(State.walk);
        }
    }

    /// <summary>
    /// Returns true only when a destination at targetCreature's current position was accepted. The
    /// path is then jittered by RandomizePath(.2f).
    /// </summary>
    private bool TryToFollowPlayer()
    {
        if (staticEnemy) return false;
        if (targetCreature == null) return false;
        if (!Agent_SetDestination(targetCreature.transform.position)) return false;
        RandomizePath(.2f);
        return true;
    }

    /// <summary>
    /// Straight-line distance test, strictly less than attackRangeRanged plus extraRange, and false
    /// with no target. For example, with a range of 8 a target 7.9 away passes and one 8.0 away
    /// fails.
    /// </summary>
    private bool TargetInCreatureRange(float extraRange = 0)
    {
        if (targetCreature == null) return false;

        Vector3 dir = (targetCreature.transform.position - transform.position);
        return dir.magnitude < info.attackRangeRanged + extraRange;
    }

    private void UpdateAttack()
    {
    }

    private bool CanAttackTarget()
    {
        if (attacking) return false;
        if (!canAttack) return false;
        return TargetInSight();
    }

    protected override void OnDamaged(Vector3 direction, int healthTaken, int armorTaken, bool showEffects, Creature attacker)
    {
        damaged = true;

        // Hurt-reaction chance is 10% during an attack and 30% otherwise. It never happens while
        // teleporting or frozen, or when hurtAnimation is empty.
        float chance = state == State.attack ? .1f : .3f;
        if (state != State.teleport && !Frozen && Random.Range(0f, 1f) < chance && hurtAnimation != "")
        {
            attacking = false;
            SoundPlayer.PlaySound(audioSource, soundDamage);
            SetState(State.hurt);
        }

        SpawnFx_Damaged(direction); // We need this so blood appears EVERY time this actor gets hit
    }

    private void OnHurtEnd()
    {
        Agent_Resume();

        // Resumes by attacking at once if the target is in range, otherwise by chasing it;
        // canAttack is not consulted here.
        if (TargetInCreatureRange()) Attack();
        else SetState(State.follow);
    }

    public void OnFire()
    {
        // The aim point is the target's center transform if it has one, else the target's
        // position, else the last stored aim point.
        Vector3 targetPosition;
        if (targetCreature) targetPosition = targetCreature.transform.position;
        else targetPosition = this.firePos;

        if (targetCreature && targetCreature.center) targetPosition = targetCreature.center.position;

        // This local muzzle position, 0.4 above WeaponCenter, shadows the field; the field instead
        // keeps the aim point for shots without a target.
        Vector3 firePos = WeaponCenter.position + Vector3.up * .4f;

        this.firePos = targetPosition;

        SoundPlayer.PlaySound(audioSource, soundAttack, 1, Random.Range(.9f, 1.1f));
        Vector3 fireDir = targetPosition - firePos;
        if (projectileAngles != null && projectileAngles.Length > 0)
        {
            int attackIndex = Mathf.Min(projectileAngles.Length - 1, attackSequence);

            fireDir = Quaternion.AngleAxis(projectileAngles[attackIndex], Vector3.up) * fireDir;
        }

        // Projectiles spawn 0.1 units along world forward from the muzzle, carrying this
        // creature's team and RangedDamage.
        if (projectileFollowTarget)
            GameUtil.SpawnProjectile_Follow(projectile, firePos + Vector3.forward * .1f, targetCreature.gameObject, fireDir, info.team, RangedDamage);
        else
            GameUtil.SpawnProjectile(projectile, firePos + Vector3.forward * .1f, fireDir, info.team, RangedDamage);

        attackSequence++;
    }

    /// <summary>
    /// Runs when the attack animation ends. It resets the shot index, then ground creatures go to
    /// walk, which picks a random destination, and others go idle.
    /// </summary>
    private void OnAttackEnd()
    {
        attackSequence = 0;
        attacking = false;
        if (IsOnGroundLayer) SetState(State.walk);
        else SetState(State.idle);
    }

    /// <summary>
    /// At the end of teleport-out, the mesh is hidden and its animation stopped while the creature
    /// is away.
    /// </summary>
    private void OnTeleport()
    {
        mainMeshRenderer.enabled = false;
        meshAnimator.enabled = false;
    }

    /// <summary>
    /// Restores the colliders turned off by SetState(teleport) and restarts the interval to the
    /// next teleport. It then attacks if the target is in sight, without checking the cooldown.
    /// </summary>
    private void OnTeleportIn()
    {
        creatureCollider.enabled = true;
        creatureSolidCollider.enabled = true;
        teleportTimer = info.teleportInterval;
        if (TargetInSight()) Attack();
        else SetState(State.idle);
    }

    private void SetState(State newState)
    {
        // Re-entering the current state does nothing, so entry actions fire only on a real change.
        if (state == newState) return;
        state = newState;

        if (state == State.idle) meshAnimator.PlayAnimation(idleAnimation);
        if (state == State.teleport)
        {
            Agent_Stop();
            agent.enabled = false;
            meshAnimator.PlayAnimation("teleport-out", OnTeleport);
            SoundPlayer.PlaySound(audioSource, soundTeleportOut);

            creatureCollider.enabled = false;
            creatureSolidCollider.enabled = false;
            // From here on, teleportTimer counts the hidden time that UpdateTeleport reads.
            teleportTimer = info.teleportHiddenTime;
        }

        if (state == State.follow)
        {
            meshAnimator.PlayAnimation(walkAnimation);
            timerFollow = .1f;
        }

        if (state == State.move)
        {
            Agent_Resume();
            meshAnimator.PlayAnimation(walkAnimation);
            timerFollow = .25f;
        }

        if (state == State.hurt)
        {
            Agent_Stop();
            meshAnimator.PlayAnimation(hurtAnimation, () => { OnHurtEnd(); });
        }

        if (state == State.walk)
        {
            // Walk needs a random destination within 6 units; if none can be found, the creature
            // falls back to idle through a recursive call.
            if (Agent_MoveToRandomDestination(6)) meshAnimator.PlayAnimation(walkAnimation);
            else SetState(State.idle);
        }
    }

    private void GoToRandomLocationInRange()
    {
        if (staticEnemy) return;
        // Picks a point with RandomPositionInRange(position, 4, 4) and snaps it to the nav mesh
        // within 4 units. With no nav mesh nearby, the creature switches to follow instead of
        // moving.
        targetLocation = GameUtil.RandomPositionInRange(transform.position, 4, 4);
        UnityEngine.AI.NavMesh.SamplePosition(targetLocation, out UnityEngine.AI.NavMeshHit hit, 4, 1);
        if (hit.hit) targetLocation = hit.position;
        else
        {
            SetState(State.follow);
            return;
        }

        Agent_SetDestination(targetLocation, false);
        Agent_Resume();
        RandomizePath(.2f);
    }

    public void Attack()
    {
        Agent_Stop();
        // attack has no entry action in SetState, so the animation, its end callback and the
        // cooldown are set up here. The cooldown then runs in Update in parallel with the
        // animation.
        SetState(State.attack);
        meshAnimator.PlayAnimation(attackAnimation, () => { OnAttackEnd(); });
        attacking = true;
        canAttack = false;
        timerCooldown = attackCooldown;
    }

    public void FollowTarget(Creature creature)
    {
        targetCreature = creature;
        SetState(State.follow);
        // A static enemy still enters follow and keeps the target, but never gets a destination.
        if (staticEnemy) return;
        Agent_SetDestination(targetCreature.transform.position);
        RandomizePath(.2f);
    }

    protected override void OnKilled()
    {
        creatureCollider.enabled = false;
        Agent_Stop();

        // The brutal death sound plays only when one is assigned; otherwise the normal death sound
        // plays.
        if (BrutallyKilled && soundDieBrutal != null) SoundPlayer.PlaySound(audioSource, soundDieBrutal);
        else SoundPlayer.PlaySound(audioSource, soundDie);


        // dead has no handler in Update, so the creature stops acting.
        SetState(State.dead);
        SpawnFx_Killed();

        meshAnimator.PlayAnimation(dieAnimation, () => { OnDeathAnimationEnds(); });
        creatureCollider.enabled = false;

    }

    protected override void OnBrutallyKilled()
    {
        meshAnimator.PlayAnimation(brutalDeathAnimation);

        // The spill effect is delayed 0.35 s, and the coroutine checks the gore setting and
        // CanSpawnSpillFx again when it fires.
        if (CanSpawnSpillFx)
            StartCoroutine(SpawnDieGroundFxWithDelay(.35f));

        if (shadow) shadow.gameObject.SetActive(false);
    }

    IEnumerator SpawnDieGroundFxWithDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (GameSettings.GoreAmount > 0 && CanSpawnSpillFx && GameUtil.Gore_SpawnSpill_Roll())
        {
            Instantiate(info.fxSpill, transform.position, Quaternion.identity);
        }
    }

    private void OnDeathAnimationEnds()
    {
        SoundPlayer.PlaySound(audioSource, soundHitGround);
        SpawnFx_OnDeathAnimation();
    }

    protected override bool CanFreeze => state != State.teleport;

    protected override void OnFrozen(bool set)
    {
        // The agent is off while frozen and, once thawed, returns only on the ground layer.
        if (agent) agent.enabled = IsOnGroundLayer && !set;
        if (set)
        {
            meshAnimator.SetFrame(frozenFrame);
            meshAnimator.enabled = false;
        }
        else
        {
            meshAnimator.enabled = true;
            if (!Alive) return;

            state = State.none; // hack to make the set state work
            // On thaw, a living creature restarts its AI: follow if the target is within seekRange
            // and it is on the ground layer, otherwise idle.
            if (TargetInRange(seekRange) && IsOnGroundLayer) SetState(State.follow);
            else SetState(State.idle);
        }
    }

    protected bool TargetInSight()
    {
        // Uses the ranged attack range as the sight distance.
        return TargetInSight(info.attackRangeRanged);
    }

    protected override string SaveObject_AdditionalInfo()
    {
        // Eleven fields, each preceded by '=', in a fixed order: state, target marker, attacking,
        // damaged, canAttack, targetLocation, three timers, firePos and the animator string.
        // Timers are stored as whole hundredths, so 0.237 s saves as 23 and loads as 0.23.
        return string.Concat("="
                    + ((int)state)
                    + "=" + (targetCreature ? targetCreature.UID : "x")
                    + "=" + (attacking ? "1" : "0")
                    + "=" + (damaged ? "1" : "0")
                    + "=" + (canAttack ? "1" : "0")
                    + "=" + SaveGame.Vector3ToString(targetLocation)
                    + "=" + ((int)(timerFollow*100))
                    + "=" + ((int)(timerCooldown*100))
                    + "=" + ((int)(timerSeek*100))
                    + "=" + SaveGame.Vector3ToString(firePos)
                    , "=", meshAnimator.SaveString);
    }

    protected override void LoadObject_AdditionalInfo(ref string[] val, int idx)
    {
        // Fields are read at idx to idx+10 in the save order. SetState runs first, so the chosen
        // state's entry actions happen before the animator string is restored.
        SetState((State)int.Parse(val[idx]));

        if (val[idx + 1] != "x")
        {
            // Any saved target reloads as Level.Player1; the saved UID itself is not read.
            targetCreature = Level.Player1;
        }

        attacking = val[idx + 2] == "1";
        damaged = val[idx + 3] == "1";
        canAttack = val[idx + 4] == "1";
        targetLocation = SaveGame.StringToVector3(val[idx + 5]);
        timerFollow = (int.Parse(val[idx + 6])) / 100f;
        timerCooldown = (int.Parse(val[idx + 7])) / 100f;
        timerSeek = (int.Parse(val[idx + 8])) / 100f;

        firePos = SaveGame.StringToVector3(val[idx + 9]);
        meshAnimator.LoadSaveString(val[idx + 10]);

        // An attack or hurt animation still playing after a load gets its end handler attached
        // again, so the state can still be left.
        if (state == State.attack)
        {
            if (meshAnimator.Playing) meshAnimator.SetOnAnimationEndCallback(OnAttackEnd);
        }

        if (state == State.hurt)
        {
            if (meshAnimator.Playing) meshAnimator.SetOnAnimationEndCallback(OnHurtEnd);
        }

        if (data.currentHealth == -63)
        {
            meshAnimator.Stop();
            mainMeshRenderer.gameObject.SetActive(false);
        }
        else if (!Alive)
        {
            // A dead creature whose death animation has finished is posed on its last frame,
            // brutal or normal.
            if (!meshAnimator.Playing)
            {
                meshAnimator.SetLastFrameFromAnimation(BrutallyKilled ? brutalDeathAnimation : dieAnimation);
            }
        }
    }

    /// <summary>
    /// The integer values are what the save string stores and what loading casts back.
    /// </summary>
    private enum State
    {
        none = -1,
        idle = 0,
        follow = 1,
        walk = 2,
        attack = 3,
        hurt = 4,
        dead = 5,
        teleport = 6,
        move = 7
    }
}
