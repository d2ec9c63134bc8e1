/*
 * Runs a stationary ranged creature that fires homing projectiles at the player once a cooldown
 * has elapsed and a clear line of sight exists. OnPlayerEnter and OnPlayerLeave set and clear the
 * player reference. Update counts the cooldown while idle, and FixedUpdate refreshes playerInSight
 * with sphere casts. A shot goes from Fire through OnFire to OnFireAnimationEnd and back to idle.
 * A damaging hit at low health detaches it instead: it drops under gravity and dies in
 * OnHitGround, scattering the same splash projectiles as a normal kill.
 */
using UnityEngine;

public class Chaoshive : Creature
{
    private enum State
    {
        idle,
        firing,
        hurt,
        dead,
        falling
    }

    [SerializeField]
    private GameObject projectilePrefab;

    [SerializeField]
    private MeshAtlasAnimation meshAnimator;

    [SerializeField]
    private float fireCooldown = 2f;

    [SerializeField]
    private Transform fireLocator;

    [SerializeField]
    private AudioClip soundFire;

    [SerializeField]
    private AudioClip soundFireSpawn;

    [SerializeField]
    private AudioClip soundAppear;

    /// <summary>
    /// Once health is at or below this, a damaging hit switches to falling instead of the normal
    /// hurt roll.
    /// </summary>
    [SerializeField]
    private int detachHealthLimit = 20;

    [SerializeField]
    private GravityObject gravityObject;

    [SerializeField]
    private GameObject fxSplash;

    [SerializeField]
    private GameObject projectileSplash;

    [Header("Anim")]
    [SerializeField]
    private string animIdle = "idle";

    [SerializeField]
    private string animFire = "fire";

    [SerializeField]
    private string animDeath = "death";

    [SerializeField]
    private string animDeathBrutal = "death";

    private State state;

    private int projectilesFired;

    private bool playerInSight;

    private float fireCooldownTimer;

    private PlayerController player;

    /// <summary>
    /// True only while idle, with a player reference, after the timer has gone strictly past
    /// fireCooldown.
    /// </summary>
    private bool CanAttack
    {
        get
        {
            if (player && fireCooldownTimer > fireCooldown)
            {
                return state == State.idle;
            }

            return false;
        }
    }

    /// <summary>
    /// A fresh spawn starts idle. A loaded one keeps its restored state, and a loaded dead one is
    /// hidden.
    /// </summary>
    protected override void OnStart()
    {
        if (!base.Loaded)
        {
            SetState(State.idle);
        }
        else if (state == State.dead)
        {
            base.gameObject.SetActive(value: false);
        }
    }

    /// <summary>
    /// Measured from the muzzle point and used both for aiming projectiles and for the sight casts.
    /// </summary>
    private Vector3 PlayerDir => (Level.Player1.transform.position - fireLocator.position).normalized;

    private void Update()
    {
        if (state == State.idle && player)
        {
            // Adding stops once the timer reaches fireCooldown. The last frame's step usually
            // carries it just past, for example 1.99 + 0.016 = 2.006, which passes the strict
            // check in CanAttack.
            if (fireCooldownTimer < fireCooldown)
            {
                fireCooldownTimer += Time.deltaTime;
            }

            if (CanAttack && playerInSight)
            {
                Fire();
            }
        }
    }

    /// <summary>
    /// Enters firing, which plays the fire animation. OnFire spawns the projectile later. The sound
    /// plays only when the player is within 15 units.
    /// </summary>
    private void Fire()
    {
        SetState(State.firing);
        if (GameUtil.GetDistanceToPlayer(0, base.transform.position) < 15f)
        {
            SoundPlayer.PlaySound(audioSource, soundFire, 1f, Random.Range(0.9f, 1.1f));
        }
    }

    public void OnFire()
    {
        // Spawns a projectile that follows the player, with Team.Any and this creature's ranged
        // damage.
        GameUtil.SpawnProjectile_Follow(projectilePrefab, fireLocator.position, Level.Player1.gameObject, PlayerDir, Team.Any, RangedDamage);
        if (GameUtil.GetDistanceToPlayer(0, base.transform.position) < 15f)
        {
            SoundPlayer.PlaySound(audioSource, soundFireSpawn, 1f, Random.Range(0.9f, 1.1f));
        }
    }

    public void OnFireAnimationEnd()
    {
        // Returning to idle resets fireCooldownTimer to 0, so the next shot waits a full
        // fireCooldown.
        SetState(State.idle);
    }

    public void OnAwaken()
    {
        fireCooldownTimer = fireCooldown * 0.8f;
        SetState(State.idle);
    }

    protected override void OnDeAlarmed()
    {
        if (base.Alive)
        {
            SetState(State.idle);
        }
    }

    private void FixedUpdate()
    {
        // Sight is refreshed only while firing or when a shot is ready.
        if (state == State.firing || CanAttack)
        {
            float distance = 15f;
            float y = 0.6f;
            // The first cast hits only the creature layer. If it meets a creature other than the
            // player, sight is denied without checking walls.
            Physics.SphereCast(base.transform.position + Vector3.up * y, 0.15f, PlayerDir, out var hitInfo, distance, (int)Game.Defines.layers.creature);
            if (hitInfo.collider && hitInfo.collider.tag != "Player")
            {
                playerInSight = false;
                return;
            }

            // The second cast stops at the first solid or player hit, so a wall in front of the
            // player makes playerInSight false.
            Physics.SphereCast(base.transform.position + Vector3.up * y, 0.15f, PlayerDir, out var sightHit, distance, (int)Game.Defines.layers.playerAndSolid);
            playerInSight = sightHit.collider != null && sightHit.collider.tag == "Player";
            if (playerInSight && !base.Alarmed)
            {
                SetAlarmed(value: true);
            }
        }
    }

    private void SetState(State newState)
    {
        state = newState;
        // Both colliders are off only when dead. Entering idle zeroes the shot counter and the
        // cooldown timer.
        creatureCollider.enabled = state != State.dead;
        creatureSolidCollider.enabled = state != State.dead;
        if (state == State.idle)
        {
            meshAnimator.PlayAnimation(animIdle);
            projectilesFired = 0;
            fireCooldownTimer = 0f;
        }
        else if (state == State.firing)
        {
            meshAnimator.PlayAnimation(animFire);
        }
    }

    public void OnPlayerEnter()
    {
        player = Level.GetPlayer(0);
    }

    public void OnPlayerLeave()
    {
        player = null;
    }

    protected override void OnDamaged(Vector3 direction, int healthTaken, int armorTaken, bool showEffects, Creature attacker)
    {
        // The hurt chance is 20% mid-shot and 60% otherwise. While falling, no further hurt state
        // is entered.
        float hurtChance = ((state == State.firing) ? 0.2f : 0.6f);
        if (state != State.falling && CurrentHealth <= detachHealthLimit)
        {
            gravityObject.enabled = true;
            meshAnimator.PlayAnimation("hurt");
            SetState(State.falling);
            SpawnFx_Damaged(direction, Vector3.zero);
        }
        else
        {
            if (state != State.falling && Random.Range(0f, 1f) < hurtChance)
            {
                meshAnimator.PlayAnimation("hurt");
                SoundPlayer.PlaySound(audioSource, ref hurtSounds, 1f, Random.Range(0.9f, 1.1f));
                SetState(State.hurt);
            }

            SpawnFx_Damaged(direction, Vector3.zero);
        }
    }

    public void OnHurtEnd()
    {
        meshAnimator.PlayAnimation("idle");
        SetState(State.idle);
    }

    protected override void OnKilled()
    {
        state = State.dead;
        // The object is deactivated at once. The splash effects and projectiles are spawned from
        // its position.
        base.gameObject.SetActive(value: false);
        SpawnFx_Killed(Vector3.zero);
        if (GameUtil.GetDistanceToPlayer(0, base.transform.position) < 15f)
        {
            SoundPlayer.PlaySound(audioSource, soundDie, 1f, Random.Range(0.9f, 1.1f));
        }

        creatureCollider.enabled = false;
        meshAnimator.PlayAnimation(animDeath);
        SpawnOnKilledStuff();
    }

    protected override string SaveObject_AdditionalInfo()
    {
        // The order matches LoadObject_AdditionalInfo. The target is written as its UID, or 'x'
        // when there is none, and the cooldown timer in hundredths.
        return "=" + (int)state + "=" + (targetCreature ? targetCreature.UID : "x") + "=" + projectilesFired + "=" + (playerInSight ? "1" : "0") + "=" + (int)(fireCooldownTimer * 100f) + "=" + meshAnimator.SaveString;
    }

    protected override void LoadObject_AdditionalInfo(ref string[] val, int idx)
    {
        // SetState runs before the saved values are read, so its resets of the counter and timer
        // are overwritten.
        SetState((State)int.Parse(val[idx]));
        // Only the presence of a target is restored. Any saved UID maps to Level.Player1.
        if (val[idx + 1] != "x")
        {
            targetCreature = Level.Player1;
        }

        projectilesFired = int.Parse(val[idx + 2]);
        playerInSight = val[idx + 3] == "1";
        fireCooldownTimer = (float)int.Parse(val[idx + 4]) / 100f;
        meshAnimator.LoadSaveString(val[idx + 5]);
        if (!base.Alive && !meshAnimator.Playing)
        {
            meshAnimator.SetLastFrameFromAnimation(BrutallyKilled ? animDeathBrutal : animDeath);
            meshAnimator.enabled = false;
        }
    }

    /// <summary>
    /// Three splash projectiles fly out in random horizontal directions, made by rotating the
    /// player's forward vector about the up axis. Each starts 0.15 units from the center, with 15
    /// damage and Team.Any.
    /// </summary>
    private void SpawnOnKilledStuff()
    {
        Object.Instantiate(fxSplash, base.transform.position + Vector3.up * 0.5f, Quaternion.identity);
        SpawnBrutalDeathParticles(Vector3.one * 0.25f);
        Vector3 position = base.transform.position + Vector3.up * 0.5f;
        for (int i = 0; i < 3; i++)
        {
            Vector3 splashDirection = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.up) * Level.GetPlayer(0).transform.forward;
            GameUtil.SpawnProjectile(projectileSplash, position + splashDirection * 0.15f, splashDirection, Team.Any, 15);
        }
    }

    /// <summary>
    /// Ends a detach fall. It processes kill stats, spawns the death splash, hides the creature and
    /// zeroes any remaining health.
    /// </summary>
    public void OnHitGround()
    {
        ForceOnKillStatsProcess();
        meshAnimator.Stop();
        SpawnOnKilledStuff();
        state = State.dead;
        base.gameObject.SetActive(value: false);
        if (CurrentHealth > 0)
        {
            data.currentHealth = 0;
        }
    }
}
