/*
 * A melee enemy that idles until it has line of sight to the player, chases them with a random
 * sideways offset, and stops to play a warning once the target is within melee range. It explodes
 * when killed, and OnExplode is also public. Update drives the transitions each frame, and
 * SetState applies each state's agent movement and animation. The public On* methods and
 * animation-end callbacks move it between states. The explosion drops items, fires four
 * projectiles, spawns area damage and deactivates the object. State, target, timers and animator
 * data are saved as '='-separated fields.
 */
using static Game;
using UnityEngine;
using UnityEngine.Events;

public class CreatureMeleeExploder : Creature
{
    [Header("Melee Exploder")]
    [SerializeField]
    private MeshAtlasAnimation meshAnimator;
    [SerializeField]
    private Transform meshTransform;
    [SerializeField]
    private GameObject[] dropOnDestroy;
    [SerializeField]
    private GameObject projectilePrefab;
    [SerializeField]
    private GameObject explodeFx;
    [SerializeField]
    private AudioClip warningSound;
    [SerializeField]
    private Transform groundFx;
    [SerializeField]
    private ParticleSystem auraParticles;
    [SerializeField]
    private AreaDamage areaDamage;
    [SerializeField]
    private Vector2 followOffset;
    [SerializeField]
    private float hitRangeOffset = 0.1f;

    [Header("Animations")]
    [SerializeField]
    private string spawnAnimation;
    [SerializeField]
    private string idleAnimation;
    [SerializeField]
    private string walkAnimation;
    [SerializeField]
    private string attackAnimation;
    [SerializeField]
    private string hurtAnimation;
    [SerializeField]
    private string dieAnimation;
    [SerializeField]
    private string brutalAnimation = "";
    /// <summary>
    /// Counts down only in the hidden state and calls Spawn once it drops below zero. It is saved
    /// in hundredths.
    /// </summary>
    private float spawnTimer;
    private State state = State.walk;
    /// <summary>
    /// A world-space offset added to the target's position while following. It is recomputed each
    /// time the follow state is entered.
    /// </summary>
    private Vector3 followOffsetValue = Vector3.zero;
    /// <summary>
    /// The time until the next path refresh in the follow state; it resets to 0.5 seconds.
    /// </summary>
    private float followTimer;
    private PlayerController player;
    protected override MeshAtlasAnimation CreatureMeshAnimator => this.meshAnimator;

    /// <summary>
    /// The integer values are written to and parsed from save strings, so reordering the members
    /// would misread existing saves.
    /// </summary>
    enum State
    {
        none = -1,
        hidden,
        idle,
        walk,
        attack,
        hurt,
        follow,
        dead,
        warning
    }

    /// <summary>
    /// Fresh objects start idle. Loaded objects that were dead, or that are no longer alive with no
    /// animation playing, are deactivated immediately.
    /// </summary>
    protected override void OnStart()
    {
        this.player = Level.GetPlayer(0);
        if (!this.Loaded)
        {
            this.SetState(State.idle);
        }
        else
        {
            if (this.state == State.dead) 
            {
                this.DestroyEnemy();
            }

            if (!this.Alive && !this.meshAnimator.Playing)
            {
                this.DestroyEnemy();
            }
        }
    }

    private void Update()
    {
        // While a cinematic is showing, all behaviour freezes, including timers and repathing.
        if (CinematicHud.IsOn)
        {
            return;
        }

        if (this.Alarmed && this.targetCreature == null)
        {
            this.targetCreature = this.player;
        }

        if (this.state == State.idle)
        {
            // An invisible player is ignored unless the creature is already alarmed.
            if (!Alarmed && player != null && player.IsInvisible())
            {
                return;
            }
            // The sight check only runs within 20 units and casts two rays from half a unit above
            // the feet, one against the player layer and one against solid geometry.
            float range = 20;
            Vector3 direction = this.player.transform.position - this.transform.position;
            if (direction.magnitude > range)
            {
                return;
            }
            RaycastHit hitPlayer;
            Physics.Raycast(this.transform.position + Vector3.up * 0.5f, direction.normalized, out hitPlayer, range, (int)Defines.layers.player);
            RaycastHit hitWall;
            Physics.Raycast(this.transform.position + Vector3.up * 0.5f, direction.normalized, out hitWall, range, (int)Defines.layers.solidCollision);
            // The player counts as seen if no wall was hit or the wall is farther away. For
            // example, a wall at 8 and the player at 5 is a sighting. If the player ray misses,
            // its collider is null and nothing happens.
            if (hitWall.collider == null || hitWall.distance > hitPlayer.distance)
            {
                if (hitPlayer.collider)
                {
                    if (!this.Alarmed)
                    {
                        this.targetCreature = this.player;
                        SetAlarmed(true);
                    }

                    this.SetState(State.follow);
                }
            }
        }

        if (this.state == State.hidden && this.spawnTimer > 0)
        {
            this.spawnTimer -= Time.deltaTime;
            if (this.spawnTimer < 0)
            {
                this.Spawn();
            }

        }

        // Reaching melee range switches to warning, and the return skips repathing, ground checks
        // and shading for this frame.
        if (this.state == State.follow || this.state == State.walk)
		{
            if(this.TargetInRange(this.info.attackRangeMelee))
            {
                this.SetState(State.warning);
                return;
            }
        }

        if (this.state == State.follow)
        {
            this.followTimer -= Time.deltaTime;
            if (this.followTimer <= 0)
            {
                this.followTimer = 0.5f;
                // The destination is refreshed at most twice a second so a moving target is
                // tracked without repathing every frame.
                this.Agent_SetDestination(this.targetCreature.transform.position + this.followOffsetValue, true);
            }
        }
        this.CheckGroundType();
        this.UpdateShading();
    }

    public void Attack()
    {
        this.SetState(State.attack);
    }

    private void Spawn()
    {
        this.meshTransform.gameObject.SetActive(true);
        this.meshAnimator.PlayAnimation("spawn");
    }

    /// <summary>
    /// The state is assigned before its side effects run, and setting the current state again
    /// replays its animation and agent commands.
    /// </summary>
    private void SetState(State newState)
    {
        this.state = newState;
        switch (this.state)
        {
            case State.none:
                break;
            case State.hidden:
                this.meshAnimator.gameObject.SetActive(false);
                break;
            case State.idle:
                this.Agent_Stop();
                this.meshAnimator.PlayAnimation("idle");
                break;
            case State.walk:
                this.Agent_Resume();
                this.meshAnimator.PlayAnimation("walk");
                this.Agent_MoveToRandomDestination(4f);
                break;
            case State.follow:
                this.Agent_Resume();
                this.meshAnimator.PlayAnimation("walk");
                this.followOffsetValue = this.transform.forward;
                // Chooses a random side by flipping the sign of the x scale, so different
                // exploders approach from different flanks.
                this.followOffsetValue.x *= UnityEngine.Random.value < 0.5f ? this.followOffset.x : -this.followOffset.x;
                this.followOffsetValue.z *= this.followOffset.y;
                this.Agent_SetDestination(this.targetCreature.transform.position + this.followOffsetValue, true);
                this.RandomizePath(0.2f);
                break;
            case State.attack:
                this.Agent_Stop();
                this.meshAnimator.PlayAnimation("attack");
                break;
            case State.hurt:
                // When the hurt animation finishes, OnHurtEnd picks the next state.
                this.meshAnimator.PlayAnimation(this.hurtAnimation, () => { this.OnHurtEnd(); });
                this.Agent_Stop();
                break;
            case State.warning:
                SoundPlayer.PlaySoundOnPosition(this.warningSound, transform.position);
                this.Agent_Stop();
                // The agent stops here, and no exit from warning is coded in this class.
                this.meshAnimator.PlayAnimation("warning");
                break;
            case State.dead:
                break;
        }
    }

    /// <summary>
    /// After a hurt reaction the creature attacks if still in melee range, otherwise it resumes
    /// chasing.
    /// </summary>
    private void OnHurtEnd()
    {
        if (this.TargetInRange(this.info.attackRangeMelee))
        {
            this.SetState(State.attack);
        }
        else
        {
            this.SetState(State.follow);
        }
    }

    public void OnExplode()
    {
        if (this.auraParticles)
        {
            this.auraParticles.Stop();
        }

        if (this.groundFx)
        {
            this.groundFx.gameObject.SetActive(false);
        }

        // Each dropOnDestroy entry is instantiated once, half a unit above WeaponCenter.
        for (int i = 0; i < dropOnDestroy.Length; i++)
        {
            Instantiate(dropOnDestroy[i], this.WeaponCenter.position + Vector3.up * 0.5f, Quaternion.identity);
        }

        CameraShake.Shake(0.04f, 0.05f, 0.3f);
        // The solid collider is disabled before anything else is spawned at this position.
        this.creatureSolidCollider.enabled = false;
        this.SpawnProjectiles();
        SoundPlayer.PlaySoundOnPosition(this.soundDie, transform.position, 1, Random.Range(0.9f, 1.1f));
        this.SetState(State.dead);
        if (this.meshAnimator)
        {
            this.meshAnimator.transform.localPosition = Vector3.zero;
        }
        
        SpawnFx_GeneralDamageParticles(Vector3.up * 0.5f, info.fxDeathAnimationParticles.amount.max);
        // The die animation is played after SetState(dead), because the dead case plays no
        // animation itself.
        this.meshAnimator.PlayAnimation(this.dieAnimation);
        this.creatureCollider.enabled = false;

        // Spawns a separate area-damage object using the creature's explode damage and explosion
        // radius, passing -1 as the third setup value.
        GameObject instance = Instantiate(Defines.areaOfDamagePrefab, this.transform.position, Quaternion.identity);
        instance.GetComponent<AreaDamage>().Setup(info.explodeDamage, info.attackRangeExplosion, -1);


        // The creature is unregistered from the level only while still alive.
        if (Alive)
        {
            Level.UnregisterCreature(this);
        }
        this.DestroyEnemy();
    }

    /// <summary>
    /// Forces current health to zero if positive, stops the animator and deactivates the object
    /// rather than destroying it.
    /// </summary>
    private void DestroyEnemy()
    {
        if (this.data.currentHealth > 0)
        {
            this.data.currentHealth = 0;
        }

        this.meshAnimator.Stop();
        this.gameObject.SetActive(false);
    }

    public void OnAttack()
    {

    }

    protected override void OnDamaged(Vector3 direction, int healthTaken, int armorTaken, bool showEffects, Creature attacker)
    {
        // A hit has a 30% chance to play the hurt reaction, but never during warning, so the
        // countdown to explosion is not interrupted, and never when no hurt animation is set.
        if (this.state != State.warning && UnityEngine.Random.Range(0f, 1f) < 0.3f && this.hurtAnimation != "")
        {
            SoundPlayer.PlaySoundOnPosition(ref hurtSounds, this.transform.position, 1, Random.Range(0.9f, 1.1f));
            this.SetState(State.hurt);
        }

        this.SpawnFx_Damaged(direction, Vector3.zero, 0.6f);
    }

    /// <summary>
    /// Losing alarm sends the creature back to idle unless it is dead or already in warning or
    /// attack.
    /// </summary>
    protected override void OnDeAlarmed()
    {
        if (this.Alive && this.state != State.warning && this.state != State.attack)
        {
            this.SetState(State.idle);
        }
    }

    /// <summary>
    /// Also re-attached as the animator's end callback after loading a save taken mid-attack.
    /// </summary>
    public void OnAttackEnd()
    {
        this.SetState(State.walk);
    }

    /// <summary>
    /// Spawning ends in the walk state with both colliders re-enabled.
    /// </summary>
    public void OnSpawned()
    {
        this.SetState(State.walk);
        this.creatureCollider.enabled = true;
        this.creatureSolidCollider.enabled = true;
    }

    /// <summary>
    /// The area-damage aura is disabled before the explosion runs.
    /// </summary>
    protected override void OnKilled()
    {
        this.areaDamage.enabled = false;
        this.SetState(State.dead);
        this.OnExplode();
    }

    private void SpawnProjectiles()
    {
        // Fires one projectile each along forward, right, left and backward relative to current
        // facing. The ranged attack range is truncated to an int.
        for (int i = 0; i < 4; i++)
        {
            Vector3 direction = this.transform.forward;
            if (i == 1)
            {
                direction = this.transform.right;
            }
            else if (i == 2)
            {
                direction = -this.transform.right;
            }
            else if (i == 3)
            {
                direction = -this.transform.forward;
            }

            Vector3 startPosition = this.WeaponCenter.position + Vector3.up * 0.5f;
            GameUtil.SpawnProjectile(this.projectilePrefab, startPosition, direction, Team.Enemy, (int)this.info.attackRangeRanged);
        }
    }

    public void OnDeathAnimationEnd()
    {
        SpawnFx_OnDeathAnimation(Vector3.zero);
    }

    protected override string SaveObject_AdditionalInfo()
    {
        // The format is =state=targetUID or x=spawnTimer×100=followTimer×100=animator data. For
        // example, a spawnTimer of 1.237 is stored as 123.
        return "=" +
            ((int)this.state).ToString() + "=" +
            (this.targetCreature ? this.targetCreature.UID : "x") + "=" +
            ((int)(this.spawnTimer * 100)) + "=" +
            ((int)(this.followTimer*100)) + "=" +
            this.meshAnimator.SaveString;
    }

    protected override void LoadObject_AdditionalInfo(ref string[] val, int idx)
    {
        if (this.meshAnimator)
        {
            this.meshAnimator.Stop();
        }

        // Any saved target is restored as Level.Player1, whatever UID was stored.
        if (val[idx + 1] != "x")
        {
            this.targetCreature = Level.Player1;
        }

        // SetState runs before LoadSaveString, so the saved animator state overrides the animation
        // SetState just started.
        this.SetState((State)int.Parse(val[idx + 0]));
        this.spawnTimer = (int.Parse(val[idx + 2]) / 100f);
        this.followTimer = (int.Parse(val[idx + 3]) / 100f);
        this.meshAnimator.LoadSaveString(val[idx + 4]);

        if (this.state == State.attack && this.meshAnimator.Playing)
        {
            this.meshAnimator.SetOnAnimationEndCallback(this.OnAttackEnd);
        }

        // Portal-spawned creatures get the same cleanup as OnStart applies to loaded ones.
        if (this.PortalSpawned)
        {
            if (this.state == State.dead)
            {
                this.DestroyEnemy();
            }

            if (!this.Alive && !this.meshAnimator.Playing)
            {
                this.DestroyEnemy();
            }
        }
    }

    /// <summary>
    /// The area-damage aura only becomes active once the creature is alarmed.
    /// </summary>
    protected override void OnAlarmed()
    {
        if (this.areaDamage)
        {
            this.areaDamage.enabled = true;
        }
    }
}
