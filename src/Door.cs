/*
 * Drives a door whose side objects slide along the door's forward axis through a closed, opening,
 * opened and closing cycle advanced in Update. Players open it through Use, which refuses
 * trigger-driven doors and checks the required key; power node events open and close it directly.
 * SetState keeps the collider enabled except when fully open, starts the close countdown and
 * removes the collider from nav mesh sources on opening, and clears the minimap tile when opening
 * starts. A door that does not stay open closes only when two downward raycasts at its edges hit
 * nothing. State and progress are saved as integers and restored by LoadObject.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class Door : Interactable, ISaveable {
    [TooltipAttribute("If set, players won't be able to open it manually.")]
    [SerializeField] bool usedByTrigger;

    [Header("Settings")]
    [SerializeField]
    KeyType keyRequired = KeyType.none;
    [SerializeField]
    float openSpeed = 2;
    [SerializeField]
    AnimationCurve openCurve = AnimationCurve.Linear(0, 0, 1, 1);
    [SerializeField]
    float openAmount = 0.5f;
    [SerializeField]
    bool stayOpened = true;
    [TooltipAttribute("How many seconds before door automatically closes.")]
    [SerializeField]
    float waitBeforeClosing = 5;
    [TooltipAttribute("When doors can't close due to obstacle, they will try to close again with this delay.")]
    [SerializeField]
    float onObstacleHitTimeDelay;
    /// <summary>
    /// Default until Start reads the box size; used as the sideways offset of the closing raycasts.
    /// </summary>
    float colliderHalfWidth = 0.2f;

    [Header("Links")]
    [SerializeField]
    GameObject[] doorSides;
    [SerializeField]
    BoxCollider doorCollider;
    [SerializeField]
    BoxCollider[] otherDoorColliders;

    [Header("Audio")]
    [SerializeField]
    AudioClip doorOpenSound;
    [SerializeField]
    AudioClip doorCloseSound;
    [SerializeField]
    AudioClip doorLockedSound;

    [Header("**DEBUG**")]
    [SerializeField]
    float waitTime;

    public KeyType KeyRequired {
        get { return keyRequired; }
    }

    /// <summary>
    /// A box 1.0 wide gives a half width of 0.5; the key info supplies the display name for the
    /// locked message.
    /// </summary>
    void Start() {
        if(doorCollider) colliderHalfWidth = doorCollider.size.x * 0.5f;
        keyItemRequired = Game.Defines.entitiesBank.GetKey(keyRequired);
    }

    /// <summary>
    /// timer runs from 0 (closed) to 1 (open) and is mapped through openCurve before moving the
    /// sides.
    /// </summary>
    State state = State.closed;
    float timer = 0;
    float waitBeforeCloseTimer = 0;

    enum State {
        closed,
        opening,
        opened,
        closing
    }

    PickupInfo keyItemRequired;

    /// <summary>
    /// With openSpeed 2 the timer advances 2 per second, so opening or closing takes half a second;
    /// the pose is still applied on the frame the end is reached.
    /// </summary>
    void Update() {
        if (state == State.opening) {
            timer += Time.deltaTime * openSpeed;
            if (timer >= 1) {
                SetState(State.opened);
                timer = 1;
            }
            SetDoorOpenedPercentage(openCurve.Evaluate(timer));
        }

        if (state == State.closing) {
            timer -= Time.deltaTime * openSpeed;
            if (timer <= 0) {
                SetState(State.closed);
                timer = 0;
            }
            SetDoorOpenedPercentage(openCurve.Evaluate(timer));
        }

        // A blocked path adds onObstacleHitTimeDelay to the countdown, so the door retries after
        // that delay; with a delay of 0 it retries every frame.
        if (state == State.opened && !stayOpened) {
            waitBeforeCloseTimer -= Time.deltaTime;

            if (waitBeforeCloseTimer <= 0) {
                if(IsPathFree()) Close();
            }
        }

        waitTime = waitBeforeCloseTimer;
    }

    /// <summary>
    /// Ignoring a repeated state means the countdown reset and nav mesh removal run once per
    /// transition.
    /// </summary>
    void SetState(State newState) {
        if (state == newState) return;

        state = newState;

        // The door blocks while closed, opening or closing, and only lets things through once
        // fully open.
        doorCollider.enabled = state != State.opened;

        if (state == State.opened) {
            waitBeforeCloseTimer = waitBeforeClosing;
            LocalNavMeshBuilder.Instance.RemoveBuildSource(GetComponent<Collider>());
        }

        if(state == State.opening) {
            Level.GetPlayer(0).minimap.ClearTileCenter(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.z), Mathf.RoundToInt(transform.position.y) + 3);
        }
    }

    /// <summary>
    /// Each side moves along the door's forward axis expressed in that side's local space; at
    /// percentage 0.5 and openAmount 0.5 it sits 0.25 units out.
    /// </summary>
    void SetDoorOpenedPercentage(float percentage) {
        foreach (var door in doorSides) {
            Vector3 direction = door.transform.worldToLocalMatrix.MultiplyVector(transform.forward);
            door.transform.localPosition = direction * percentage * openAmount;
        }
    }

    /// <summary>
    /// Casts two 0.5-unit rays down from 0.75 above the door at plus and minus the half width; the
    /// first hit marks the path blocked and extends the countdown once.
    /// </summary>
    bool IsPathFree() {
        Func<Vector3, bool> checkPathCollision = delegate (Vector3 offset) {
            Debug.DrawRay(transform.position + Vector3.up * 0.75f + offset, Vector3.down * 0.5f, Color.red, 2f);
            if (Physics.Raycast(transform.position + Vector3.up * 0.75f + offset, Vector3.down, 0.5f)) {
                waitBeforeCloseTimer += onObstacleHitTimeDelay;
                return true;
            }

            return false;
        };

        if (checkPathCollision(Vector3.left * colliderHalfWidth)) return false;
        if (checkPathCollision(Vector3.right * colliderHalfWidth)) return false;

        return true;
    }

    /// <summary>
    /// Returns true only when this call started opening; a door already opening, open or closing
    /// returns false.
    /// </summary>
    public override bool Use(Inventory inventory) {
        if (usedByTrigger) {
            Notification.Show("This door is opened elsewhere!", Notification.Type.warning);
            SoundPlayer.PlaySound(doorLockedSound, 1);
            return false;
        }

        // A null inventory skips the key check and opens the door.
        if (state == State.closed) {
            if (inventory != null && keyRequired != KeyType.none)
                if (!inventory.HasKey(keyRequired)) {
                    string keyKName = keyItemRequired != null ? keyItemRequired.DisplayName : keyRequired.ToString();
                    Notification.Show("You need a <color=#FFBB00>" + keyKName + "</color>!", Notification.Type.warning);
                    SoundPlayer.PlaySound(doorLockedSound, 1);
                    return false;
                }

            Open();
            return true;
        }
        return false;
    }

    public void Open() {
        if (!saveable.Flagged) SaveGame.FlagSaveable(this);

        SetState(State.opening);
        SoundPlayer.PlaySoundOnPosition(doorOpenSound, transform.position, 1, 0.75f);
    }

    public void Close() {
        SetState(State.closing);
        SoundPlayer.PlaySoundOnPosition(doorCloseSound, transform.position, 1, 0.75f);
    }

    /// <summary>
    /// Blocks manual use and keeps the door open once it has opened.
    /// </summary>
    public void SetAsTriggerTarget() {
        usedByTrigger = true;
        stayOpened = true;
    }

    internal override void OnPowerNodeActivated() {
        Open();
    }

    internal override void OnPowerNodeDeactivated() {
        Close();
    }

    /// <summary>
    /// The action label is offered only while the door is fully closed.
    /// </summary>
    internal override bool CanShowActionLabel() {
        return state == State.closed;
    }

    //Save system
    Saveable saveable = new Saveable();

    /// <summary>
    /// Format is ID=state=timer times 100, so a half-open door stores 50.
    /// </summary>
    public string SaveObject() {
        return saveable.ID + "=" + ((int)state).ToString() + "=" + ((int)(timer * 100)).ToString();
    }

    /// <summary>
    /// SetState runs first so the collider and countdown match the loaded state; a door saved while
    /// opening or closing resumes moving from the restored timer.
    /// </summary>
    public void LoadObject(ref string[] val) {
        SetState((State)int.Parse(val[1]));

        timer = int.Parse(val[2]) / 100f;
        SetDoorOpenedPercentage(openCurve.Evaluate(timer));
    }

    public Saveable GetSaveable() {
        return saveable;
    }
}
