using UnityEngine;
using UnityEngine.Events;
using UnityEngine.AI;

/// <summary>
/// Creature for the Treasure Goblin enemy.
/// </summary>
public class CreatureTreasureGoblin : Creature
{
    #region Variables - Serialized

    [Header("Treasure Goblin Properties")]
    #region Goblin Properties
    [SerializeField]
    private float idleInterval = 1.5f; // Duration before goblin will start moving again.
    [SerializeField]
    private bool sinkInWater = true; // Should the goblin sinks in water?
    [SerializeField]
    private RangeFloat moveDuration = new RangeFloat(1f, 3f); // Duration of movement in state random.
    [SerializeField]
    private RangeFloat tauntDuration = new RangeFloat(1f, 2f); // Duration of taunting.
    [SerializeField]
    private RangeFloat tauntInterval = new RangeFloat(3f, 5f); // Interval between taunts.
    [SerializeField]
    private float timeBeforeDisappears = 10f; // Duration before fleeing.

    // Everything abour particles.
    [SerializeField]
    private ParticleSystem particles;
    #endregion

    [Header("Animations")]
    #region Animations
    [SerializeField]
    private string idleAnimation;
    [SerializeField]
    private string walkAnimation;
    [SerializeField]
    private string walkBackAnimation;
    [SerializeField]
    private string hurtAnimation;
    [SerializeField]
    private string dieAnimation;
    [SerializeField]
    private string escapeAnimation;
    [SerializeField]
    private string spawnAnimation;
    [SerializeField]
    private string tauntAnimation;
    #endregion

    [Header("Sounds")]
    #region Sounds
    [SerializeField]
    private AudioClip soundDamage; // Plays when damaged, priority over hurtSound on animation Hurt.
    [SerializeField]
    private AudioClip soundHitGround; // Plays when hitting the ground. Priority over footsteps in animation.
    [SerializeField]
    private AudioClip soundTaunt; // Plays when taunting.
    [SerializeField]
    private AudioClip soundEscapes; // Plays when fleeing.
    [SerializeField]
    private AudioClip soundWalk; // Plays when moving around. in the case of a taunt, the base sound channel will be interrupted.
    #endregion

    [Header("References")]
    #region References
    // Get scripts and references.
    [SerializeField]
    private MeshAtlasAnimation meshAnimator;
    [SerializeField]
    private GameObject dropOnDeath;

    // Drops and sequence.
    [SerializeField]
    private PickupInfo[] drops;
    #endregion

    #endregion

    #region Variables - States

    // Goblin states.
    private enum State
    {
        none = -1,

        idle, // Doesn't move
        taunt, // Stays still but taunts.
        random, // Moves around.

        hurt, // Stunned.

        spawn, // Spawns from ground.
        escape, // Leaves from ground.

        dead
    }

    private State previousState = State.none;
    private State state = State.none;

    #endregion

    #region Variables

    // Behaviour variables.
    private Creature player;
    private float timer; // Different depending on state.
    private float timerTaunt; // Counter for taunts.
    private int dropSequence;
    private float dropPerHealth;
    private float timeActive;
    private float healthOverflow; // If health event is too short, save it.
    private Vector3 targetLocation = Vector3.zero;
    private bool facingPlayer = true; // Towards the player or away?

    #endregion

    #region ODE Methods

    /// <summary>
    /// Called from Creature Spawner. Meant to tell the goblin to come out of the ground of its own accord.
    /// </summary>
    internal void Spawn()
    {
        SetState(State.spawn);

        #region Write to Save File
        // Write to Save File
        SaveGame.RegisterDynamicSaveable(this);
        #endregion
    }

    /// <summary>
    /// Runs after Spawn() when the goblin came from a spawner, so the default below applies only to
    /// goblins that no state has been set on yet.
    /// </summary>
    protected override void OnStart()
    {
        #region Sets the state to random by default.
        // Sets the state to random by default.
        if (state == State.none)
        {
            // Spawn() and loading both set a state before this, so only a goblin placed directly
            // in the level starts wandering here.
            SetState(State.random);
        }
        #endregion

        #region Initializes the variables
        // Initializes the variables
        player = Level.GetPlayer();
        timerTaunt = tauntInterval.Random;
        // Spreads the drops evenly over max health, with one extra share so the whole sequence is
        // out before health runs out. With 100 max health and 4 drops, every 20 health taken
        // releases one drop, and all four are out after 80 damage.
        dropPerHealth = (info.maxHealth / (drops.Length + 1f));

        if (!Alive)
        {
            // Silences the sounds
            audioSource.Stop();
        }
        #endregion
    }

    private void Update()
    {
        #region Disables OnUpdate if the player isn't in control
        // Disables OnUpdate if the player isn't in control
        if (CinematicHud.IsOn)
        {
            // Returning here also freezes the despawn and taunt countdowns for the length of a
            // cinematic.
            return;
        }
        #endregion

        #region Desables audioSource if timeScale isn't normal
        // Disables audioSource if timeScale isn't normal
        audioSource.enabled = Time.timeScale > 0;
        #endregion

        #region Update Creature States

        #region Idle
        // Update if on Idle.
        if (state == State.idle)
        {
            UpdateIdle();
        }
        #endregion

        #region Random
        // Update if on Random.
        if (state == State.random)
        {
            UpdateRandom();
        }
        #endregion

        #endregion

        #region Checks despawning initiatives
        // Checks despawning initiatives
        if ((Alive) & (!(state == State.escape)))
        {
            // Checks countdown before despawning
            timeActive += Time.deltaTime;

            // timeActive only grows while alive and not escaping, so a dead goblin never escapes.
            if (timeActive >= timeBeforeDisappears)
            {
                // Time's up. Get the HECK out of there.
                SetState(State.escape);
                // Skips the taunt and water checks for the frame the escape starts.
                return;
            }
        }
        #endregion

        #region Taunting Initiatives 
        #region General Taunt Initiative
        // Every taunt is handled here.
        if (!(state == State.taunt))
        {
            // Count up for the next taunt, unless we're already doing it.
            timerTaunt -= Time.deltaTime;

            // The countdown keeps running in hurt, spawn and other states, but a taunt only starts
            // from random or idle. An overdue taunt can therefore start the first frame the goblin
            // is back to wandering.
            if (timerTaunt <= 0)
            {
                if ((state == State.random) || (state == State.idle))
                {
                    // The taunt case in SetState does not set the timer, so it has to be set
                    // before the state change.
                    timer = tauntDuration.Random;
                    SetState(State.taunt);
                    timerTaunt = tauntInterval.Random; // Sets countdown.
                }
            }
        }
        #endregion

        #region Taunt Initiatives

        // While taunting
        if (state == State.taunt)
        {
            // Count up how much he's going to taunt.
            timer -= Time.deltaTime;
            // A taunt always ends in random, never back in idle.
            if (timer <= 0)
            {
                // Times up. Resume messing around.
                SetState(State.random);
            }
        }
        #endregion
        #endregion

        #region Sinks in water if needed
        // Sinks in water if needed
        if (sinkInWater)
        {
            CheckGroundType(); // Checks if we're in water or not; if we are, then we sink.
        } 
        #endregion

        // Update Shading information
        UpdateShading();
    }

    #endregion

    #region Update Scripts

    #region UpdateIdle
    private void UpdateIdle()
    {
        if (!Alarmed)
        {
            player.IsInvisible(); // Checks if the player is wearing a shadow cloak
        }
    }
    #endregion

    #region UpdateRandom
    private void UpdateRandom()
    {
        if(agent.remainingDistance <= agent.stoppingDistance)
        {
            GoToRandomLocationInRange();
        }

        // A negative dot means the goblin's forward points against the player's forward, so its
        // front is turned toward the player.
        bool facingPlayerNow = Vector3.Dot(transform.forward, player.transform.forward) < 0;

        if (facingPlayerNow != facingPlayer)
        {
            // The current frame is kept so switching between front and back walk does not restart
            // the stride.
            int currentFrame = meshAnimator.CurrentFrameIndex;

            if (facingPlayerNow)
            {
                meshAnimator.PlayAnimationWithFrameIndex(walkAnimation, currentFrame);
            }
            else
            {
                meshAnimator.PlayAnimationWithFrameIndex(walkBackAnimation, currentFrame);
            }

            facingPlayer = facingPlayerNow;
        }
    }
    #endregion

    #endregion

    #region EventMethods

    /// <summary>
    /// Animation callback from the spawn animation. It turns back on the colliders and shadow that
    /// the spawn case switched off.
    /// </summary>
    void OnSpawnEnd()
    {
        // The taunt timer set in the spawn case is what ends this first taunt.
        SetState(State.taunt);
        creatureCollider.enabled = true;
        creatureSolidCollider.enabled = true;
        shadow.gameObject.SetActive(true);
    }

    /// <summary>
    /// Animation callback from the hurt animation. A taunt cut short by a hit is not resumed; the
    /// goblin wanders with a fresh taunt interval instead.
    /// </summary>
    void OnHurtEnd()
    {
        // Hurt stopped the agent. It is released before the state change, which may stop it again
        // when returning to idle.
        agent.isStopped = false;

        if (previousState == State.taunt)
        {
            timerTaunt = tauntInterval.Random; // Sets timer countdown to random
            SetState(State.random); // Go back to doing your thing!
        }
        else
        {
            SetState(previousState); // Go back whatever you were doing
        }
    }

    /// <summary>
    /// When the 50% roll plays the hurt sound, a taunt keeps going; only on the other half does a
    /// hit break the taunt. Drops are handled on every hit either way.
    /// </summary>
    protected override void OnDamaged(Vector3 direction, int healthTaken, int armorTaken, bool showEffects, Creature attacker)
    {
        // Isolated damage sounds if we want to
        if (Random.Range(0, 1.0f) < 0.5f && hurtAnimation != "") // 50 / 50 chance
        {
            // Plays a common damaged sound.
            SoundPlayer.PlaySoundOnPosition(ref hurtSounds, transform.position, 1f, Random.Range(1.2f, 1.3f));
        }
        else if (state == State.taunt)
        {
            timerTaunt = tauntInterval.Random; // Sets timer countdown to random
            SetState(State.random); // Go back to doing your thing!
        }

        // Blood and coins splatter
        SpawnFx_Damaged(direction, Vector3.zero);

        #region Drop sequence calculations
        // healthOverflow carries the fraction of a drop between hits. With dropPerHealth 20, a 30
        // damage hit gives 1.5, so one drop and 0.5 kept; a later 10 damage hit adds 0.5 to that
        // and gives one more drop.
        float tempDrops = ((float)healthTaken / (float)dropPerHealth) + healthOverflow;

        // Checks if how many drops it needs to spawn
        int dropCount = Mathf.FloorToInt(tempDrops);

        // Now let's save the overflow.
        healthOverflow = tempDrops - dropCount;

        // Finally, drop stuff if we need to.
        for (int i = 0; i < dropCount; i++)
        {
            // Drops past the end of the array are skipped, but dropSequence still advances, so
            // once the sequence is exhausted later hits drop nothing.
            if ((dropSequence + i) < drops.Length)
            {
                var pickup = Instantiate(drops[dropSequence + i].prefab, GameUtil.RandomPositionInRange(transform.position, 0.1f, 0.1f), Quaternion.identity).GetComponent<Pickup>();
                pickup.PlayDropAnimation(-1);
                pickup.IgnoreBonus();
            }
        }

        // Increments the drop sequence
        dropSequence += dropCount;

        #endregion
    }

    /// <summary>
    /// Shared by OnKilled and loading. It plays no sound and spawns nothing, so a goblin loaded
    /// dead does not repeat those.
    /// </summary>
    private void OnKilledCommon()
    {
        creatureSolidCollider.enabled = false;

        if (meshAnimator)
        {
            meshAnimator.transform.localPosition = Vector3.zero;
        }

        creatureCollider.enabled = false;

        // With sinkInWater on, Update already runs this check every frame; otherwise it only runs
        // once here, at death.
        if (!sinkInWater)
        {
            CheckGroundType(); // Checks if we're in water or not; if we are, then we sink.
        }

        UpdateShading();
    }

    protected override void OnKilled()
    {
        ZENVOTRO.Achievements.AchieveSafe("treasuregoblin");

        if (!Alive)
        {
            // Push it just enough to get it out of the ground.
            PushManager.Push(transform, 0.4f, 2.5f, lastDamageDirection);
        }

        OnKilledCommon();

        // Get rid of looping sounds.
        audioSource.loop = false;

        SoundPlayer.PlaySoundOnPosition(soundDie, transform.position, 1f, Random.Range(0.95f, 1.05f));

        // The dead state has no case in SetState, but leaving random still stops the particles.
        SetState(State.dead);

        if (dropOnDeath != null)
        {
            Instantiate(dropOnDeath, transform.position, Quaternion.identity);
        }

        SpawnFx_Killed(Vector3.zero);

        // Plays a die animation from an event.
        meshAnimator.PlayAnimation(dieAnimation, OnDeathAnimationEnd);
    }
    /// <summary>
    /// Callback of the die animation started in OnKilled.
    /// </summary>
    public void OnDeathAnimationEnd()
    {
        // Heck yeah, ground punch. Stop the awful noise too.
        audioSource.loop = false;
        SoundPlayer.PlaySound(audioSource, Game.Sounds.creatureHitGround);

        // Spawn dirt
        SpawnFx_OnDeathAnimation(Vector3.zero);

        // Disable shadow.
        if (shadow)
        {
            shadow.gameObject.SetActive(false);
        }
    }
    #endregion

    #region Method Scripts

    #region SetState

    /// <summary>
    /// Entering the state it is already in does nothing, so re-entering random never picks a new
    /// target or restarts the walk loop.
    /// </summary>
    private void SetState(State newState)
    {
        if (state == newState)
        {
            return;
        }

        // Particles only show in normal state.
        if (newState == State.random)
        {
            particles.Play();
        }
        else
        {
            particles.Stop();
        }

        // previousState must be stored before overwriting state, since OnHurtEnd returns to it.
        previousState = state;
        state = newState;

        switch (state)
        {
            // none and dead change nothing here beyond the particles.
            default:
                break;
            #region idle
            // Idle state.
            case State.idle:

                agent.isStopped = true;
                meshAnimator.PlayAnimation(idleAnimation);

                break;
            #endregion
            #region hurt
            // Hurt state.
            case State.hurt:

                agent.isStopped = true;

                meshAnimator.PlayAnimation(hurtAnimation, OnHurtEnd);
                break;
            #endregion
            #region spawn
            // Spawn state.
            case State.spawn:

                // Colliders and shadow stay off until OnSpawnEnd, so the goblin cannot be hit
                // while coming out of the ground.
                creatureCollider.enabled = false;
                creatureSolidCollider.enabled = false;
                shadow.gameObject.SetActive(false);

                // Set the taunt timer.
                timer = tauntDuration.Random;

                meshAnimator.PlayAnimation(spawnAnimation, OnSpawnEnd);
                break;
            #endregion
            #region random
            // Random state: Walk to a random location.
            case State.random:

                // Plays animations.
                meshAnimator.PlayAnimation(walkAnimation);

                timer = moveDuration.Random;

                GoToRandomLocationInRange();

                agent.isStopped = false;

                // Plays sounds.
                audioSource.clip = soundWalk;
                audioSource.loop = true;
                audioSource.Play();

                break;
            #endregion
            #region taunt
            // Taunt state.
            case State.taunt:

                // Silences animations and sounds.
                meshAnimator.PlayAnimation(tauntAnimation);
                agent.isStopped = true;

                // Plays sounds.
                audioSource.Stop();
                // Stop first so the looping walk clip from random does not keep playing under the
                // taunt.
                SoundPlayer.PlaySound(audioSource, soundTaunt, 0.8f);

                break;
            #endregion
            #region escape
            // Run away state.
            case State.escape:

                // Silences animations and sounds.
                meshAnimator.PlayAnimation(escapeAnimation);
                agent.isStopped = true;

                // Plays sounds.
                audioSource.Stop();
                SoundPlayer.PlaySoundOnPosition(soundTaunt, transform.position, 0.7f, 1.1f);

                // Turns off physical collision and shadow.
                creatureCollider.enabled = false;
                creatureSolidCollider.enabled = false;

                shadow.gameObject.SetActive(false);
                break;
                #endregion
        }


    }

    #endregion

    #region SaveObject_AdditionalInfo
    /// <summary>
    /// Five fields, each prefixed with '=', in the order LoadObject_AdditionalInfo reads them:
    /// state, target UID or "x", previous state, timer in hundredths, animator string. A timer of
    /// 1.237 is saved as 123 and loads as 1.23.
    /// </summary>
    protected override string SaveObject_AdditionalInfo()
    {
        return  ("=" + ((int)state).ToString()) + /*Enum*/
                ("=" + (targetCreature ? targetCreature.UID : "x")) + /*String*/
                ("=" + ((int)previousState).ToString()) + /*Enum*/
                ("=" + ((int)(timer * 100)).ToString()) + /*float*/
                "=" + meshAnimator.SaveString;
    }
    #endregion

    #region LoadObject_AdditionalInfo
    /// <summary>
    /// Stops the animator first so the animation that SetState starts is replaced by the saved
    /// animator state read later.
    /// </summary>
    protected override void LoadObject_AdditionalInfo(ref string[] val, int idx)
    {
        // Stop the mesh from playing.
        if (meshAnimator)
        {
            meshAnimator.Stop();
        }

        // Running SetState here applies the state's colliders, agent and sound as well as the
        // value.
        SetState((State)int.Parse(val[idx + 0])); /*Enum*/
        if (!Alive)
        {
            OnKilledCommon(); // Turn everything off if it's dead.
        }

        if (!(val[idx + 1] == "x")) /*String*/
        {
            // Any saved target is restored as Level.Player1; the saved UID is only compared with
            // "x".
            targetCreature = Level.Player1;
        }
        // Assigned after SetState, which would otherwise overwrite previousState with the state it
        // was in before loading.
        previousState = (State)int.Parse(val[idx + 2]); /*Enum*/
        timer = int.Parse(val[idx + 3]) / 100f; /*float*/
        meshAnimator.LoadSaveString(val[idx + 4]); /*String*/

        // A dead goblin whose animator is not playing after loading is shown on the last frame of
        // its die animation.
        if (!Alive && !meshAnimator.Playing)
        {
            // Play the last frame of animation for the death animation if the goblin keeps stuck because it died while playing the groundPunch or miner exit clip 
            meshAnimator.SetLastFrameFromAnimation(dieAnimation);
            
            // Silences the sounds
            audioSource.Stop();
        }
    }
    #endregion

    #region Other

    // Called from the animation event. Disables the object.
    public void OnEscape()
    {
        gameObject.SetActive(false);
    }
    #endregion

    #endregion

    #region GoToRandomLocationInRange
    /// <summary>
    /// Picks a point around the goblin and snaps it onto the NavMesh within 7 units. Area mask 1
    /// covers only area index 0. If no NavMesh point is found, the raw point is used.
    /// </summary>
    private void GoToRandomLocationInRange()
    {
        targetLocation = GameUtil.RandomPositionInRange(transform.position, 7f, 7f);

        NavMeshHit hit;
        NavMesh.SamplePosition(targetLocation, out hit, 7, 1);

        if(hit.hit)
        {
            targetLocation = hit.position;
        }

        Agent_SetDestination(targetLocation);
        agent.isStopped = false;
        RandomizePath(0.2f);
    }
    #endregion

    #region OnDrawGizmos

    private void OnDrawGizmos()
    {
        Gizmos.DrawLine(targetLocation, targetLocation + (Vector3.up * 2));
    }
    #endregion
}
