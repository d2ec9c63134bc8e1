/*
 * Drives a flying enemy through a state machine that roams, follows, melee-attacks and charges at
 * its target, and turns invisible after each charge. Update dispatches per-frame logic by state
 * and fades afterimage trails, while FixedUpdate handles follow movement and roam wall checks.
 * SetState is the single place where entering a state sets layers, colliders, animations and
 * timers, so the per-state updates rely on it having run first. The shared vis value drives the
 * shader fade across the Charge, Invisible and Appear states. It is also written to and read back
 * from the save string together with the timers and roam directions.
 */
using UnityEngine;

public class Banshee : Creature
{
    private enum State
    {
        Idle,
        Follow,
        Roam,
        Attack,
        Falling,
        Dead,
        Hurt,
        PerpareCharge,
        Charge,
        Appear,
        Invisible
    }

    /// <summary>
    /// One afterimage spawned during a charge; timer is both its remaining life and the shader
    /// visibility it is drawn with.
    /// </summary>
    public class TrailData
    {
        public MeshTextureAtlas atlas;

        public float timer = 1f;
    }

    [SerializeField]
    private MeshAtlasAnimation meshAnimator;

    protected override MeshAtlasAnimation CreatureMeshAnimator => meshAnimator;

    [SerializeField]
    private RangeFloat roamInterval;

    [SerializeField]
    private float easing = 4f;

    [SerializeField]
    private Floating floating;

    [SerializeField]
    private GravityObject gravity;

    [SerializeField]
    private AudioClip soundHitGround;

    [SerializeField]
    private CharacterController controller;

    [SerializeField]
    private ObjectScanner playerScanner;

    [SerializeField]
    private AudioClip soundAttack;

    [SerializeField]
    private AudioClip soundCharge;

    [SerializeField]
    private AudioClip soundAppear;

    [SerializeField]
    private float attackInterval = 3f;

    [SerializeField]
    private float prepareDuration = 1f;

    [SerializeField]
    private GameObject prefabBansheeTrail;

    [SerializeField]
    private float chargeAcceleration = 5f;

    [SerializeField]
    private float chargeDuration = 2f;

    [SerializeField]
    private float invisibleDuration = 4f;

    [SerializeField]
    private float trailInterval = 0.1f;

    [SerializeField]
    private float followRange = 4f;

    /// <summary>
    /// Seconds left before roaming may start a charge; counted down only while roaming with the
    /// attack check on.
    /// </summary>
    private float attackCooldown;

    private State state;

    private float roamTimer;

    private float trailTimer;

    private bool playerChargeReached;

    private float invisiTimer;

    /// <summary>
    /// State held just before the last SetState call, used to resume after a hurt animation and to
    /// reset the animation after an attack.
    /// </summary>
    private State previous;

    private float prepareTimer;

    private float chargeSpeed;

    private float chargeTimer;

    private Vector3 chargeStartLocation;

    /// <summary>
    /// Charge end point, which UpdateCharge treats as reached within 0.5 units.
    /// </summary>
    private Vector3 chargetTargetLocation;

    private Vector3 roamTargetDirection;

    private Vector3 roamCurrentDirection;

    private System.Collections.Generic.List<TrailData> trails = new System.Collections.Generic.List<TrailData>();

    /// <summary>
    /// Shader visibility: 1 is fully shown, 0 hidden, and negative values keep the creature hidden
    /// while the Invisible state counts back up.
    /// </summary>
    private float vis = 1f;

    public float chargeDirAcceleration = 2.5f;

    public float chargeDirRiseAfterAcceleration = 2.5f;

    /// <summary>
    /// Unnormalized charge heading; upward drift is added to it during the fade-out, so the path
    /// curves upward.
    /// </summary>
    private Vector3 chargeDir = Vector3.zero;

    protected override void OnStart()
    {
        // The first charge is possible soon after start, e.g. 0.3 seconds with the default
        // interval of 3.
        attackCooldown = attackInterval * 0.1f;
        playerScanner.RegisterOnObjectEnterEvent(OnPlayerEnter);
    }

    private void Update()
    {
        // Attack, Hurt and Falling have no per-frame handler; they advance through animation
        // callbacks or external calls.
        switch (state)
        {
            case State.PerpareCharge:
                UpdatePrepareCharge();
                break;
            case State.Charge:
                UpdateCharge();
                break;
            case State.Idle:
                UpdateIdle();
                break;
            case State.Follow:
                UpdateFollow();
                break;
            case State.Roam:
                UpdateRoam();
                break;
            case State.Appear:
                UpdateAppear();
                break;
            case State.Invisible:
                UpdateInvisible();
                break;
            case State.Dead:
                UpdateDead();
                break;
        }

        // Trails fade at 1.5 per second, so one starting at 0.8 lasts about 0.53 seconds; i--
        // keeps the loop from skipping the entry shifted into the removed slot.
        for (int i = 0; i < trails.Count; i++)
        {
            trails[i].timer -= Time.deltaTime * 1.5f;

            if (trails[i].timer < 0f)
            {
                trails[i].atlas.gameObject.SetActive(false);
                trails.RemoveAt(i);
                i--;
            }
            else
            {
                trails[i].atlas.Material.SetFloat("_Vis", trails[i].timer);
            }
        }
    }

    private void UpdateDead()
    {
    }

    private void UpdatePrepareCharge()
    {
    }

    /// <summary>
    /// Leaves PerpareCharge for Charge; UpdatePrepareCharge does nothing, so the switch depends on
    /// this being called.
    /// </summary>
    public void OnPrepared()
    {
        SetState(State.Charge);
    }

    /// <summary>
    /// Casts four random rays into the upper hemisphere (y is never negative) up to 7 units against
    /// solid geometry. Hits farther than 1.5 units give a spot one unit back along the ray, e.g. a
    /// hit at 4 units gives a point 3 units out. The charge start is always added, so the list is
    /// never empty.
    /// </summary>
    private Vector3 PickNextPosition()
    {
        System.Collections.Generic.List<Vector3> candidates = new System.Collections.Generic.List<Vector3>();
        for (int i = 0; i < 4; i++)
        {
            Vector3 direction = Vector3.zero;
            direction.x = Random.Range(-1f, 1f);
            direction.z = Random.Range(-1f, 1f);
            direction.y = Random.Range(0f, 1f);
            direction.Normalize();
            if (Physics.Raycast(base.transform.position + Vector3.up * 0.25f, direction, out var hitInfo, 7f, (int)Game.Defines.layers.solidCollision) && hitInfo.distance > 1.5f)
            {
                Vector3 candidate = hitInfo.point - direction;
                candidates.Add(candidate);
            }
        }

        candidates.Add(chargeStartLocation);
        return candidates[Random.Range(0, candidates.Count)];
    }

    private void UpdateInvisible()
    {
        // Entering Invisible sets vis to -1, so for about one second the creature stays hidden
        // before it is moved; vis then rises to 0.55, a partial visibility.
        if (vis < 0.55f)
        {
            float previousVis = vis;
            vis += Time.deltaTime;
            // Relocation and the appear sound happen once, on the frame vis crosses zero.
            if (previousVis < 0f && vis >= 0f)
            {
                base.transform.position = PickNextPosition();
                SoundPlayer.PlaySound(audioSource, soundAppear);
            }

            if (vis >= 0.55f)
            {
                vis = 0.55f;
            }

            meshAnimator.MeshMaterial.SetFloat("_Vis", vis);
            return;
        }

        // While partly visible it drifts without the attack check, so it cannot charge or switch
        // to Follow until it reappears.
        UpdateRoam(useAttackCheck: false);
        invisiTimer -= Time.deltaTime;
        if (invisiTimer < 0f)
        {
            SetState(State.Appear);
        }
    }

    /// <summary>
    /// Fades from 0.55 to full visibility at one unit per second (about 0.45 seconds), then returns
    /// to roaming.
    /// </summary>
    private void UpdateAppear()
    {
        if (vis < 1f)
        {
            vis += Time.deltaTime;
            if (vis > 1f)
            {
                vis = 1f;
                SetState(State.Roam);
            }

            meshAnimator.MeshMaterial.SetFloat("_Vis", vis);
        }
    }

    /// <summary>
    /// The player scanner is active only in the Charge state, so this contact damage belongs to the
    /// charge.
    /// </summary>
    public void OnPlayerEnter(GameObject player)
    {
        Level.Player1.Damage(info.rangedDamage, transform, this);
    }

    private void UpdateCharge()
    {
        // Drops an afterimage every trailInterval seconds, using the animator's current frame so
        // the trail matches the pose.
        trailTimer += Time.deltaTime;
        if (trailTimer >= trailInterval)
        {
            GameObject pooledObject = ObjectsPool.GetPooledObject(prefabBansheeTrail, base.transform.position);
            TrailData trailData = new TrailData();
            trailData.atlas = pooledObject.GetComponent<MeshTextureAtlas>();
            trailData.atlas.SetTextureFrame(meshAnimator.CurrentFrame);
            trailData.timer = 0.8f;
            trails.Add(trailData);
            trailData.atlas.Material.SetFloat("_Vis", trailData.timer);
            trailTimer = 0f;
        }

        Vector3 directionToTarget = (chargetTargetLocation - base.transform.position).normalized;
        float distanceToTarget = (chargetTargetLocation - base.transform.position).magnitude;
        // Either touching the target point or running out of charge time ends the approach phase;
        // from then on the creature slows and fades out at 2 per second, taking about 0.5 seconds
        // from full visibility.
        if (playerChargeReached || chargeTimer >= chargeDuration)
        {
            chargeSpeed -= Time.deltaTime * chargeAcceleration;
            if (vis > 0f)
            {
                vis -= Time.deltaTime * 2f;
                if (vis > 0f)
                {
                    chargeDir += Vector3.up * chargeDirRiseAfterAcceleration * Time.deltaTime;
                }

                if (vis <= 0f)
                {
                    // Entering Invisible resets vis to -1 and restarts the hidden countdown.
                    SetState(State.Invisible);
                }

                meshAnimator.MeshMaterial.SetFloat("_Vis", Mathf.Max(vis, 0f));
            }
        }
        else
        {
            // Speed starts at 3 from SetState and is capped at 5, e.g. with an acceleration of 5
            // the cap is reached after 0.4 seconds.
            chargeSpeed += Time.deltaTime * chargeAcceleration;
            chargeSpeed = Mathf.Min(5f, chargeSpeed);

            if (chargeTimer < chargeDuration)
            {
                chargeTimer += Time.deltaTime;
            }

            if (!playerChargeReached && distanceToTarget < 0.5f)
            {
                playerChargeReached = true;
            }
        }

        // Movement is applied directly to the transform, since SetState disables the
        // CharacterController for the charge.
        base.transform.position += chargeDir.normalized * chargeSpeed * Time.deltaTime;
    }

    private void UpdateIdle()
    {
        Vector3 toPlayer = Level.Player1.transform.position + Vector3.up * 0.4f - base.transform.position;
        // Requires the player within 20 units and an unobstructed ray hitting the player layer at
        // a point 0.4 units above the player's origin.
        if (toPlayer.magnitude <= 20f && Physics.Raycast(base.transform.position, toPlayer.normalized, 20f, (int)Game.Defines.layers.player))
        {
            SetAlarmed(value: true);
            SetState(State.Roam);
            targetCreature = Level.Player1;
        }
    }

    private void UpdateFollow()
    {
        // The extra unit beyond followRange keeps it from flipping between Roam and Follow at the
        // boundary.
        if (DistanceToTargetCreature > followRange + 1f)
        {
            SetState(State.Roam);
        }
    }

    private void UpdateRoam(bool useAttackCheck = true)
    {
        if (useAttackCheck)
        {
            if (attackCooldown > 0f)
            {
                attackCooldown -= Time.deltaTime;
            }

            // A charge needs both an expired cooldown and the target seen within ranged attack
            // range.
            if (attackCooldown <= 0f && TargetInSight(info.attackRangeRanged))
            {
                SetState(State.PerpareCharge);
                return;
            }
        }

        // Eases the current heading toward the target heading, so turns are smooth rather than
        // instant; a higher easing turns faster.
        roamCurrentDirection = Vector3.Lerp(roamCurrentDirection, roamTargetDirection, Time.deltaTime * easing);
        Vector3 movement = roamCurrentDirection * info.moveSpeed * Time.deltaTime;
        GetComponent<CharacterController>().Move(movement);
        roamTimer -= Time.deltaTime;
        if (roamTimer <= 0f)
        {
            roamTimer = roamInterval.Random;
            PickRandomDirection();
        }

        if (useAttackCheck && DistanceToTargetCreature <= followRange)
        {
            SetState(State.Follow);
        }
    }

    /// <summary>
    /// Closes in at 1.1 times move speed and switches to a melee attack once within melee range.
    /// </summary>
    private void FixedUpdateFollow()
    {
        Vector3 movement = TargetDirection * info.moveSpeed * 1.1f * Time.deltaTime;
        if (DistanceToTargetCreature < info.attackRangeMelee)
        {
            SetState(State.Attack);
        }
        else
        {
            base.transform.position += movement;
        }
    }

    private void FixedUpdateRoam()
    {
        _ = roamCurrentDirection * info.moveSpeed * Time.deltaTime;
        // Reverses the roam heading when solid geometry lies within 2.5 units ahead.
        if (Physics.Raycast(base.transform.position, roamTargetDirection, 2.5f, (int)Game.Defines.layers.solidCollision))
        {
            roamTargetDirection *= -1f;
        }
    }

    private void SetState(State newState)
    {
        previous = state;
        state = newState;
        // Layer 25 with the creature collider off is used while charging, invisible or appearing;
        // other states restore layer 13.
        floating.enabled = state != State.Charge && state != State.Dead;
        playerScanner.gameObject.SetActive(state == State.Charge);
        if (state == State.Charge || state == State.Invisible || state == State.Appear)
        {
            base.gameObject.layer = 25;
            creatureCollider.enabled = false;
        }
        else
        {
            base.gameObject.layer = 13;
            creatureCollider.enabled = true;
        }

        if (state == State.Dead)
        {
            creatureCollider.enabled = false;
        }

        if (state == State.Roam)
        {
            meshAnimator.PlayAnimation("idle");
            PickRandomDirection();
            // Runs one roam step at once, which can immediately move on to a charge or to Follow.
            UpdateRoam();
        }
        else if (state == State.Appear)
        {
        }
        else if (state == State.Invisible)
        {
            meshAnimator.PlayAnimation("idle");
            invisiTimer = invisibleDuration;
            // Roaming while invisible moves through the CharacterController, which the charge
            // disabled.
            controller.enabled = true;
            vis = -1f;
        }
        else if (state == State.PerpareCharge)
        {
            meshAnimator.PlayAnimation("prepare");
            prepareTimer = 1.5f;
        }
        else if (state == State.Charge)
        {
            // The cooldown restarts when the charge begins, not when it ends.
            attackCooldown = attackInterval;
            meshAnimator.PlayAnimation("charge");
            chargeDir = TargetDirection;
            chargeSpeed = 3f;
            chargeTimer = 0f;
            playerChargeReached = false;
            chargeStartLocation = base.transform.position;
            // Aims 0.3 units below the target and one unit past it along the charge direction, so
            // the charge carries slightly through the target.
            chargetTargetLocation = Target.transform.position + Vector3.down * 0.3f + chargeDir.normalized;
            controller.enabled = false;
            SoundPlayer.PlaySound(audioSource, soundCharge);
            CameraShake.Shake(0.01f, 0.05f, 0.5f);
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

    private void Attack()
    {
        meshAnimator.PlayAnimation("attack");
        meshAnimator.SetOnAnimationEndCallback(OnAttackEnd);
        // Melee attacks share the same cooldown as charges.
        attackCooldown = attackInterval;
        SoundPlayer.PlaySound(audioSource, soundAttack, 1f, Random.Range(0.9f, 1.1f));
    }

    /// <summary>
    /// Damage is applied only if the target is still within melee range plus 0.2 when this is
    /// called, not when the attack starts.
    /// </summary>
    public void OnAttack()
    {
        if (TargetInRange(info.attackRangeMelee + 0.2f))
        {
            Target.Damage(info.meleeDamage, base.transform, this);
        }
    }

    private void OnAttackEnd()
    {
        SetState(State.Roam);
    }

    private void PickRandomDirection()
    {
        // Picks a roam heading, with a one-in-five chance of heading straight at the target
        // instead.
        roamTargetDirection = GameUtil.RandomDirecton3D_MultipleChecks(base.transform.position, 5f);
        roamTargetDirection.Normalize();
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
            case State.Follow:
                FixedUpdateFollow();
                break;
            case State.Roam:
                FixedUpdateRoam();
                break;
        }
    }

    protected override void OnDamaged(Vector3 direction, int healthTaken, int armorTaken, bool showEffects, Creature attacker)
    {
        // Each hit brings the next charge 0.5 seconds closer.
        attackCooldown -= 0.5f;
        SpawnFx_Damaged(direction, Vector3.zero);
    }

    private void OnKilledCommon()
    {
        if (floating)
        {
            floating.enabled = false;
        }

        creatureSolidCollider.enabled = false;
        if (meshAnimator)
        {
            meshAnimator.transform.localPosition = Vector3.zero;
        }

        if (creatureCollider)
        {
            creatureCollider.enabled = false;
        }

        // The controller is destroyed rather than disabled, so any later access to it must allow
        // for it being gone.
        Object.Destroy(controller);
    }

    protected override void OnKilled()
    {
        if (!base.Frozen && !base.Alive)
        {
            PushManager.Push(base.transform, 0.4f, 2.5f, lastDamageDirection, 0.3f);
        }

        OnKilledCommon();
        SoundPlayer.PlaySound(audioSource, soundDie);
        SetState(State.Dead);
        // vis is reset after SetState so a creature killed while faded is drawn fully visible for
        // the death animation.
        vis = 1f;
        SpawnFx_Killed(Vector3.zero);
        meshAnimator.PlayAnimation("die", OnDeathAnimationEnd);
        gravity.enabled = true;
    }

    public void OnDeathAnimationEnd()
    {
        SoundPlayer.PlaySound(audioSource, Game.Sounds.creatureHitGround);
        SpawnFx_OnDeathAnimation(Vector3.zero);
        if (shadow)
        {
            shadow.gameObject.SetActive(value: false);
        }
    }

    public void OnGroundHit()
    {
        GetComponent<CharacterController>();
        gravity.enabled = false;
        SoundPlayer.PlaySoundOnPosition(soundHitGround, base.transform.position, 1f, 1f, 10f);
    }

    /// <summary>
    /// SetState stored the state that was active before Hurt in previous; a hurt that interrupted
    /// another hurt falls back to Roam.
    /// </summary>
    private void OnHurtEnd()
    {
        if (previous == State.Hurt)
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
        // Fields are joined with '=' and vector parts with '*'; float values are stored as
        // hundredths truncated to int, e.g. vis 0.557 saves as 55 and loads as 0.55.
        return "=" + (int)state + "=" + (int)(vis * 100f) + "=" + (int)(roamTimer * 100f) + "=" + (int)(attackCooldown * 100f) + "=" + SaveGame.Vector3ToString(roamTargetDirection, "*") + "=" + SaveGame.Vector3ToString(roamCurrentDirection, "*") + "=" + meshAnimator.SaveString;
    }

    protected override void LoadObject_AdditionalInfo(ref string[] val, int idx)
    {
        if (meshAnimator)
        {
            meshAnimator.Stop();
        }

        // Any state other than Idle or Dead implies the creature had already found the player, so
        // the target is restored before the state is entered.
        State loadedState = (State)int.Parse(val[idx]);
        if (loadedState != 0 && loadedState != State.Dead)
        {
            targetCreature = Level.Player1;
        }
        // SetState runs before the saved values are applied because entering states such as
        // Invisible or Roam resets vis, timers and roam directions.
        SetState(loadedState);

        vis = (float)int.Parse(val[idx + 1]) / 100f;
        roamTimer = (float)int.Parse(val[idx + 2]) / 100f;
        attackCooldown = (float)int.Parse(val[idx + 3]) / 100f;
        roamTargetDirection = SaveGame.StringToVector3(val[idx + 4], "*");
        roamCurrentDirection = SaveGame.StringToVector3(val[idx + 5], "*");
        meshAnimator.LoadSaveString(val[idx + 6]);
        // A dead creature is disabled and stripped of its physics, and it is frozen on the last
        // death frame if its animation was not restored as playing.
        if (!base.Alive)
        {
            base.enabled = false;
            OnKilledCommon();
        }

        if (!base.Alive && !meshAnimator.Playing)
        {
            meshAnimator.Stop();
            meshAnimator.SetLastFrameFromAnimation("die");
        }
    }
}
