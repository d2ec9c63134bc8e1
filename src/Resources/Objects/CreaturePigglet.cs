/*
 * Drives a small wandering creature that walks to random navmesh destinations, swaps between
 * forward and backward walk clips depending on how it faces the player, and sometimes flinches
 * when damaged. A private State enum is the shared state. SetState switches animations and agent
 * movement, and Update dispatches to a per-state handler each frame. The hurt state returns to
 * whatever previousState holds when its clip ends. Death disables colliders, drops an object and
 * plays the die clip, and save and load append state, a target marker, the previous state, the
 * timer and the animator data as '='-separated fields.
 */
using UnityEngine;
using static Game;

public class CreaturePigglet : Creature
{
    #region Inspector

    [Header("Melee Chaotic Properties")]
    [SerializeField] private float idleInterval = 1.5f;
    [SerializeField] private bool sinkInWater = true;
    /// <summary>
    /// Seconds per walk leg; a fresh value is drawn from this range each time wandering starts or
    /// the leg timer runs out.
    /// </summary>
    [SerializeField] private RangeFloat moveDuration = new RangeFloat(1f, 3f);

    [Header("Animations")]
    [SerializeField] private string idleAnimation;
    [SerializeField] private string walkAnimation;
    [SerializeField] private string walkBackAnimation;
    [SerializeField] private string hurtAnimation;
    [SerializeField] private string dieAnimation;
    [SerializeField] private string brutalDieAnimation;

    [Header("Sounds")]
    [SerializeField] private AudioClip soundDamage;
    [SerializeField] private AudioClip soundHitGround;

    [Header("References")]
    [SerializeField] private MeshAtlasAnimation meshAnimator;
    [SerializeField] private GameObject dropOnDeath;

    #endregion

    #region Chaotic Void

    private Creature player;

    protected override MeshAtlasAnimation CreatureMeshAnimator => meshAnimator;

    protected override void OnStart()
    {
        // Entering random already picks a destination and starts the walk clip; player is assigned
        // right after, before any Update reads it in UpdateRandom.
        SetState(State.random);
        player = Level.GetPlayer(0);

        agent.speed = MovementSpeed;

        // Fallback so a loaded, brutally killed creature still has a clip to take its last frame
        // from instead of an empty name.
        if (string.IsNullOrEmpty(brutalDieAnimation))
            brutalDieAnimation = dieAnimation;
    }

    #endregion

    #region Main Methods

    private void Update()
    {
        if (CinematicHud.IsOn)
            return;

        if (state == State.idle)
            UpdateIdle();

        if (state == State.random)
            UpdateRandom();

        if (sinkInWater)
            CheckGroundType();

        UpdateShading();
    }

    #endregion

    #region States

    private enum State { none = -1, idle, random, hurt, dead }

    private State previousState = State.none;
    private State state = State.none;

    private void UpdateIdle()
    {
        if (Alarmed)
            return;

        player.IsInvisible();
    }

    private float timer;
    private bool facingPlayer = true;

    private void UpdateRandom()
    {
        // The dot product of the two forward vectors is negative when they point more than 90
        // degrees apart, e.g. creature facing +z and player facing -z gives -1.
        var isTargetBehind = Vector3.Dot(transform.forward, player.transform.forward) < 0;

        if (isTargetBehind != facingPlayer)
        {
            // Swapping clips at the current frame index keeps the gait in step, so switching
            // between forward and back views does not restart the cycle.
            var keyframe = meshAnimator.CurrentFrameIndex;

            if (isTargetBehind)
                meshAnimator.PlayAnimationWithFrameIndex(walkAnimation, keyframe);
            else
                meshAnimator.PlayAnimationWithFrameIndex(walkBackAnimation, keyframe);

            // Remembering the last result means the clip is only swapped when the sign of the dot
            // product changes, not every frame.
            facingPlayer = isTargetBehind;
        }

        timer -= Time.deltaTime;

        // When the leg time runs out a new random destination is requested (argument 6 here, 4 on
        // entering the state) and the countdown restarts from moveDuration.
        if (timer <= 0)
        {
            Agent_MoveToRandomDestination(6);
            timer = moveDuration.Random;
        }
    }

    private void OnHurtEnd()
    {
        // SetState stored the state active before hurt in previousState, so this resumes it.
        SetState(previousState);
    }

    #endregion

    #region Events

    protected override void OnDamaged(Vector3 direction, int healthTaken, int armorTaken, bool showEffects, Creature attacker)
    {
        // Roughly half of the hits enter hurt, and only when a hurt clip name is set; the damage
        // effect below spawns on every hit.
        if (UnityEngine.Random.Range(0f, 1f) < 0.5f && hurtAnimation != "")
        {
            SoundPlayer.PlaySound(audioSource, ref hurtSounds, 1, UnityEngine.Random.Range(0.9f, 1.1f));
            SetState(State.hurt);
        }

        SpawnFx_Damaged(direction, Vector3.zero, 1f);
    }

    private void OnKilledCommon()
    {
        // Shared by a live death and by loading a dead creature, so it only touches colliders, the
        // mesh offset, ground and shading, never sounds or drops.
        creatureSolidCollider.enabled = false;

        if (meshAnimator)
            meshAnimator.transform.localPosition = Vector3.zero;

        creatureCollider.enabled = false;

        // Update already checks the ground every frame when sinkInWater is on; this one-off check
        // covers the other setting.
        if (sinkInWater == false)
            CheckGroundType();

        UpdateShading();
    }

    protected override void OnKilled()
    {
        if (Alive == false)
        {
            PushManager.Push(transform, 0.4f, 2.5f, lastDamageDirection, 0.3f);
        }

        OnKilledCommon();

        SoundPlayer.PlaySoundOnPosition(soundDie, transform.position, 1f, UnityEngine.Random.Range(0.95f, 1.05f), -1f);

        SetState(State.dead);

        Instantiate(dropOnDeath, transform.position, Quaternion.identity);

        SpawnFx_Killed(Vector3.zero);

        // When the die clip finishes, OnDeathAnimationEnd plays the ground-hit sound, spawns its
        // effect and hides the shadow.
        meshAnimator.PlayAnimation(dieAnimation, OnDeathAnimationEnd);
    }

    public void OnDeathAnimationEnd()
    {
        SoundPlayer.PlaySound(audioSource, Game.Sounds.creatureHitGround);

        SpawnFx_OnDeathAnimation(Vector3.zero);

        if (shadow)
            shadow.gameObject.SetActive(false);
    }

    #endregion

    #region Setters

    /// <summary>
    /// Re-entering the current state is ignored, so previousState never ends up equal to state.
    /// Idle and hurt stop the agent, random restarts wandering, and dead or none only change the
    /// fields.
    /// </summary>
    private void SetState(State newState)
    {
        if (state == newState)
            return;

        previousState = state;
        state = newState;

        switch (state)
        {
            case State.idle:
            {
                    Agent_Stop();
                    meshAnimator.PlayAnimation(idleAnimation, null);
                    return;
            }

            case State.hurt:
            {
                    Agent_Stop();
                    meshAnimator.PlayAnimation(hurtAnimation, OnHurtEnd);
                    return;
            }

            case State.random:
            {
                    meshAnimator.PlayAnimation(walkAnimation, null);
                    Agent_MoveToRandomDestination(4);
                    timer = moveDuration.Random;
                    return;
            }
        }
    }

    #endregion

    #region Save & Load

    protected override string SaveObject_AdditionalInfo()
    {
        // Fields follow the base data as =state=target=previousState=timer=animator, with the
        // timer in truncated hundredths, e.g. 1.237 s saves as 123.
        return string.Concat("=" + (int)state +
                             "=" + (targetCreature ? targetCreature.UID : "x") +
                             "=" + (int)previousState +
                             "=" + (int)(timer * 100),
                             "=", meshAnimator.SaveString);
    }

    protected override void LoadObject_AdditionalInfo(ref string[] val, int idx)
    {
        if (meshAnimator)
            meshAnimator.Stop();

        // SetState runs first, so its side effects (clip, destination, timer) are then overwritten
        // by the saved timer and animator string below.
        SetState((State)int.Parse(val[idx]));

        if (Alive == false)
            OnKilledCommon();

        // Any saved target other than the marker x is restored as Level.Player1.
        if (val[idx + 1] != "x")
            targetCreature = Level.Player1;

        previousState = (State)int.Parse(val[idx + 2]);
        timer = (int.Parse(val[idx + 3]) / 100f);
        meshAnimator.LoadSaveString(val[idx + 4]);

        // A dead creature whose clip is no longer playing is posed on the last frame of the brutal
        // or normal die clip.
        if (Alive == false && !meshAnimator.Playing)
            meshAnimator.SetLastFrameFromAnimation(BrutallyKilled ? brutalDieAnimation : dieAnimation);
    }

    #endregion
}
