/*
 * Turret that shoots following projectiles at player 1. While powered and idle, it builds a
 * cooldown. When the cooldown reaches fireInterval and a raycast sees the player within
 * attackRange, it plays a prepare animation and sound. After firePauseInterval, it plays the shoot
 * animation and enters firing. It stays in firing until OnFire spawns the projectile and returns
 * it to idle. Only the powered flag is saved.
 */
using static Game;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class StoneSkull : PowerNode, ISaveable
{
    private enum State
    {
        idle,
        preparing,
        firing
    }
    
    [SerializeField] private float fireInterval = 2.5f;
    [SerializeField] private float firePauseInterval = 0.5f;
    [SerializeField] private float attackRange = 10;
    [SerializeField] private int damage = 20;
    [SerializeField] private MeshAtlasAnimation meshAnimator;
    [SerializeField] private GameObject projectile;
    [SerializeField] private AudioClip soundFire;
    [SerializeField] private AudioClip soundPrepare;
    
    private Saveable saveable = new Saveable();

    /// <summary>
    /// Holds true once the capped cooldown reaches fireInterval; with the default 2.5 the skull
    /// must spend about 2.5 s idle before it can fire again.
    /// </summary>
    private bool ReadyToFire { get { return cooldownTimer >= fireInterval; } }
    
    private bool powered = true;
    private float cooldownTimer;
    private float firePauseTimer;
    private State state = State.idle;

    private void Start()
    {

    }

	private void FixedUpdate()
    {
        
    }

    private bool TargetInRange()
    {
        // The distance check comes first, so no raycast is cast when the player is beyond
        // attackRange.
        var vector = (Level.Player1.transform.position - transform.position);
        var distance = vector.magnitude;
        if (distance > attackRange)
            return false;
        
        RaycastHit hitInfo;
        // The ray starts half a unit above the skull and tests player and solid layers. It
        // succeeds only if the first hit is tagged Player, so walls block the shot.
        if (Physics.Raycast(transform.position + Vector3.up * .5f, vector.normalized,out hitInfo, attackRange, (int)Defines.layers.playerAndSolid))
        {
            if (hitInfo.collider.tag == "Player")
                return true;
        }

        return false;
    }
    
    private void Update()
    {
        if (!powered)
            return;

        // The firing state has no case, so Update does nothing until OnFire resets the state to
        // idle.
        switch (state)
        {
            case (State.idle):
                // The cooldown grows only up to fireInterval and keeps counting even when no
                // target is present, so a player entering range can be shot at once.
                if (cooldownTimer < fireInterval)
                    cooldownTimer += Time.deltaTime;
                if (ReadyToFire && TargetInRange())
                {
                    Fire();
                }
                break;
            case(State.preparing):
                // The pause between prepare and shoot is counted here; with the default 0.5 at 60
                // fps, the shoot animation starts after about 30 frames.
                if (firePauseTimer < firePauseInterval)
                    firePauseTimer += Time.deltaTime;
                else
                {
                    meshAnimator.PlayAnimation("Shoot");
                    state = State.firing;
                    firePauseTimer = 0;
                    SoundPlayer.PlaySoundOnPosition(soundFire, transform.position, 1, 1, 8);
                }
                break;
        }
    }

    private void Fire()
    {
        // Both timers restart at zero, so the next cooldown is counted from this shot.
        cooldownTimer = 0;
        firePauseTimer = 0;
        state = State.preparing;
        meshAnimator.PlayAnimation("Prepare");
        SoundPlayer.PlaySoundOnPosition(soundPrepare, transform.position, 0.3f, 1f, 8);
    }

    public void OnFire()
    {
        // Aims 0.4 units above the player's position. The projectile spawns 0.4 up and 0.4 along
        // the aim direction from the skull.
        var fireDir = (Level.Player1.transform.position + Vector3.up * 0.4f - transform.position).normalized;
        var firePosition = transform.position + Vector3.up * 0.4f + fireDir*0.4f;
        GameUtil.SpawnProjectile_Follow(projectile, firePosition, Level.Player1.gameObject,fireDir,  Team.Any, damage);
        state = State.idle;
    }

    internal override void OnPowerNodeActivated()
    {
        powered = true;
        return;
    }

    internal override void OnPowerNodeDeactivated()
    {
        powered = false;
        // The skull is flagged for saving only if it is not already flagged.
        if (saveable.Flagged == false)
        {
            SaveGame.FlagSaveable(this);
        }
        return;
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }

    public void LoadObject(ref string[] val)
    {
        // Only "0" changes state; any other value leaves powered at its default true.
        if(val[1] == "0")
        {
            powered = false;
        }
    }

    public string SaveObject()
    {
        return saveable.ID + "=" + (powered ? "1" : "0");
    }
}
