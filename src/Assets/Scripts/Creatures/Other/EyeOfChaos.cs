using UnityEngine;

// The Eye of Chaos is a creature that attacks the player with projectiles when he gets close. 
public class EyeOfChaos : Creature
{
    #region Variables

    #region Attack variables

    private Vector3 playerDir = Vector3.zero; // Where the player is located in regard to the EoCha.

    #endregion

    #region Serialized variables

    [SerializeField]
    private GameObject projectilePrefab;
    [SerializeField]
    private float projectileInterval = 0.25f;
    [SerializeField]
    private float fireCooldown = 2f;
    [SerializeField]
    private int projectilesCount = 4;

    [SerializeField]
    private MeshAtlasAnimation meshAnimator;
    [SerializeField]
    private Transform fireLocator;

    [SerializeField]
    private AudioClip soundFire;
    #endregion

    #region State variables

    // States
    private enum State
    {
        sleeping,
        active,
        firing,
        hurt,
        dead
    }

    private State state;

    #endregion

    #region References
    PlayerController player;
    #endregion

    #region ints and floats

    // Projectile numbers
    private int projectilesFired;
    private bool playerInSight;

    // Floatation Scrip
    private Floating floating;
    #endregion

    #region Attack CD and Interval
    private float _fireCooldown;
    private float _projectileCooldown;

    /// <summary>
    /// The fire cooldown before stopping fire.
    /// </summary>
    private bool CanAttack
    {
        // _fireCooldown only grows while below fireCooldown, so it ends past it by the last
        // frame's deltaTime. With 2 s and 60 fps it stops near 2.01.
        get { return _fireCooldown > fireCooldown && state == State.active; }
    }

    /// <summary>
    /// How long before firing each next projectile.
    /// </summary>
    private bool CanFire
    {
        // A burst is projectilesCount shots at least projectileInterval apart. With 4 and 0.25,
        // that is about a second of firing.
        get { return _projectileCooldown > projectileInterval && projectilesFired < projectilesCount; }
    }

    private bool AllProjetilesFired
    {
        get { return projectilesFired >= projectilesCount; }
    }
    #endregion

    #endregion

    #region Unity Event Methods
    protected override void OnStart()
    {
        floating = GetComponentInChildren<Floating>();
    }

    private void Update()
    {
        // Always get the direction and the closest player in range to follow after
        if (player)
        {
            // playerDir keeps its last value after the player leaves.
            playerDir = (player.transform.position - transform.position).normalized;
        }

        if (state == State.active)
        {
            // String the cooldown for fire
            if (_fireCooldown < fireCooldown)
            {
                _fireCooldown += Time.deltaTime;
            }

            // Start firing if the player is in sight.
            if (CanAttack && playerInSight)
            {
                SetState(State.firing);
                meshAnimator.PlayAnimation("fire");
            }
        }

        if (state == State.firing)
        {
            // Fires a projectile
            if (_projectileCooldown < projectileInterval)
            {
                _projectileCooldown += Time.deltaTime;
            }

            if (CanFire)
            {
                OnFire();
            }
        }

        // Look if the player's close enough
        if (state == State.sleeping && playerInSight)
        {
            meshAnimator.PlayAnimation("awake");
            SetState(State.active);
        }
    }
    #endregion

    #region OnFire Methods
    // Event called by the mesh. Attack when the mesh opens the eye.
    public void OnFire()
    {
        // Instantiate a projectile prefab
        GameUtil.SpawnProjectile(projectilePrefab, fireLocator.position, playerDir, info.team, RangedDamage);


        // Plays a sound (only if you're close)
        if(GameUtil.GetDistanceToPlayer(0, transform.position) < 10f)
        {
            SoundPlayer.PlaySound(audioSource, soundFire, 1f, Random.Range(0.9f, 1.1f));
        }

        // Sets projectile cooldown
        _projectileCooldown = 0;

        // Sets how many projectiles there is left
        projectilesFired++;

        // When there's no projectiles left, close the eye.
        if (projectilesFired >= projectilesCount)
        {
            // Going back to active resets the counters, so the next burst waits a full
            // fireCooldown.
            meshAnimator.PlayAnimation("awaken");
            SetState(State.active);
        }
    }
    #endregion

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so the player check applies only to the sleeping case.
    /// Sight is tested only while sleeping, firing or ready to attack.
    /// </summary>
    private void FixedUpdate()
    {
        // Look if the player is in sight.
        if (state == State.firing || CanAttack || state == State.sleeping && player)
        {
            RaycastHit hit;
            // The sphere starts 0.25 up, has radius 0.2 and reaches 10 units. It only counts as
            // sight when the first thing hit is tagged Player.
            Physics.SphereCast(transform.position + Vector3.up * 0.25f, 0.2f, playerDir, out hit, 10f, (int)Game.Defines.layers.playerAndSolid);
            playerInSight = hit.collider != null && hit.collider.tag == "Player";
        }
    }

    #region Extra Methods
    private void SetState(State newState)
    {
        state = newState;

        if(state == State.active)
        {
            // Every return to active restarts the cooldown and the shot count.
            projectilesFired = 0;
            _projectileCooldown = 0;
            _fireCooldown = 0;
        }
            
        // Floating script is disabled when firing.
        if (floating)
        {
            // Firing holds the eye still; every other state floats.
            floating.enabled = !(state == State.firing);
        }
    }

    // When the player gets close, the EoCha activates. Performed with a simple trigger collider.
    public void OnPlayerEnter()
    {
        player = Level.GetPlayer();
    }
    // When the player walks away, the EoCha stops tracking the player.
    public void OnPlayerLeave()
    {
        player = null;
    }

    protected override void OnDamaged(Vector3 direction, int healthTaken, int armorTaken, bool showEffects, Creature attacker)
    {
        SpawnFx_Damaged(direction, Vector3.zero);

        // Sometimes it can be hurt
        if (Random.Range(0f, 1f) < 0.5f)
        {
            meshAnimator.PlayAnimation("hurt");
            // Hurt is neither active nor firing, so no shots are fired until OnHurtEnd returns it
            // to active with a fresh cooldown.
            SetState(State.hurt);
        }
    }

    public void OnHurtEnd()
    {
        meshAnimator.PlayAnimation("awaken");
        SetState(State.active);
    }

    protected override void OnKilled()
    {
        SetState(State.dead);
        SpawnFx_Killed(Vector3.zero);

        creatureCollider.enabled = false;

        // No rotation animation when the creature dies.
        if (floating)
        {
            floating.enabled = false;
            // Without floating the mesh is left at a fixed 0.25 above the pivot.
            meshAnimator.transform.localPosition = Vector3.up * 0.25f;
        }

        // Finally play the death animation
        meshAnimator.PlayAnimation("death");
    }
    #endregion
}
