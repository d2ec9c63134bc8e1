/*
 * Runs a small state machine for a fish that hunts the player. It sits idle until a raycast sees
 * the player, follows, then prepares and charges, burps, and goes back to following. Update runs
 * the timers and moves the CharacterController at a smoothed speed. FixedUpdate checks sight,
 * turns the heading and detects the catch, which hides the player, moves the camera into the fish
 * and starts the end sequence. State, timers and speed are saved as one '='-separated string and
 * read back by LoadObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;


public class Dopefish : MonoBehaviour, ISaveable
{
    #region Properties

    #region AcessApropriaction
    /// <summary>
    /// Vector from the fish to a point 0.2 above the player, not normalized, so its length is the
    /// distance to that point.
    /// </summary>
    private Vector3 TargetDir
    {
        get
        {
            return (Level.Player1.transform.position + (Vector3.up * 0.2f)) - transform.position;
        }
    }

    private Vector3 Center
    {
        get
        {
            return transform.position;
        }
    }

    /// <summary>
    /// True only for follow and chase, the two states in which the fish moves and the catch check
    /// runs.
    /// </summary>
    private bool MovingState
    {
        get
        {
            return state == State.follow || state == State.chase;
        }
    }
    #endregion
    #endregion

    #region Variables

    #region SerializedVariables

    [SerializeField]
    private CharacterController controller;

    [SerializeField]
    private GameObject prefabBubble;

    [SerializeField]
    private MeshAtlasAnimation meshAnimator;

    [SerializeField]
    private LayerMask checkPlayerMask;


    [Header("Movement")]
    [SerializeField]
    private float followSpeed = 2;

    [SerializeField]
    private float chaseSpeed = 4;

    [SerializeField]
    private float rotateSpeed = 2f;

    [SerializeField]
    private float acceleration = 3f;

    [SerializeField]
    private float avoidanceLength = 4f;

    [SerializeField]
    private float avoidancePush = 1.5f;


    [Header("Behavior")]
    [SerializeField]
    private float alarmDistance = 10;

    [SerializeField]
    private float followInterval = 5f;

    [SerializeField]
    private float chaseDuration = 2f;

    [SerializeField]
    private float prepareDuration = 0.5f;

    [Header("Sound")]
    [SerializeField]
    private AudioClip soundBurp;

    [SerializeField]
    private AudioClip soundCharge;

    [SerializeField]
    private AudioSource audioSource;
    #endregion
    #region States
    /// <summary>
    /// The full state is terminal: nothing in this class leaves it once the catch has happened.
    /// </summary>
    private enum State
    {
        none = -1,

        idle, // Waits while the player prepares an attack
        burp, // Burps after being hit.

        follow, // Follows the player if s/he stays static for long enough
        chase, // Rushes at the player when in the alarm range, following for a breif period of time.
        prepare, // Prepares the attack, turning to the player, and its mouth opens

        full, // When hit, goes berserk, start to rotate and becomes currupted.

    }

    private State state = State.none;
    #endregion
    #region PhysicsVariables

    /// <summary>
    /// Timers count up from zero, and SetState resets the one for the state being entered.
    /// </summary>
    private float followTimer;
    private float chaseTimer;
    private float prepareTimer;
    private Vector3 currentDir;
    private Vector3 nextDir;
    private Vector3 slideDir = Vector3.zero;
    private float currentSpeed;
    private float targetSpeed;
    private Saveable saveable = new Saveable();
    #endregion
    #endregion

    #region OnDMethods

    private void Start()
    {
        currentDir = TargetDir;
        nextDir = currentDir;
        SetState(State.idle);
    }

    #region OnDCommons
    private float DistanceToTarget
    {
        get
        {
            return (Level.Player1.transform.position - transform.position).magnitude;
        }
    }

    /// <summary>
    /// Moves the dopefish
    /// </summary>
    private void Update()
    {
        // Turning the component off stops later Update and FixedUpdate calls, but the rest of this
        // call still runs.
        if (LevelEnd.Active || GameWonScreen.Shown)
        {
            // Pause in the middle of these as well
            enabled = false;
        }

        // Counts if it's prepared
        if (state == State.prepare)
        {
            prepareTimer += Time.deltaTime;
            // After prepareDuration (0.5 by default) the fish charges; returning skips movement
            // for this frame.
            if (prepareTimer >= prepareDuration)
            {
                SetState(State.chase);
                return;
            }
        }

        // Won't follow you if you're too far away.
        if (state == State.follow && DistanceToTarget >= alarmDistance * 1.5f)
        {
            SetState(State.idle);
            return;
        }

        // Goes to the desired speed.
        currentSpeed = Mathf.Lerp(currentSpeed, targetSpeed, Time.deltaTime * acceleration);

        // Makes the dopefish follows you or chase you.
        if (MovingState)
        {
            // currentDir is not normalized, so the step scales with its length as well as
            // currentSpeed. slideDir is added scaled by avoidancePush.
            controller.Move(((currentDir + (slideDir * avoidancePush)) * currentSpeed) * Time.deltaTime);

            if (state == State.follow)
            {
                nextDir = TargetDir; // Always pointing at the player when following.
                // Counts up to followInterval. FixedUpdate compares it there to decide when to
                // prepare.
                if (followTimer < followInterval)
                {
                    followTimer += Time.deltaTime;
                }
            }

            // Set the dopefish to chase you for a while before resuming the next moveset
            else if (state == State.chase)
            {
                nextDir = TargetDir; // Always pointing at the player when chasing.
                // The guard stops counting once chaseDuration is reached, so burp is entered only
                // once per chase.
                if (chaseTimer < chaseDuration)
                {
                    chaseTimer += Time.deltaTime;
                    if (chaseTimer >= chaseDuration)
                    {
                        SetState(State.burp);
                    }
                }
            }
        }
    }
    #endregion

    #region IsPlayerInSight
    /// <summary>
    /// The ray runs from the fish's position toward the player for alarmDistance against
    /// checkPlayerMask. Only a first hit tagged Player counts, so anything else in the mask blocks
    /// sight.
    /// </summary>
    private bool IsPlayerInSight()
    {
        RaycastHit hit;
        Physics.Raycast(Center, TargetDir, out hit, alarmDistance, checkPlayerMask);

        if (hit.collider)
        {
            if (hit.collider.tag == "Player")
            {
                return true;
            }
        }

        return false;
    }
    #endregion

    /// <summary>
    /// Here is where the dopefish performs its attack. 
    /// It pulls the player in its direction if s/he comes close enough.
    /// </summary>
    private void FixedUpdate()
    {
        if (LevelEnd.Active || GameWonScreen.Shown)
        {
            // Pause in the middle of these as well
            enabled = false;
        }

        if (MovingState)
        {
            RaycastHit hit;
            // Casts a 0.1-radius sphere 2 units ahead along the current heading. While following,
            // a player more than 0.3 away triggers a charge; within 0.3, in either moving state,
            // the player is caught.
            if (Physics.SphereCast(transform.position, 0.1f, currentDir, out hit, 2f, checkPlayerMask))
            {
                if (hit.collider.tag == "Player")
                {
                    if ((state == State.follow) && (hit.distance > 0.3f))
                    {
                        SetState(State.chase);
                    }
                    else if (hit.distance <= 0.3f)
                    {
                        // Gets the distance to the player
                        float playerLocation = ((hit.collider.transform.position - transform.position).magnitude);

                        // Ignore if the player's too far.
                        RaycastHit hit2;
                        // Casts again against solid collision. If a wall is hit closer than the
                        // player's centre, the catch is cancelled for this step.
                        if (Physics.SphereCast(transform.position, 0.1f, currentDir, out hit2, 2f, Game.Defines.layers.solidCollision))
                        {
                            if (playerLocation > hit2.distance)
                            {
                                return;
                            }
                        }

                        #region CameraStuff
                        // Parents the camera to the fish and puts it 0.5 above the hidden player's
                        // position. It then faces the camera at the fish and pulls it back 0.5
                        // along that view.
                        Camera.main.transform.parent = transform;
                        
                        Level.Player1.gameObject.SetActive(false);
                        Level.Player1.EnableController(false);

                        Vector3 position = Level.Player1.transform.position + Vector3.up * 0.5f;
                        Camera.main.transform.position = position;
                        Camera.main.transform.forward = (transform.position + Vector3.up * 0.2f - position).normalized;
                        Camera.main.transform.position -= Camera.main.transform.forward * 0.5f;

                        Level.Player1.weapons.gameObject.SetActive(false);
                        #endregion
                        SetState(State.full);
                    }
                }
            }
        }
        if (state == State.idle)
        {
            // Sighting the player from idle starts following and flags this object, so the save
            // file records it.
            if (IsPlayerInSight())
            {
                SetState(State.follow);
                SaveGame.FlagSaveable(this);
            }
        }

        if (MovingState)
        {
            bool isPlayerInSight = IsPlayerInSight();
            // Turns the heading toward nextDir a little each physics step, scaled by rotateSpeed.
            currentDir = Vector3.Lerp(currentDir, nextDir, Time.deltaTime * rotateSpeed);
            // Preparing needs both a full followInterval of following and the player still in
            // sight on this step.
            if (((state == State.follow) && (followTimer >= followInterval)) && (isPlayerInSight))
            {
                SetState(State.prepare);
            }
        }
    }

    #region Extra Methods
    /// <summary>
    /// Takes a pooled bubble at 0.5 above the fish, 0.3 toward the player, and shifted 0.2 against
    /// the vector GameUtil.RightVector returns.
    /// </summary>
    public void DropBubble()
    {
        Vector3 position = transform.position + Vector3.up * 0.5f;
        Vector3 dir = (Level.Player1.transform.position - position).normalized;
        Vector3 sideDir = GameUtil.RightVector(dir);
        ObjectsPool.GetPooledObject(prefabBubble, position + dir * 0.3f - sideDir * 0.2f);
    }

    /// <summary>
    /// There is no same-state check, so re-entering a state restarts its timer and animation. Each
    /// case sets targetSpeed, and Update eases currentSpeed toward it.
    /// </summary>
    private void SetState(State nextState)
    {
        state = nextState;

        switch (state)
        {
            default:
                break;
            #region StateIdle
            case State.idle:
                targetSpeed = 0;
                meshAnimator.PlayAnimation("idle");
                break;
            #endregion
            #region StateFollow
            case State.follow:
                followTimer = 0;
                targetSpeed = followSpeed;
                meshAnimator.PlayAnimation("idle");
                break;
            #endregion
            #region Chase
            case State.chase:
                chaseTimer = 0;
                targetSpeed = chaseSpeed;
                meshAnimator.PlayAnimation("chase");
                // Snaps the heading straight at the player instead of waiting for the FixedUpdate
                // turn.
                currentDir = TargetDir;
                audioSource.clip = soundCharge;
                audioSource.Play();
                break;
            #endregion
            #region Burp
            case State.burp:
                targetSpeed = 0;
                meshAnimator.PlayAnimation("burp");
                audioSource.clip = soundBurp;
                audioSource.Play();
                break;
            #endregion
            #region Prepare
            case State.prepare:
                prepareTimer = 0;
                targetSpeed = 0;
                meshAnimator.PlayAnimation("prepare");
                break;
            #endregion
            #region Full
            // Stops the fish, hides the HUD, fades the screen out and starts the timed EndScene
            // sequence.
            case State.full:
                targetSpeed = 0;
                meshAnimator.PlayAnimation("idle");
                StartCoroutine(EndScene());

                Level.Player1.hud.gameObject.SetActive(false);
                Level.Player1.fader.SetOut();

                break;
                #endregion
        }
    }

    /// <summary>
    /// Called by event in animation. When this happens, go follow the player again.
    /// </summary>
    public void OnBurpEnd()
    {
        // Meant as an animation event; in the full state it keeps the fish idle instead of
        // resuming the hunt.
        if(state == State.full)
        {
            meshAnimator.PlayAnimation("idle");
        }
        else
        {
            SetState(State.follow);
        }
    }
    #endregion

    #region EndStuff
    /// <summary>
    /// Waits 0.5 s, fades in, waits 1 s, burps with sound, waits 1 s, then activates the blood
    /// screen: 2.5 s in all.
    /// </summary>
    IEnumerator EndScene()
    {
        yield return new WaitForSeconds(0.5f);

        Level.Player1.fader.FadeInWithSpeed(1.5f, false);
        
        yield return new WaitForSeconds(1f);

        meshAnimator.PlayAnimation("burp");

        audioSource.clip = soundBurp;
        audioSource.Play();

        yield return new WaitForSeconds(1f);

        BloodScreen.ActivateBare();
    }
    #endregion

    #endregion
    #region Saveable Methods
    public string SaveObject()
    {
        // Fields are ID, position with '*' separators, state as int, four floats stored as int of
        // value×100, then the animator string. For example, followTimer 3.456 is saved as 345 and
        // loads as 3.45.
        return (saveable.ID + "=" + SaveGame.Vector3ToString(transform.position, "*") /*Vector3*/ + "=" + ((int)state).ToString() /*Enum*/
            + "=" + ((int) (followTimer * 100)).ToString() /*float*/
            + "=" + ((int)(chaseTimer * 100)).ToString()   /*float*/
            + "=" + ((int) (prepareTimer * 100)).ToString()   /*float*/
            + "=" + ((int) (currentSpeed * 100)).ToString()) /*float*/ + "=" + /*String*/ meshAnimator.SaveString;
    }

    public void LoadObject(ref string[] val)
    {
        transform.position = SaveGame.StringToVector3(val[1], "*");
        // SetState runs first because it resets timers and speed; the saved values are assigned
        // after it so they are not overwritten.
        SetState((State)int.Parse(val[2]));
        followTimer = int.Parse(val[3]) / 100f;
        chaseTimer = int.Parse(val[4]) / 100f;
        prepareTimer = int.Parse(val[5]) / 100f;
        // The heading is not saved, so it is recomputed to point straight at the player.
        currentDir = TargetDir;
        currentSpeed = int.Parse(val[6]) / 100f;
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }
    #endregion
}
