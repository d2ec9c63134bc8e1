/*
 * Runs a stationary tentacle enemy that can start hidden, rises when the player comes near or
 * through ForceRise, and then shoots projectiles at the player on a cooldown. FixedUpdate
 * sphere-casts toward the player to set playerInSight, which Update uses to trigger rising and
 * firing. The player reference exists only between OnPlayerEnter and OnPlayerLeave. Fire starts
 * the fire animation, OnFire spawns the projectile, and OnFireAnimationEnd returns to idle.
 * Colliders stay off while sleeping, rising or dead, and state round-trips through an
 * '='-separated save string.
 */
using UnityEngine;

public class Tentacle : Creature
{
    [UnityEngine.SerializeField]
    private float fireCooldown = 2;
    [SerializeField]
    private GameObject projectilePrefab;
    [SerializeField]
    private MeshAtlasAnimation meshAnimator;
    [UnityEngine.SerializeField]
    private Transform fireLocator;
    [SerializeField]
    private AudioClip soundFire;
    [SerializeField]
    private AudioClip soundFireSpawn;

    [SerializeField]
    private bool startHidden = true;
    [SerializeField]
    private float appearDistance = 5;
    [UnityEngine.SerializeField]
    private AudioClip soundAppear;

    [UnityEngine.Header("Anim")]
    [UnityEngine.SerializeField]
    private string animIdle = "idle";
    [UnityEngine.SerializeField]
    private string animFire = "fire";
    [UnityEngine.SerializeField]
    private string animDeath = "death";
    [UnityEngine.SerializeField]
    private string animDeathBrutal = "death";
    private State state;
    private int projectilesFired;
    /// <summary>
    /// Unit vector to the player, refreshed each frame only while a player is set; it keeps its
    /// last value after the player leaves.
    /// </summary>
    private Vector3 playerDir = Vector3.zero;
    private bool playerInSight;
    private float fireCooldownTimer;
    private PlayerController player;

    /// <summary>
    /// Firing requires idle state and a timer strictly past fireCooldown.
    /// </summary>
    private bool CanAttack => fireCooldownTimer > fireCooldown && state == State.idle;

    protected override void OnStart()
    {
        if (!Loaded)
        {
            // A hidden tentacle stays in the default state, sleeping (value 0), with its colliders
            // off until it rises.
            if (!startHidden) SetState(State.idle);
            else
            {
                creatureCollider.enabled = false;
                creatureSolidCollider.enabled = false;
            }
        }
        CheckGroundType();
    }

    private void Update()
    {
        if (player) playerDir = (player.transform.position - transform.position).normalized;

        // The cooldown accrues only while idle and while a player is present.
        if (state == State.idle && player)
        {
            if (fireCooldownTimer < fireCooldown)
            {
                fireCooldownTimer += Time.deltaTime;
            }

            if (CanAttack && playerInSight) Fire();
        }

        // Unless rising is limited to triggers, a sleeping tentacle rises once the player is in
        // sight and within appearDistance.
        if (!riseByTriggerOnly)
        {
            if (state == State.sleeping && playerInSight && player && Vector3.Distance(player.transform.position, transform.position) < appearDistance)
            {
                Rise();
            }
        }
    }

    private void Rise()
    {
        SetAlarmed();
        // sequence keeps the colliders off while the awake animation plays. OnAwaken, which is not
        // called in this class, switches to idle.
        SetState(State.sequence);
        meshAnimator.PlayAnimation("awake");

        // Sound
        float dist = GameUtil.GetDistanceToPlayer(0, transform.position);
        // Sounds play only within 15 units of player 0.
        if (dist < 15)
            SoundPlayer.PlaySound(audioSource, soundAppear, 1, Random.Range(.9f, 1.1f));
    }

    internal override void ForceRise()
    {
        if (state != State.sleeping) return;
        Rise();
    }

    private void Fire()
    {
        SetState(State.firing);

        // Sound
        float dist = GameUtil.GetDistanceToPlayer(0, transform.position);
        if (dist < 15)
            SoundPlayer.PlaySound(audioSource, soundFire, 1, Random.Range(.9f, 1.1f));
    }

    public void OnFire()
    {
        GameUtil.SpawnProjectile(projectilePrefab, fireLocator.position, playerDir, info.team,
            RangedDamage);

        // Sound
        float dist = GameUtil.GetDistanceToPlayer(0, transform.position);
        if (dist < 15)
            SoundPlayer.PlaySound(audioSource, soundFireSpawn, 1, Random.Range(.9f, 1.1f));
    }

    public void OnFireAnimationEnd()
    {
        SetState(State.idle);
    }

    public void OnAwaken()
    {
        fireCooldownTimer = fireCooldown * .8f;
        SetState(State.idle);
    }

    protected override void OnDeAlarmed()
    {
        if (Alive) SetState(State.idle);
    }

    private void FixedUpdate()
    {
        // Sight is tested only while firing, when ready to fire, or while sleeping with a player
        // present; otherwise playerInSight keeps its last value.
        if (state == State.firing || CanAttack || (state == State.sleeping && player))
        {
            float range = 15;
            float eyeHeight = .6f;
            // The first cast hits creatures only, so any creature not tagged Player in the way
            // blocks sight. The second cast, against player and solid layers, requires the first
            // thing hit to be the player, so walls also block.
            Physics.SphereCast(transform.position + Vector3.up * eyeHeight, .15f, playerDir, out RaycastHit creatureHit, range, (int)Game.Defines.layers.creature);
            if (creatureHit.collider && creatureHit.collider.tag != "Player")
            {
                playerInSight = false;
                return;
            }

            Physics.SphereCast(transform.position + Vector3.up * eyeHeight, .15f, playerDir, out RaycastHit hit, range, (int)Game.Defines.layers.playerAndSolid);
            playerInSight = hit.collider != null && hit.collider.tag == "Player";

            if (playerInSight && !Alarmed)
            {
                SetAlarmed();
            }
        }
    }

    private void SetState(State newState)
    {
        state = newState;

        // Colliders are enabled exactly in idle, firing and hurt.
        creatureCollider.enabled = state != State.dead && state != State.sleeping && state != State.sequence;
        creatureSolidCollider.enabled = state != State.dead && state != State.sleeping && state != State.sequence;

        if (state == State.idle)
        {
            meshAnimator.PlayAnimation(animIdle);
            // Entering idle resets the shot count and cooldown, so every return to idle waits a
            // full fireCooldown before the next shot.
            projectilesFired = 0;
            fireCooldownTimer = 0;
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
        // Hurt-reaction chance is 20% while firing and 60% otherwise. The hurt state is left
        // through OnHurtEnd.
        float chance = state == State.firing ? .2f : .6f;
        if (Random.Range(0f, 1f) < chance)
        {
            meshAnimator.PlayAnimation("hurt");
            SoundPlayer.PlaySound(audioSource,ref hurtSounds, 1, Random.Range(.9f, 1.1f));
            SetState(State.hurt);
        }

        SpawnFx_Damaged(direction); // We need this so blood appears EVERY time this actor gets hit
    }

    public void OnHurtEnd()
    {
        meshAnimator.PlayAnimation("idle");
        SetState(State.idle);
    }

    protected override void OnKilled()
    {
        SetState(State.dead);
        SpawnFx_Killed();

        // Sound
        float dist = GameUtil.GetDistanceToPlayer(0, transform.position);
        if (dist < 15)
            SoundPlayer.PlaySound(audioSource, soundDie, 1, Random.Range(.9f, 1.1f));

        creatureCollider.enabled = false;
        meshAnimator.PlayAnimation(animDeath);
    }

    protected override string SaveObject_AdditionalInfo()
    {

        // Seven fields: state, target marker, projectilesFired, playerInSight, playerDir, cooldown
        // in whole hundredths and the animator string. LoadObject_AdditionalInfo reads them back
        // at idx to idx+6.
        return string.Concat("="
                    + ((int)state)
                    + "=" + (targetCreature ? targetCreature.UID : "x")
                    + "=" + projectilesFired.ToString()
                    + "=" + (playerInSight ? "1" : "0")
                    + "=" + SaveGame.Vector3ToString(playerDir)
                    + "=" + ((int)(fireCooldownTimer*100))
                    , "=", meshAnimator.SaveString);
    }

    protected override void LoadObject_AdditionalInfo(ref string[] val, int idx)
    {
        SetState((State)int.Parse(val[idx]));
        if (val[idx + 1] != "x")
        {
            // Any saved target reloads as Level.Player1.
            targetCreature = Level.Player1;
        }
        projectilesFired = int.Parse(val[idx + 2]);
        playerInSight = val[idx + 3] == "1";
        playerDir = SaveGame.StringToVector3(val[idx + 4]);
        fireCooldownTimer = (int.Parse(val[idx + 5])) / 100f;
        meshAnimator.LoadSaveString(val[idx + 6]);

        // A dead tentacle whose death animation has finished is posed on its last frame with the
        // animator turned off.
        if (!Alive)
        {
            if (!meshAnimator.Playing) 
            {
                meshAnimator.SetLastFrameFromAnimation(BrutallyKilled ? animDeathBrutal : animDeath);
                meshAnimator.enabled = false;
            }
        }
    }


    private enum State
    {
        sleeping = 0,
        idle = 1,
        firing = 2,
        hurt = 3,
        dead = 4,
        sequence = 5,
    }
}
