/*
 * Runs an elite melee creature as a state machine. Update calls a handler each frame for the idle,
 * follow, attack and move states. The ranged, hurt and buff states move on through animation-end
 * callbacks and public event methods such as OnAttack, OnRangedFire and OnBuff. SetState is the
 * one place that sets the nav agent, the animation and the enemy scanner for a state. The creature
 * finds the player by range and raycast, then chases and either swings in melee or fires a
 * shockwave projectile on a cooldown. While alarmed it buffs scanned creatures and keeps a list of
 * them, so it can remove those buffs when it dies. Save and load write state, flags, timers and
 * buffed UIDs as '='-separated fields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class CreatureMeleeElite : Creature
{
    /// <summary>
    /// The numeric values are written to and parsed from save strings, so they must not change.
    /// </summary>
    private enum State
    {
        none = -1,
        idle = 0,
        follow = 1,
        attack = 2,
        ranged = 3,
        hurt = 4,
        dead = 5,
        move = 6,
        buff = 7,
    }

    [Header("Links")]
    [SerializeField] private MeshAtlasAnimation meshAnimator;
    /// <summary>
    /// Active only in the follow and attack states (see SetState); its objects list is what
    /// AnyValidToBuffTargets and OnBuff read.
    /// </summary>
    [SerializeField] private ObjectScanner enemyScanner;
    [SerializeField] private GameObject prefabProjectile;

    [Header("Animations")]
    [SerializeField] private string idleAnimation;
    [SerializeField] private string walkAnimation;
    [SerializeField] private string attackAnimation;
    [SerializeField] private string rangedAnimation;
    [SerializeField] private string hurtAnimation;
    [SerializeField] private string dieAnimation;
    [SerializeField] private string buffAnimation;
    [SerializeField] private ShakeInfo rangedShakeInfo;

    [SerializeField] private AudioClip soundAlarm;
    [SerializeField] private AudioClip[] soundAttack;
    [SerializeField] private AudioClip soundDamage;
    [SerializeField] private AudioClip soundShockwavePrepare;
    [SerializeField] private AudioClip soundShockwave;
    [SerializeField] private AudioClip soundBuff;
    [SerializeField] private AudioClip soundHitGround;

    [Header("Settings")]
    [SerializeField] private float seekRange = 10.0f;
    /// <summary>
    /// Added to the melee range by OnAttack and OnAttackEnd, so a hit still lands on a target that
    /// has moved slightly past the range TargetInCreatureRange used to start the swing.
    /// </summary>
    [SerializeField] private float hitRangeOffset = 0.1f;
    [SerializeField] private float attackCooldown = 0.5f;
    [SerializeField] private float rangedCooldown = 10.0f;
    [SerializeField] private float buffCooldown = 3.0f;
    [SerializeField] private float buffRange = 3.0f;
    [SerializeField] private string brutalAnimation = "";

    [Header("Sounds")]
    [SerializeField] private RangeFloat soundPitch = new RangeFloat(1.0f, 1.0f);

    /// <summary>
    /// Starts at none so the first SetState(idle) is not skipped by SetState's same-state check.
    /// </summary>
    private State state = State.none;
    private IntervalTimer followTimer = new IntervalTimer();
    private IntervalTimer seekTimer = new IntervalTimer();
    private IntervalTimer cooldownTimer = new IntervalTimer();
    /// <summary>
    /// Creatures this one has buffed. The list stops a creature being buffed twice, tells
    /// AnyValidToBuffTargets who is still unbuffed, and is walked in OnKilled to strip the buffs.
    /// </summary>
    private List<Creature> buffedEnemies = new List<Creature>();
    private List<Creature> creaturesInRange = new List<Creature>();

    /// <summary>
    /// Counts down only while alarmed. OnStart sets it to buffCooldown, so the first buff needs
    /// that many seconds of alarm.
    /// </summary>
    private float buffTimer = 0;
    /// <summary>
    /// Starts at 0, so the first shockwave can fire as soon as the target is in ranged range.
    /// </summary>
    private float rangedTimer = 0;

    Creature player;
    /// <summary>
    /// True while a swing or shockwave is in progress. UpdateAttack waits on it, and OnAttackEnd or
    /// OnRangedFire clears it.
    /// </summary>
    bool attacking = false;
    /// <summary>
    /// Once set by any damage it is never cleared, so UpdateIdle stops ignoring an invisible
    /// player.
    /// </summary>
    bool damaged = false;
    /// <summary>
    /// Target position captured when the shockwave starts, used as the aim point if the target is
    /// gone by the fire frame.
    /// </summary>
    Vector3 firePos = Vector3.zero;

    protected override MeshAtlasAnimation CreatureMeshAnimator
    {
        get
        {
            return meshAnimator;
        }
    }

    protected override void OnStart()
    {
        // When Loaded is set, timers and state have already come from LoadObject_AdditionalInfo
        // and are left alone. Only the player lookup below always runs.
        if (!Loaded)
        {
            seekTimer.Initialize(1.0f, 0.0f);
            followTimer.Initialize(0.5f, 0.0f); 
            // The cooldown timer paces repeat swings in UpdateAttack.
            cooldownTimer.Initialize(attackCooldown, 0.0f);
            buffTimer = buffCooldown;
            if (state == State.none)
            {
                SetState(State.idle);
            }
        }

        player = Level.GetPlayer(0);
    }

    private void Update()
    {
        // These early returns run before any state logic, so timers also pause while dead, frozen
        // or in a cinematic.
        if (!Alive)
        {
            return;
        }

        if (CinematicHud.IsOn)
        {
            return;
        }

        if (Frozen)
        {
            return;
        }

        // A dead player drops the creature to idle and stops all further logic, including buffs.
        if (player && !player.Alive)
        {
            if (state != State.idle)
            {
                SetState(State.idle);
            }
            return;
        }

        // Ranged, hurt, buff and dead have no per-frame handler; animation callbacks end them.
        if (state == State.idle)
        {
            UpdateIdle();
        }
        else if (state == State.follow)
        {
            UpdateFollowing();
        }
        else if (state == State.attack)
        {
            UpdateAttack();
        }
        else if (state == State.move)
        {
            UpdateMove();
        }

        if (buffTimer > 0 && Alarmed)
        {
            buffTimer -= Time.deltaTime;
        }

        if (rangedTimer > 0 && Alarmed)
        {
            rangedTimer -= Time.deltaTime;
        }

        if (Alarmed)
        {
            // Buffing can only start from follow or idle, so it never cuts into a swing, shockwave
            // or hurt. The cooldown restarts at once.
            if (state == State.follow || state == State.idle)
            {
                if (buffTimer <= 0 && AnyValidToBuffTargets())
                {
                    SetState(State.buff);
                    buffTimer = buffCooldown;
                }
            }
        }

        CheckGroundType();
        UpdateShading();
    }

    private void UpdateIdle()
    {
        // An invisible player is ignored until this creature has been damaged.
        if (player && !damaged && player.IsInvisible())
        {
            return;
        }

        CheckForPlayer();
    }

    private void UpdateMove()
    {
        // Arrival within 0.1 units returns to idle, but the player check below can still start a
        // chase in the same frame.
        if (agent.remainingDistance < 0.1f)
        {
            SetState(State.idle);
        }

        if (followTimer.Ticks())
        {
            CheckForPlayer();
        }
    }

    private void CheckForPlayer()
    {
        if (!Alarmed && player.IsInvisible())
        {
            return;
        }

        Vector3 dir = player.transform.position - transform.position;
        
        // Distance is checked first so the raycasts run only for a player within seekRange.
        if (dir.magnitude > seekRange)
        {
            return;
        }

        RaycastHit hitPlayer;
        // Casts the same ray twice from half a unit up, once against the player layer and once
        // against the wall layer.
        Physics.Raycast(transform.position + Vector3.up * 0.5f, dir.normalized, out hitPlayer, seekRange, Game.Defines.layers.player);

        RaycastHit hitWall;
        Physics.Raycast(transform.position + Vector3.up * 0.5f, dir.normalized, out hitWall, seekRange, Game.Defines.layers.wall);

        // The player counts as seen when no wall is hit or the wall is farther than the player.
        // For example, a wall at 4 and the player at 6 blocks the view. If the player ray misses,
        // its collider is null and the inner check rejects it.
        if (hitWall.collider == null || hitWall.distance > hitPlayer.distance)
        {
            if (hitPlayer.collider)
            {
                if (!Alarmed)
                {
                    // The alarm sound plays only on the first sighting, before SetAlarmed.
                    SoundPlayer.PlaySound(audioSource, soundAlarm, 1.0f, soundPitch.Random);
                    SetAlarmed(true);
                }

                FollowTarget(player);
            }
        }
    }

    private void UpdateFollowing()
    {
        // Repaths every 0.5 s. SetState(follow) primes this timer to 99%, so the first repath
        // comes almost at once.
        if (followTimer.Ticks())
        {
            if (targetCreature == null)
            {
                SetState(State.idle);
                return;
            }

            if (!Agent_SetDestination(targetCreature.transform.position))
            {
                SetState(State.idle);
                return;
            }

            RandomizePath(0.2f);
        }

        // Melee is checked before ranged, so a target in melee range never draws a shockwave.
        if (TargetInCreatureRange() == true)
        {
            Agent_Stop();
            Attack();
            return;
        }

        if (rangedTimer <= 0 && TargetInRange(info.attackRangeRanged) == true)
        {
            Ranged();
            return;
        }
    }

    private bool TargetInCreatureRange(float extraRange = 0)
    {
        if (targetCreature == null)
        {
            return false;
        }

        // Uses full 3D distance with a strict less-than. For example, a melee range of 1.5 rejects
        // a target exactly 1.5 units away.
        return (targetCreature.transform.position - transform.position).magnitude < (info.attackRangeMelee + extraRange);
    }

    private void UpdateAttack()
    {
        if (attacking)
        {
            return;
        }

        // Only after the swing is over and attackCooldown has elapsed is the range checked again:
        // swing if still close, otherwise resume the chase.
        if (cooldownTimer.Ticks())
        {
            if (TargetInCreatureRange()) 
            {
                Attack();
                return;
            }

            SetState(State.follow);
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
        damaged = true;

        // Hurt can never interrupt an attack. Otherwise a roll below 0.1 (for example 0.05) plays
        // hurt, unless the creature is using ranged or buff, is frozen, or has no hurt animation.
        float hurtChance = state == State.attack ? 0.0f : 0.1f;

        if (state != State.ranged && state != State.buff && !Frozen && Random.Range(0.0f, 1.0f) < hurtChance && hurtAnimation != "")
        {
            SoundPlayer.PlaySound(audioSource, soundDamage, 1.0f, soundPitch.Random);
            SetState(State.hurt);
        }

        SpawnFx_Damaged(direction);
    }

    private void OnHurtEnd()
    {
        // After being hurt it swings at once if in range, otherwise it resumes the chase.
        if (TargetInCreatureRange()) 
        {
            Attack();
            return;
        }
        SetState(State.follow);
    }

    public void OnWeaponSwing()
    {
        SoundPlayer.PlaySound(audioSource, ref SoundPlayer.SoundBank.weaponSwing);
    }

    public void OnAttack()
    {
        // Called on the hit frame of the attack animation. Damage applies only if the target is
        // still within melee range plus hitRangeOffset.
        if (TargetInRange(info.attackRangeMelee + hitRangeOffset))
        {
            int adjustedDamage = GameUtil.GetAdjustedDamage(MeleeDamage);
            targetCreature.Damage(adjustedDamage, transform.position, ElementalEffect.none, true, null, this);
        }
    }

    private void OnAttackEnd()
    {
        attacking = false;

        // Keeps swinging while the target stays within the widened range, otherwise it chases.
        if (TargetInRange(info.attackRangeMelee + hitRangeOffset))
        {
            Attack();
            return;
        }
        
        SetState(State.follow);
    }

    private void SetState(State newState)
    {
        // Because a same-state call returns here, Attack plays its animation itself so chained
        // swings restart it.
        if (state == newState)
        {
            return;
        }

        state = newState;

        // The scanner is on only while chasing or attacking, so buff targets are gathered during
        // combat.
        enemyScanner.gameObject.SetActive(state == State.follow || state == State.attack);

        if (state == State.idle)
        {
            Agent_Stop();
            meshAnimator.PlayAnimation(idleAnimation);
        }

        if (state == State.follow)
        {
            Agent_Resume();
            meshAnimator.PlayAnimation(walkAnimation);
            // Priming the timer to 99% makes the next Ticks fire almost immediately, giving a
            // fresh path right after the switch.
            followTimer.SetCurrentTimePercent(0.99f);
        }

        if (state == State.move)
        {
            Agent_Resume();
            meshAnimator.PlayAnimation(walkAnimation);
            followTimer.SetCurrentTimePercent(0.99f);
        }

        if (state == State.ranged)
        {
            SoundPlayer.PlaySoundOnPosition(soundShockwavePrepare, transform.position, 1.0f, 1.0f, 5.0f);
            Agent_Stop();
            meshAnimator.PlayAnimation(rangedAnimation, () => { OnRangedEnd(); });
            // The shockwave cooldown starts when the shockwave starts, not when it ends.
            rangedTimer = rangedCooldown;
        }

        if (state == State.hurt)
        {
            Agent_Stop();
            meshAnimator.PlayAnimation(hurtAnimation, () => { OnHurtEnd(); });
        }

        if (state == State.buff)
        {
            Agent_Stop();
            // No end callback is set here; OnBuffEnd returns the creature to idle.
            meshAnimator.PlayAnimation(buffAnimation);
        }
    }

    public void Attack()
    {
        audioSource.Stop();
        // soundAttack must hold at least one clip, since Random.Range(0, Length) picks an index in
        // it.
        audioSource.clip = soundAttack[Random.Range(0, soundAttack.Length)];
        audioSource.Play();
        audioSource.PlayOneShot(Game.Sounds.swingReady);

        SetState(State.attack);
        // Played outside SetState because chained swings are already in the attack state, and
        // SetState would do nothing.
        meshAnimator.PlayAnimation(attackAnimation, () => { OnAttackEnd(); });
        attacking = true;
    }

    public void Ranged()
    {
        firePos = targetCreature.transform.position;

        SetState(State.ranged);
        attacking = true;
    }

    public void OnRangedFire()
    {
        audioSource.PlayOneShot(soundShockwave);
        attacking = false;
        CameraShake.Shake(rangedShakeInfo, 1);

        // Falls back to the position captured in Ranged if the target no longer exists, then
        // levels it to the fire height.
        Vector3 rangedTargetPosition = targetCreature ? targetCreature.transform.position : firePos;
        Vector3 firePosition = transform.position + Vector3.up * 0.4f;
        rangedTargetPosition.y = firePosition.y;
        firePos = rangedTargetPosition;

        // With a live target the direction uses its current position, not the levelled one.
        // Without a target it aims at the levelled fallback point.
        Vector3 dir = (targetCreature ? targetCreature.transform.position : rangedTargetPosition) - transform.position;

        GameUtil.SpawnProjectile(prefabProjectile, firePosition + Vector3.forward * 0.1f, dir, info.team, RangedDamage);
        GameUtil.SpawnParticles(Game.Defines.particlesBank.stoneDebris, 2, transform.position + Vector3.up * 0.05f, new Vector3(0.1f, 0, 0.1f));
    }

    private void OnRangedEnd()
    {
        SetState(State.follow);
    }

    public void FollowTarget(Creature creature)
    {
        targetCreature = creature;

        // targetCreature is set even when no path is found, but the state switches to follow only
        // when the agent accepts the destination.
        if (agent && Agent_SetDestination(targetCreature.transform.position))
        {
            RandomizePath(0.2f);
            SetState(State.follow);
        }
    }

    protected override void OnBrutallyKilled()
    {
        meshAnimator.PlayAnimation(brutalAnimation);

        if (CanSpawnSpillFx)
        {
            // Ground spill is delayed 0.35 s to follow the brutal animation; the coroutine checks
            // the conditions again after the wait.
            StartCoroutine(SpawnDieGroundFxWithDelay(0.35f));
        }

        if (shadow)
        {
            shadow.gameObject.SetActive(false);
        }
    }

    public void OnBuff()
    {
        audioSource.PlayOneShot(soundBuff);

        foreach (GameObject g in enemyScanner.objects)
        {
            // Skips itself and non-creatures, and buffs each creature once. Already buffed ones
            // are not buffed again.
            if (g == gameObject)
            {
                continue;
            }
            Creature creature = g.GetComponent<Creature>();
            if (creature == null)
            {
                continue;
            }

            if (!buffedEnemies.Contains(creature))
            {
                creature.ApplyBuff(info.castingBuff, -1, gameObject);
                buffedEnemies.Add(creature);
            }
        }
        // Clearing and disabling the scanner empties its list until follow or attack turns it on
        // again, which blocks an immediate re-buff.
        enemyScanner.Clear();
        enemyScanner.gameObject.SetActive(false);
    }

    public void OnBuffEnd()
    {
        SetState(State.idle);
    }

    private IEnumerator SpawnDieGroundFxWithDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        // The conditions are checked again after the wait, since settings or spill eligibility may
        // have changed meanwhile.
        if (GameSettings.GoreAmount > 0 && CanSpawnSpillFx && GameUtil.Gore_SpawnSpill_Roll())
        {
            Instantiate(info.fxSpill, transform.position, Quaternion.identity);
        }
    }

    protected override void OnKilled()
    {
        SoundPlayer.PlaySound(audioSource, soundDie, 1.0f, soundPitch.Random);
        SetState(State.dead);
        SpawnFx_Killed();
        meshAnimator.PlayAnimation(dieAnimation, () =>{ OnDeathAnimationEnds(); });

        creatureCollider.enabled = false;

        foreach (Creature buffedCreature in buffedEnemies)
        {
            if (buffedCreature == null)
            {
                continue;
            }

            // Removes the buff only where this creature still owns it, leaving the same buff from
            // another caster in place.
            if (buffedCreature.HasOwnersBuff(info.castingBuff, gameObject))
            {
                buffedCreature.RemoveBuff(info.castingBuff);
            }
        }
        buffedEnemies.Clear();
    }

    private void OnDeathAnimationEnds()
    {
        SoundPlayer.PlaySound(audioSource, soundHitGround);
        SpawnFx_OnDeathAnimation();
    }

    protected override string SaveObject_AdditionalInfo()
    {
        string str = "";

        // Fields in order: state, target UID or "x", attacking, damaged, then the follow, seek and
        // cooldown timers in truncated hundredths. For example, 0.457 s is saved as 45 and loads
        // as 0.45.
        str = "=" + ((int)state).ToString()
            + "=" + (targetCreature ? targetCreature.UID : "x")
            + "=" + (attacking ? "1" : "0")
            + "=" + (damaged ? "1" : "0")
            + "=" + ((int)(followTimer.CurrentTime * 100)).ToString()
            + "=" + ((int)(seekTimer.CurrentTime * 100)).ToString()
            + "=" + ((int)(cooldownTimer.CurrentTime * 100)).ToString();

        str += "=";
        for (int i = 0; i < buffedEnemies.Count; i++)
        {
            // Dead or destroyed creatures are left out. If the last one is skipped a trailing '*'
            // remains, which the loader's RemoveEmptyEntries discards.
            if (buffedEnemies[i] == null || !buffedEnemies[i].Alive)
            {
                continue;
            }
            str += buffedEnemies[i].UID.ToString();
            if (i < buffedEnemies.Count - 1)
            {
                str += "*";
            }
        }

        return str + "=" + meshAnimator.SaveString;
    }

    protected override void LoadObject_AdditionalInfo(ref string[] val, int idx)
    {
        if (meshAnimator)
        {
            // Stopped before SetState, which starts the state's animation; the saved animation is
            // applied after it.
            meshAnimator.Stop();
        }

        SetState((State)int.Parse(val[idx + 0]));

        if (val[idx + 1] != "x")
        {
            // Any saved target is restored as Level.Player1, whatever UID was stored.
            targetCreature = Level.Player1;
        }
        if (state == State.follow && targetCreature)
        {
            FollowTarget(targetCreature);
        }

        attacking = val[idx + 2] == "1";
        damaged = val[idx + 3] == "1";

        followTimer.SetTime(int.Parse(val[idx + 4]) / 100.0f);
        seekTimer.SetTime(int.Parse(val[idx + 5]) / 100.0f);
        cooldownTimer.SetTime(int.Parse(val[idx + 6]) / 100.0f);

        foreach (string uid in val[idx + 7].Split('*', System.StringSplitOptions.RemoveEmptyEntries))
        {
            // Searches every Creature in the scene for each saved UID.
            Creature creature = System.Array.Find(FindObjectsOfType<Creature>(), x => x.UID == uid);
            if (creature && !buffedEnemies.Contains(creature))
            {
                buffedEnemies.Add(creature);
            }
        }

        // Loaded after SetState so the saved frame replaces the animation SetState just started.
        meshAnimator.LoadSaveString(val[idx + 8]);

        // Animation-end callbacks are not in the save string, so the ones that end each state are
        // attached again here.
        if (state == State.ranged)
        {
            meshAnimator.SetOnAnimationEndCallback(OnRangedEnd);
        }

        if (state == State.attack && meshAnimator.Playing)
        {
            meshAnimator.SetOnAnimationEndCallback(OnAttackEnd);
        }

        if (state == State.hurt && meshAnimator.Playing)
        {
            meshAnimator.SetOnAnimationEndCallback(OnHurtEnd);
        }

        if (data.currentHealth == -63)
        {
            meshAnimator.Stop();
            mainMeshRenderer.gameObject.SetActive(false);
            return;
        }

        // A dead creature whose animation has finished is held on the last frame of its brutal or
        // normal death animation.
        if (!Alive && !meshAnimator.Playing)
        {
            meshAnimator.Stop();
            meshAnimator.SetLastFrameFromAnimation(BrutallyKilled ? brutalAnimation : dieAnimation);
        }
    }

    protected override void OnDeAlarmed()
    {
        if (Alive)
        {
            SetState(State.idle);
        }
    }

    protected override void OnFrozen(bool set)
    {
        // The nav agent is off while frozen and the mesh is held on frozenFrame.
        agent.enabled = !set;

        if (set)
        {
            meshAnimator.Stop();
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

            // Resetting to none makes sure SetState does not skip, so the agent and animation are
            // set again even if the state does not change.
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

    /// <summary>
    /// True when any scanned object other than itself is not yet in buffedEnemies.
    /// </summary>
    private bool AnyValidToBuffTargets()
    {
        if (enemyScanner.objects.Count == 0)
        {
            return false;
        }

        foreach (GameObject g in enemyScanner.objects)
        {
            if (g == gameObject)
            {
                continue;
            }

            Creature creature = buffedEnemies.Find(x => x.gameObject == g);
            if (creature == null)
            {
                return true;
            }
        }

        return false;
    }

    public override void Command_MoveToPosition(Vector3 position)
    {
        // The state is set first so the agent is resumed before it gets the new destination.
        SetState(State.move);
        Agent_SetDestination(position);
    }
}
