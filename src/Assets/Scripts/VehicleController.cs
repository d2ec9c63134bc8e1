/*
 * A rideable creature that the player controls in place of the player character. RideIt hides the
 * player, parents it under this object and switches the HUD; Disembark reverses this and puts the
 * player on the navmesh behind the vehicle. Update turns turn-axis, mouse and gamepad input into
 * smoothed yaw and pitch and moves the CharacterController, while FixedUpdate carries the body
 * through a leap. A small state machine in SetState, advanced by input callbacks and animation
 * events, decides when moving and looking are allowed.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;

public class VehicleController : Creature
{
    /// <summary>
    /// Idle and Attacking allow moving and looking (see CanNavigate); Charging and Leaping lock
    /// both.
    /// </summary>
    enum State { Idle, Attacking, Charging, Leaping }
    private Vector3 axisMove = Vector2.zero;
    private Vector3 velocity = Vector3.zero;
    private Vector3 rotation = Vector3.zero;
    private Vector3 targetRotation = Vector3.zero;
    private float lookAction;
    private bool runKeyHeld;
    private bool fireKeyHeld;
    private bool secondaryKeyHeld;
    private bool strafing;
    /// <summary>
    /// stepTimer grows by runSpeed per second, so this threshold is not measured in seconds.
    /// </summary>
    public float stepInterval = 0.5f;
    private float stepTimer;
    [Header("Settings")]
    public float walkSpeed = 2;
    public float runSpeed = 4;
    public float rotateSpeed = 200;
    public float useDistance = 0.8f;
    public float acceleration = 5;
    public float leapSpeed = 3;
    public float maxLeapDistance = 3;
    public float leapHeight = 0.5f;
    public float uiHandParalaxFactor = 0.5f;
    public float uiRatParalaxFactor = 0.8f;

    public Hud hud;
    public CharacterController controller;
    public AudioSource stepAudioSource;
    public RectTransform vehicleHud;
    [Header("References")]
    public RectTransform uiRootHand;
    public RectTransform uiRootRat;
    public PlayerInput playerInput;
    public Animator animator;
    public Collider[] colliders;
    public AnimationCurve leapCurve;
    public Transform cameraRoot;
    public AudioClip soundAttack;
    public AudioClip soundLeap;
    public Color colorDamageFlash;
    public CameraFader fader;
    private GameObject activeVehicle;
    private State state;
    
    /// <summary>
    /// This flag is static and backed by the PlayerPrefs key "rat", so the tutorial appears only
    /// the first time across scenes and sessions.
    /// </summary>
    private static bool tutorialShown = false;

    private bool disembarking;
    /// <summary>
    /// Leap progress from 0 to 1 between leapStart and leapEnd.
    /// </summary>
    private float leapPath;
    private Vector3 leapStart;
    private Vector3 leapEnd;
    private int targetsKilledInLeap;

    internal void SetHealth(int health)
    {
        data.currentHealth = health;
        hud.SetVehicleHealth(CurrentHealth, false);
    }

    public bool Active => activeVehicle;
    public bool Moving
    {
        get
        {
            return axisMove.magnitude > 0;
        }
        private set
        {

        }
    }
    public bool Walking
    {
        get
        {
            return runKeyHeld;
        }
        private set
        { }
    }

    protected override void OnStart()
    {
        data.currentHealth = MaxHealth;
        // Reads back the tutorial flag that RideIt stores.
        tutorialShown = PlayerPrefs.GetInt("rat", 0) == 1;
    }

    /// <summary>
    /// Entering a state runs its side effects once; the charging animator flag is set on every
    /// call, so leaving Charging always clears it.
    /// </summary>
    void SetState(State newState)
    {
        state = newState;


        if (state == State.Attacking)
        {
            animator.Play("attack");
            SoundPlayer.PlaySound(soundAttack, 0.6f);
        }
        if (state == State.Leaping)
        {
            targetsKilledInLeap = 0;
            SoundPlayer.PlaySound(soundLeap);
            leapPath = 0;
            leapStart = transform.position;
            // The leap starts as a full-length jump straight ahead and is then shortened to the
            // nearest obstacle.
            leapEnd = transform.position + transform.forward * maxLeapDistance;
            RaycastHit hitWall;
            Physics.Raycast(transform.position + Vector3.up * 0.2f, transform.forward, out hitWall, maxLeapDistance, Game.Defines.layers.blockPlayerPath);
            RaycastHit hitSolid;
            Physics.Raycast(transform.position + Vector3.up * 0.2f, transform.forward, out hitSolid, maxLeapDistance, Game.Defines.layers.solidCollision);
            // A blockPlayerPath hit counts only on an object tagged Wall; when both rays hit, the
            // nearer point wins.
            bool hitWallValid = hitWall.collider && hitWall.collider.tag == "Wall";
            bool hitSolidValid = hitSolid.collider;
            Vector3 targetXZ = leapEnd;
            if (hitWallValid && hitSolidValid)
            {
                if (hitWall.distance < hitSolid.distance)
                    targetXZ = hitWall.point;
                else
                    targetXZ = hitSolid.point;
            }
            else if (hitWallValid)
                targetXZ = hitWall.point;
            else if (hitSolidValid)
                targetXZ = hitSolid.point;
            // The landing stops 0.3 short of the obstacle: with maxLeapDistance 3 and a wall 2
            // ahead, it lands 1.7 ahead.
            if (hitWallValid || hitSolidValid)
                targetXZ -= transform.forward * 0.3f;
            // Only X and Z come from the hit, so before the navmesh snap the landing keeps the
            // starting height.
            leapEnd.x = targetXZ.x;
            leapEnd.z = targetXZ.z;
            // If navmesh lies within 0.7 the landing snaps onto it; otherwise the unsnapped point
            // is used.
            if (NavMesh.SamplePosition(leapEnd, out var hitNav, 0.7f, NavMesh.AllAreas))
            {
                leapEnd = hitNav.position;
            }
            animator.Play("leap");
        }
        animator.SetBool("charging", state == State.Charging);



    }

    public void RideIt(GameObject vehicle)
    {
        activeVehicle = vehicle;
        transform.position = vehicle.transform.position;
        // The player object is disabled and carried as a child at local zero, so it travels with
        // the vehicle until Disembark.
        Level.Player1.gameObject.SetActive(false);
        gameObject.SetActive(true);
        hud.ShowHUD_Vehicle();
        // The world vehicle object is hidden while ridden, and this object moves in its place.
        activeVehicle.gameObject.SetActive(false);
        vehicleHud.gameObject.SetActive(true);
        Level.Player1.transform.SetParent(transform);
        Level.Player1.transform.localPosition = Vector3.zero;
        hud.SetVehicleHealth(CurrentHealth, false);
        disembarking = false;
        if (!tutorialShown)
        {
            TutorialScreen.Show(info);
            tutorialShown = true;
            PlayerPrefs.SetInt("rat", 1);
        }
    }

    public void Disembark()
    {
        gameObject.SetActive(false);
        Level.Player1.transform.SetParent(null);
        Level.Player1.gameObject.SetActive(true);
        // The player is put half a unit behind the vehicle, snapped to navmesh within 0.7 when
        // possible, and otherwise simply moved back by that offset.
        if (NavMesh.SamplePosition(transform.position - transform.forward * 0.5f, out var hit, 0.7f, 1))
        {
            Level.Player1.transform.position = hit.position;
        }
        else
        {
            Level.Player1.transform.position -= transform.forward * 0.5f;
        }

        activeVehicle.transform.position = transform.position;
        activeVehicle.gameObject.SetActive(false);
        hud.ShowHUD_Player();
        activeVehicle = null;
        vehicleHud.gameObject.SetActive(false);
    }

    protected override void OnDamaged(Vector3 direction, int healthTaken, int armorTaken, bool showEffects, Creature attacker)
    {
        hud.SetVehicleHealth(CurrentHealth, true);
        fader.Blink(colorDamageFlash, true);
        if (showEffects)
        {
            for (int i = 0; i < 2; i++)
            {
                ObjectsPool.Spawn_ParticleSmall(info.fxHurtParticles.Particle, transform.position + Vector3.up);
            }
        }

        // Shake strength depends on total damage: under 8 is light, under 20 medium, and 20 or
        // more strong; 5 health plus 5 armor gives the medium shake.
        if (armorTaken + healthTaken < 8)
            CameraShake.Shake(0.015f, 0.04f, 0.1f);
        else if (armorTaken + healthTaken < 20)
            CameraShake.Shake(0.02f, 0.05f, 0.2f);
        else
            CameraShake.Shake(0.025f, 0.05f, 0.3f);
    }

    void FixedUpdate()
    {

        switch (state)
        {
            case State.Leaping:
                // Inside FixedUpdate, Time.deltaTime is the fixed step, so with leapSpeed 3 the
                // leap covers its path in about a third of a second.
                leapPath += Time.deltaTime * leapSpeed;
                if (leapPath <= 1)
                {
                    float lp = Mathf.Min(leapPath, 1);

                    var pos = leapStart + (leapEnd - leapStart) * lp;
                    transform.position = pos;
                    // Camera height follows leapCurve over the leap's progress, on top of a base
                    // of 0.02.
                    cameraRoot.transform.localPosition = Vector3.up * (0.02f + 0.15f * leapCurve.Evaluate(lp));
                    // The forward sphere sweep runs on every physics step of the leap, damaging
                    // living creatures and destructables that are not yet destroyed.
                    var rays = Physics.SphereCastAll(transform.position + Vector3.up * 0.5f, 0.3f, transform.forward, 0.5f, (int)Game.Defines.layers.objects);
                    foreach (var ray in rays)
                    {
                        var creature = ray.collider.GetComponent<Creature>();
                        if (creature && creature.Alive)
                        {
                            creature.Damage(info.rangedDamage, transform.position, ElementalEffect.none, (bool)this);
                            // A kill counts only when this hit took the creature from alive to
                            // dead.
                            if (!creature.Alive)
                                targetsKilledInLeap++;
                        }
                        else
                        {
                            var destructable = ray.collider.GetComponent<Destructable>();
                            if (destructable && !destructable.IsDestroyed())
                            {
                                destructable.Damage(info.rangedDamage);
                            }
                        }
                    }
                }
                else
                {
                    // Once progress passes 1 the leap ends; five or more kills in one leap during
                    // a studio level unlock an achievement.
                    if (targetsKilledInLeap >= 5 && LiveData.CurrentGameType == GameType.studioLevel)
                        ZENVOTRO.Achievements.Achieve("carnivore");

                    SetState(State.Idle);
                }
                break;
        }
    }

    void Update()
    {
        // While disembarking, all input is ignored; once the fader reports out, the world vehicle
        // object is shown again.
        if (disembarking)
        {
            if (fader.IsOut())
            {
                activeVehicle.gameObject.SetActive(true);
                disembarking = false;
            }
            return;
        }
        // The autorun toggle is checked before the pause test, so it also works while paused.
        if (Input.GetKeyDown(KeyCode.F11))
        {
            bool autorun = GameSettings.Autorun;
            autorun = !autorun;
            GameSettings.SetAutorun(autorun);
            Notification.Show("Autorun " + (autorun ? "ON" : "OFF"));
        }

        if (Game.Paused)
            return;

      

        var move = Vector3.zero;
        bool canNavigate = CanNavigate();
        if (canNavigate)
        {
            if (!strafing)
            {
                // The turn axis changes yaw only when not strafing; when strafing it becomes
                // sideways movement further down.
                targetRotation.y += lookAction * rotateSpeed * Time.deltaTime * 1 * GameSettings.LookSpeed;
            }
            // Z kamery pod ruchem myszy
            float mouseSensitivity = GameSettings.MouseSensitivityValue;
            float gamepadSensitivity = GameSettings.GamepadSensitivityValue;
            float invertValue = GameSettings.InvertMouseY ? 1 : -1;
            float lookFactor = 1f;
            if (state == State.Charging)
                lookFactor *= 0.25f;
            else if (state == State.Leaping)
                lookFactor = 0;
            targetRotation.y += Input.GetAxisRaw("Mouse X") * 5 * lookFactor * mouseSensitivity;
            targetRotation.x += Input.GetAxisRaw("Mouse Y") * 5 * lookFactor * mouseSensitivity * invertValue;
            targetRotation.y += Input.GetAxisRaw("Gamepad X") * 5 * lookFactor * gamepadSensitivity;
            targetRotation.x += Input.GetAxisRaw("Gamepad Y") * 5 * lookFactor * gamepadSensitivity * invertValue;
            // Pitch is clamped to ±55 degrees, and rotation then eases toward targetRotation at a
            // rate set by LookSmoothing.
            targetRotation.x = Mathf.Clamp(targetRotation.x, -55, 55);
            float lookSmoothing = GameSettings.LookSmoothing;
            rotation = Vector3.Lerp(
                rotation,
                targetRotation,
                Time.deltaTime * lookSmoothing * 0.8f
            );
            // Pitch is scaled to -1..1 and shifts the hand and rat UI up or down: pitch 27.5 gives
            // 0.5, so with the default factors the rat root moves 40 and the hand 25.
            var xRot = rotation.x / 55;
            var h1 = 100 * xRot * uiRatParalaxFactor;
            var h2 = 100 * xRot * uiHandParalaxFactor;
            uiRootHand.anchoredPosition = Vector3.up * h2;
            uiRootRat.anchoredPosition = Vector3.up * h1;
            var rotXZ = rotation;

            var rotYZ = rotation;
            rotYZ.x = 0;
            rotXZ.y = 0;
            // Yaw turns the whole body while pitch goes only to the fader's transform, so movement
            // stays level.
            transform.eulerAngles = rotYZ;
            fader.transform.localEulerAngles = rotXZ;
        }

        if (strafing)
        {
            axisMove.x = lookAction;
        }

        move += transform.right * axisMove.x;
        move += transform.forward * axisMove.z;

        animator.SetBool("moving", state == State.Idle && axisMove.magnitude > 0.5f);
        // The run key inverts autorun: with autorun off, holding it gives runSpeed and releasing
        // it gives walkSpeed; with autorun on it works the other way round.
        float spd = GameSettings.Autorun != !Walking ? walkSpeed : runSpeed;

        // Velocity eases toward the input direction at a rate set by acceleration, so starts and
        // stops are gradual.
        velocity.x = Mathf.Lerp(velocity.x, move.x, Time.deltaTime * acceleration);
        velocity.z = Mathf.Lerp(velocity.z, move.z, Time.deltaTime * acceleration);

        if (LevelLoader.header.levelSubType == 1)
        {
            // In levels of sub-type 1, movement follows the main camera's axes directly and
            // replaces the eased velocity.
            velocity = Camera.main.transform.forward * axisMove.z + Camera.main.transform.right * axisMove.x;
        }
        
        if (canNavigate)
        {
            var gravity = Vector3.zero;

           
            // OnKilled disables the controller, which stops movement here.
            if (controller.enabled)
            {
                controller.Move(gravity + velocity * spd * Time.deltaTime);
            }

            if (velocity.magnitude > 0.1f)
            {
                // Step sounds pan toward the side of sideways movement, and pan less when the
                // vehicle also moves forward or back.
                if (axisMove.x < 0)
                    stepAudioSource.panStereo = axisMove.z != 0 ? -0.2f : -0.5f;
                else if (axisMove.x > 0)
                    stepAudioSource.panStereo = axisMove.z != 0 ? 0.2f : 0.5f;
                else
                    stepAudioSource.panStereo = 0;
                // With runSpeed 4 and stepInterval 0.5, a step plays every 0.125 s, or every 0.25
                // s while the run key is held.
                stepTimer += runSpeed * Time.deltaTime * (Walking ? 0.5f : 1f);
                if (stepTimer >= stepInterval)
                {
                    // On ground types other than normal and water, the previous clip and volume
                    // are kept.
                    if (groundType == GroundType.normal)
                    {
                        stepAudioSource.clip = SoundPlayer.SoundBank.stepSoundsRat[Random.Range(0, SoundPlayer.SoundBank.stepSoundsRat.Length)];
                        stepAudioSource.volume = 0.015f;
                    }
                    else if (groundType == GroundType.water)
                    {
                        stepAudioSource.clip = SoundPlayer.SoundBank.stepWaterSounds[Random.Range(0, SoundPlayer.SoundBank.stepWaterSounds.Length)];
                        stepAudioSource.volume = 0.05f;
                    }

                    stepAudioSource.pitch = Random.Range(1f, 1.2f);
                    stepTimer = 0;
                    stepAudioSource.Play();
                }
                CheckGroundType();
            }

        }
        
    }

    public void OnMove(InputAction.CallbackContext context)
    {
        if (Level.LevelFinished)
            return;
        // The 2D input vector is mapped onto X for sideways movement and Z for forward movement.
        axisMove = Vector2.zero;
        Vector2 gamepadInput = context.ReadValue<Vector2>();
        axisMove.x = gamepadInput.x;
        axisMove.z = gamepadInput.y;
    }

    public void OnLook(InputAction.CallbackContext context)
    {
        lookAction = context.ReadValue<float>();
    }

    internal void SetLookAxis(Vector3 euler)
    {
        transform.localRotation = Quaternion.Euler(euler);
        // Setting both the target and the smoothed rotation keeps look smoothing from swinging
        // back to the old angle.
        targetRotation = euler;
        rotation = euler;
    }

    public void OnRun(InputAction.CallbackContext context)
    {
        runKeyHeld = context.ReadValueAsButton();
    }

    bool CanNavigate() => state == State.Idle || state == State.Attacking;

    protected override void OnKilled()
    {
        // On death, control passes to the EnslavedRat with argument 6, input is zeroed, and the
        // colliders and controller are disabled so the body no longer moves or blocks.
        var e = activeVehicle.GetComponent<EnslavedRat>();
        e.Disembark(6);
        e.OnKilled();
        SpawnFx_OnDeathAnimation(Vector3.zero);
        disembarking = true;

        axisMove = Vector3.zero;
        lookAction = 0;

        foreach (var col in colliders)
            col.enabled = false;
        controller.enabled = false;
    }

    public void OnInteract(InputAction.CallbackContext context)
    {
        if (inputLocked)
            return;
        // Only a press disembarks; the release is ignored.
        if (!context.ReadValueAsButton())
            return;

        activeVehicle.GetComponent<EnslavedRat>().Disembark(4);
        disembarking = true;
        axisMove = Vector3.zero;
        lookAction = 0;
    }

    public void Event_OnAttack()
    {
        // The melee hit is fired by the attack animation's event, not by the button press.
        GameUtil.DamageEverythingInDirection(transform.position + Vector3.up * 0.5f, transform.forward, 0.5f, 1f, info.meleeDamage, 2);
    }

    public void Event_OnAttackEnd()
    {
        // Attacks end only through this animation event, and only then can PrimaryAttack start
        // another.
        SetState(State.Idle);
    }

    bool leapReady = false;

    public void Event_LeapReady()
    {
        // Set by an animation event; releasing the button before it arrives cancels the leap.
        leapReady = true;
    }

    public void Event_OnLand()
    {
        SetState(State.Idle);
    }


    public void PrimaryAttack(InputAction.CallbackContext context)
    {

        // This works only from Idle, so presses during an attack, charge or leap are ignored.
        if (state == State.Idle)
        {
            SetState(State.Attacking);
        }
    }

    bool charging;

    public void SecondaryAttack(InputAction.CallbackContext context)
    {
        charging = context.ReadValueAsButton();

        // A press enters Charging; a release leaps if the animation has reported ready, and
        // otherwise returns to Idle.
        if (charging)
        {
            SetState(State.Charging);
            return;
        }
        if (leapReady)
            SetState(State.Leaping);
        else
            SetState(State.Idle);
        // This is cleared after each release, so the next leap needs a fresh ready event.
        leapReady = false;
        charging = false;

    }


}
