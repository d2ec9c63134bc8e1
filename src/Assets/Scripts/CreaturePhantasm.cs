/*
 * Controls a floating ranged phantasm that idles until it has a line to the player within 20
 * units, then roams near its spawn point and fires projectiles on a cooldown. Update and
 * FixedUpdate dispatch on the current State: Update steers the roaming motion, FixedUpdate turns
 * the roam direction away from nearby solid geometry. SetState records the previous state so a
 * hurt animation can return to it. Death switches off movement components and turns on gravity
 * until OnGroundHit; the same shutdown is applied again when a dead phantasm is loaded from a
 * save.
 */
using UnityEngine;
using static Game;
using UnityEngine.Events;


public class CreaturePhantasm : Creature
{
    [SerializeField] MeshAtlasAnimation meshAnimator = default;
    [SerializeField] RangeFloat roamInterval;
    [SerializeField] GameObject projectile = default;
    [SerializeField] Floating floating = default;
    [SerializeField] GravityObject gravity = default;
    [SerializeField] ParticleSystem ashParticles = default;
    [SerializeField] CharacterController controller = default;
    [SerializeField] float easing = 4f;
    [SerializeField] float attackInterval = 3f;
    [SerializeField] AudioClip soundHitGround = default;
    [SerializeField] AudioClip soundAttack = default;
    [SerializeField] bool projectileFollow = true;

    [SerializeField] bool alwaysRoam = false;

    protected override MeshAtlasAnimation CreatureMeshAnimator { get { return meshAnimator; } }

    float attackCooldown = 0f;

    enum State { Idle, Follow, Roam, Attack, Falling, Dead, Hurt }

    State state = State.Idle;

    float roamTimer = 0f;

    Vector3 startPos;

    State previous = State.Idle;
    Vector3 roamTargetDirection = Vector3.zero;
    Vector3 roamCurrentDirection = Vector3.zero;

    protected override void OnStart()
    {
        startPos = transform.position;
        // The first shot can come after a tenth of the interval, e.g. 0.3 seconds for an interval
        // of 3.
        attackCooldown = attackInterval * 0.1f;

        if (alwaysRoam)
        {
            SetState(State.Roam);
        }
    }

    void Update()
    {
        switch (state)
        {
            case State.Idle: UpdateIdle(); break;
            case State.Follow: UpdateFollow(); break;
            case State.Roam: UpdateRoam(); break;
        }
    }

    void UpdateIdle()
    {
        // Aims at a point 0.4 units above the player's position; the ray uses only the player
        // layer mask.
        Vector3 direction = (Level.Player1.transform.position + Vector3.up * 0.4f) - transform.position;


        if (direction.magnitude > 20f)
        {
            return;
        }

        if (Physics.Raycast(transform.position, direction.normalized, 20f, (int)Defines.layers.player))
        {
            SetAlarmed(true);
            SetState(State.Roam);
            targetCreature = Level.Player1;
        }
    }

    void UpdateFollow()
    {
    }

    void UpdateRoam()
    {
        if (attackCooldown > 0f)
        {
            attackCooldown -= Time.deltaTime;
        }

        // Attack does not change state, so the phantasm keeps roaming while the fire animation
        // plays. Phantasms with alwaysRoam never shoot.
        if (!alwaysRoam && attackCooldown <= 0f && TargetInSight(info.attackRangeRanged))
        {
            Attack();
        }

        // Eases the current direction toward the target direction; e.g. easing 4 at 60 frames per
        // second moves it about 7 percent of the way each frame.
        roamCurrentDirection = Vector3.Lerp(roamCurrentDirection, roamTargetDirection, Time.deltaTime * easing);
        Vector3 move = roamCurrentDirection * info.moveSpeed * Time.deltaTime;

        // vector from current enemy position to its start position
        Vector3 directionFromCurrentPosToStart = (startPos - (transform.position + move)).normalized;

        // if we are pass the limit, reverse;
        if ((startPos - (transform.position + move)).magnitude > 3f)
        {
            roamCurrentDirection = Vector3.Reflect(roamCurrentDirection, directionFromCurrentPosToStart);
            move = roamCurrentDirection * info.moveSpeed * Time.deltaTime;
        }

        // if go beyond allowed altitude, stop moving vertically
        if (transform.position.y >= 3.5) { move.y = 0; }
        if (transform.position.y <= -2.5) { move.y = 0; }

        GetComponent<CharacterController>().Move(move);

        roamTimer -= Time.deltaTime;
        if (roamTimer <= 0f)
        {
            roamTimer = roamInterval.Random;
            PickRandomDirection();
        }
    }

    void FixedUpdateFollow()
    {
        Vector3 move = TargetDirection * info.moveSpeed * Time.deltaTime;
        transform.position += move;

        if (Physics.Raycast(transform.position, TargetDirection, out RaycastHit hit, 0.3f, (int)Defines.layers.solidCollision))
        {
            SetState(State.Roam);
        }
    }

    void FixedUpdateRoam()
    {
        // Reverses the roam direction when solid geometry is within 2.5 units ahead.
        if (Physics.Raycast(transform.position, roamTargetDirection, 2.5f, (int)Defines.layers.solidCollision))
        {
            roamTargetDirection *= -1f;
        }
    }

    void SetState(State newState)
    {
        // previous is recorded on every call, even when the state is unchanged, and OnHurtEnd
        // reads it.
        previous = state;
        state = newState;

        if (state == State.Roam)
        {
            meshAnimator.PlayAnimation("idle");
            // Entering roam picks a new direction and applies one step of movement at once.
            PickRandomDirection();
            UpdateRoam();
        }

        if (state == State.Hurt)
        {
            Agent_Stop();
            meshAnimator.PlayAnimation("hurt", OnHurtEnd);
        }
        else if (state == State.Attack)
        {
            Attack();
        }
        else if (previous == State.Attack)
        {
            meshAnimator.PlayAnimation("idle");
        }
    }

    void Attack()
    {
        meshAnimator.PlayAnimation("fire");
        meshAnimator.SetOnAnimationEndCallback(OnAttackEnd);
        attackCooldown = attackInterval;

        SoundPlayer.PlaySound(audioSource, soundAttack, 1f, Random.Range(0.9f, 1.1f));
    }

    // called by the animation
    public void FireProjectile()
    {
        Vector3 pos = transform.position + TargetDirection * 0.4f + Vector3.up * 0.3f;

        if (projectileFollow)
        {
            GameUtil.SpawnProjectile_Follow(projectile, pos, targetCreature.gameObject, TargetDirection, info.team, info.rangedDamage);
        }
        else
        {
            GameUtil.SpawnProjectile(projectile, pos, TargetDirection, info.team, info.rangedDamage);
        }
    }

    void OnAttackEnd()
    {
        SetState(State.Roam);
    }

    void PickRandomDirection()
    {
        roamTargetDirection = GameUtil.RandomDirecton3D_MultipleChecks(transform.position, 5f);
        roamTargetDirection.Normalize();

        // One time in five the phantasm heads straight toward its target instead of a random
        // direction.
        if (Random.value < 0.2f)
        {
            roamTargetDirection = TargetDirection;
        }

        roamTimer = roamInterval.Random;
    }

    private void FixedUpdate()
    {
        switch (state)
        {
            case State.Follow: FixedUpdateFollow(); break;
            case State.Roam: FixedUpdateRoam(); break;
        }
    }

    protected override void OnDamaged(Vector3 direction, int healthTaken, int armorTaken, bool showEffects, Creature attacker)
    {
        // Play Damage Animation & Sound
        // if creature is attacking, then the hurt chance is lower
        float hurtChance = state == State.Attack ? 0.1f : 0.3f;

        // Phantasms with alwaysRoam never stagger.
        if (!Frozen && Random.Range(0f, 1f) < hurtChance && !alwaysRoam)
        {
            SoundPlayer.PlaySound(audioSource, ref hurtSounds, 1f, Random.Range(0.9f, 1.1f));
            SetState(State.Hurt);
        }

        // Spawn FX
        SpawnFx_Damaged(direction, Vector3.zero);
    }

    /// <summary>
    /// Disables floating, colliders and local mesh offset and destroys the CharacterController; it
    /// is shared by OnKilled and loading.
    /// </summary>
    void OnKilledCommon()
    {
        if (floating)
        {
            floating.enabled = false;
        }

        if (creatureSolidCollider)
        {
            creatureSolidCollider.enabled = false;
        }

        if (meshAnimator)
        {
            meshAnimator.transform.localPosition = Vector3.zero;
        }

        if (creatureCollider)
        {
            creatureCollider.enabled = false;
        }
        Destroy(controller);
    }

    protected override void OnKilled()
    {
        if (!Frozen && !Alive)
        {
            PushManager.Push(transform, 0.4f, 2.5f, lastDamageDirection, 0.3f);
        }

        OnKilledCommon();

        // Play Die Animation & Sound
        SoundPlayer.PlaySound(audioSource, soundDie);
        SetState(State.Dead);

        // Spawn FX
        SpawnFx_Killed(Vector3.zero);

        meshAnimator.PlayAnimation("die", OnDeathAnimationEnd);

        // Gravity drops the corpse until OnGroundHit switches it off.
        if (gravity) { gravity.enabled = true; }

        ashParticles.Stop();
    }

    // called by animation
    public void OnDeathAnimationEnd()
    {
        SoundPlayer.PlaySound(audioSource, Game.Sounds.creatureHitGround);
        SpawnFx_OnDeathAnimation(Vector3.zero);

        if (shadow)
        {
            shadow.gameObject.SetActive(false);
        }
    }

    public void OnGroundHit()
    {
        if (gravity) { gravity.enabled = false; }
        SoundPlayer.PlaySoundOnPosition(soundHitGround, transform.position, 1f, 1f, 10f);
    }

    void OnHurtEnd()
    {
        // A phantasm hurt during another hurt has previous set to Hurt, so it goes to roam instead
        // of returning to the hurt state.
        if (TargetInRange(info.attackRangeMelee))
        {
            SetState(State.Attack);
        }
        else if (previous == State.Hurt)
        {
            SetState(State.Roam);
        }
        else
        {
            SetState(previous);
        }
    }

    protected override string SaveObject_AdditionalInfo()
    {
        return "=" + ((int)state).ToString() +
            "=" + ((int)(roamTimer * 100f)).ToString() +
            "=" + ((int)(attackCooldown * 100f)).ToString() +
            "=" + SaveGame.Vector3ToString(roamTargetDirection, "*") +
            "=" + SaveGame.Vector3ToString(roamCurrentDirection, "*") +
            "=" + meshAnimator.SaveString;
    }

    protected override void LoadObject_AdditionalInfo(ref string[] val, int idx)
    {
        if (meshAnimator) { meshAnimator.Stop(); }

        // SetState runs its entry effects first (roam picks a direction), then the saved timers
        // and directions below overwrite them, so this order matters.
        SetState((State)int.Parse(val[idx]));
        if (state != State.Idle && state != State.Dead)
        {
            targetCreature = Level.Player1;
        }

        roamTimer = int.Parse(val[idx + 1]) / 100f;
        attackCooldown = int.Parse(val[idx + 2]) / 100f;
        roamTargetDirection = SaveGame.StringToVector3(val[idx + 3], "*");
        roamCurrentDirection = SaveGame.StringToVector3(val[idx + 4], "*");

        meshAnimator.LoadSaveString(val[idx + 5]);

        // A dead phantasm is disabled so Update and FixedUpdate stop running.
        if (!Alive) { enabled = false; }

        if (!Alive && !meshAnimator.Playing)
        {
            meshAnimator.Stop();
            meshAnimator.SetLastFrameFromAnimation("die");
        }

        if (state == State.Dead)
        {
            OnKilledCommon();
        }
    }
}
