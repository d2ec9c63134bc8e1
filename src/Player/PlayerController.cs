/*
 * Drives the player creature. Input System callbacks store held-key flags and axis values, and
 * Update reads them each frame to turn the body (yaw) and the fader camera (pitch), move the
 * CharacterController, play footsteps, and fire or auto-switch the active weapon. FixedUpdate runs
 * the short blink dash and the interaction raycast whose result OnInteract later uses. Inventory,
 * four spell slots, consumables and score push every change to the HUD. A static inventory copy
 * and a running score carry progress between levels through SaveInventory and LoadInventory, while
 * Save_GetSaveString and Load_FromString write and read one '='-separated record of pose,
 * inventory, weapon, consumable and vitals.
 */
using System.Collections.Generic;
using DeveloperConsole;
using ZENVOTRO;
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerController : Creature
{
    [Header("Settings")]
    public float walkSpeed = 2f;
    public float runSpeed = 4f;
    /// <summary>
    /// Degrees per second applied to the keyboard or stick look axis when not strafing; mouse and
    /// gamepad deltas use their own sensitivity settings instead.
    /// </summary>
    public float rotateSpeed = 200f;
    /// <summary>
    /// Maximum reach of the interaction raycasts, both for finding an Interactable and for the bump
    /// sound when nothing is usable.
    /// </summary>
    public float useDistance = 0.8f;
    public float acceleration = 5f;
    public Color colorDamageFlash = Color.red;
    /// <summary>
    /// Threshold for the footstep accumulator in Update, which grows by runSpeed per second (half
    /// when the run key is held), so with the defaults a step sounds every 0.125 s or 0.25 s.
    /// </summary>
    public float stepInterval = 0.5f;


    [Header("References")]
    public Hud hud;
    public CharacterController controller;
    public CameraFader fader;
    public GameLog gameLog;
    public Notification notification;
    public Animator weaponsAnimator;
    public Minimap minimap;
    public Paper paper;
    public Animator swimmingHands;
    public AudioSource stepAudioSource;
    public ConsumableInterface consumableInterface;
    public WeaponsInterface weapons;
    public AudioClip swimmingSound;
    public Transform cameraHolder;
    public ObjectScanner enemyScanner;
    [SerializeField]
    private Transform teleportFx;
    public GameObject rail;
    [SerializeField]
    private SphereCollider chunkScanner;
    public ParticleInfo damageParticle;
    /// <summary>
    /// Live inventory for this level; LoadInventory fills it from the static persistent copy at
    /// start and SaveInventory copies it back out.
    /// </summary>
    private Inventory inventory = new Inventory();
    /// <summary>
    /// Starts as none, which hides the consumable panel until SelectConsumable gets a real type.
    /// </summary>
    private ConsumableType selectedConsumable = ConsumableType.none;
    int playerId;
    uint score;
    Interactable interactableTarget;
    /// <summary>
    /// Surface normal of the last interaction hit, passed negated to Interactable.Use so the target
    /// receives the direction the player faces into it.
    /// </summary>
    Vector3 interactableNormal;
    /// <summary>
    /// Raw look-axis value from OnLook; Update turns it into yaw, or into sideways movement while
    /// strafing.
    /// </summary>
    float lookAction;
    bool runKeyHeld;
    bool spellKeyHeld;
    bool fireKeyHeld;
    bool secondaryKeyHeld;
    bool quickActionMaceKeyHeld;
    bool strafing;
    /// <summary>
    /// Movement input with the stick's vertical mapped to z, so x is sideways and z is forward in
    /// the body's local frame.
    /// </summary>
    Vector3 axisMove = Vector2.zero;
    /// <summary>
    /// Smoothed horizontal velocity; on land only x and z are eased toward the input, underwater it
    /// is replaced outright each frame.
    /// </summary>
    Vector3 velocity = Vector3.zero;
    Vector3 rotation = Vector3.zero;
    /// <summary>
    /// Look target that input accumulates into; rotation eases toward it, which gives the look
    /// smoothing.
    /// </summary>
    Vector3 targetRotation = Vector3.zero;
    /// <summary>
    /// One slot per spell key, indexed 0 to 3; a slot stays null when the character info has no
    /// spell there.
    /// </summary>
    SpellData[] spells = new SpellData[4];
    float defaultCameraHeight = 0.5f;
    float stepTimer;
    RaycastHit objHitCast;
    RaycastHit wallHitCast;
    public bool FireKeyHeld { get { return fireKeyHeld; } }
    public bool SecondaryKeyHeld { get { return secondaryKeyHeld; } }
    public bool QuickActionMaceKeyHeld { get { return quickActionMaceKeyHeld; } }

    public int PlayerId { get { return playerId; } private set { } }
    public uint Score { get { return score; } private set { } }
    public Weapon ActiveWeapon { get { return weapons.ActiveWeapon; } private set { } }
    public bool Moving { get { return axisMove.magnitude > 0; } private set { } }
    /// <summary>
    /// Returns the raw run-key state, which the speed choice in Update combines with the autorun
    /// setting.
    /// </summary>
    public bool Walking { get { return runKeyHeld; } private set { } }
    public Inventory Inventory { get { return inventory; } }
    public Vector3 Velocity { get { return velocity; } }

    CharacterInfo character;

    public override bool IsInvisible()
    {
        return consumableInterface.Invisible;
    }

    /// <summary>
    /// Reads the shield state from the level's Player1 instance rather than from this object's own
    /// consumable interface.
    /// </summary>
    public override bool HasReflectiveShield { get { return Level.Player1.consumableInterface.ArcaneShield; } }

    bool HasBagOfHolding;
    bool HasBombBelt;
    bool HasMagicBag;
    bool swimming;
    public bool SpellKeyHeld { get { return spellKeyHeld; } }

    void Awake()
    {
        // Registration gives this player its id before any Start logic runs.
        playerId = Level.RegisterPlayer(this);
        character = Game.Defines.GetCharacterInfo(0);
    }

    /// <summary>
    /// Capacity doubles from 5 to 10 when the bag upgrade flag was read as owned in OnStart; before
    /// OnStart both properties report the base values.
    /// </summary>
    public int MaxConsumables { get { if (!HasBagOfHolding) return 5; else return 10; } }
    public int ExtraMaxBombs { get { if (!HasBombBelt) return 0; else return 5; } }
    public bool BagOfHolding { get { return HasBagOfHolding; } }
    public bool BombBelt { get { return HasBombBelt; } }
    public bool MagicBag { get { return HasMagicBag; } }

    protected override void OnStart()
    {
        // The camera's starting local height is captured once so other code has the unmodified
        // value.
        defaultCameraHeight = Camera.main.transform.localPosition.y;
        rotation = transform.eulerAngles;
        targetRotation = rotation;

        // Loading the carried-over inventory first means the mace unlock below is applied on top
        // of it, so the mace is available whatever the previous level left.
        LoadInventory();

        hud.SetHealthValue(data.currentHealth);
        hud.SetArmorValue(data.currentArmor);

        inventory.UnlockWeapon(WeaponType.mace);

        weapons.InitOnLevelStart();

        // Restores the consumable selected in the profile without flashing the selection UI.
        SelectConsumable(GameProfile.SelectedConsumable, false);

        if (AmbientData.Current)
            SetChunkRadarSize(AmbientData.Current.viewDistance);

        HasBagOfHolding = ProfileManager.GameProgress.HasUpgrade("cu-b");
        HasBombBelt = ProfileManager.GameProgress.HasUpgrade("cu-r");
        HasMagicBag = ProfileManager.GameProgress.HasUpgrade("cu-a");

        if (!inventory.HasWeapon(WeaponType.magicOrb))
            Hud.ShowBombs(false);
        else
            Hud.RefreshBombs();

        if (inventory.DivinePowerFull)
            Hud.ShowDivineMeter(true);

        // Every key icon gets its binding label even when the slot has no spell, because the
        // character info is checked only afterwards.
        for (int i = 0; i < 4; i++)
        {
            var s = hud.GetSpellIcon(i);
            s.SetKey(KeyBindings.GetSpellKey(i));
            var info = character.spells[i];
            if (info == null)
                continue;

            spells[i] = new SpellData();

            // Each spell starts with one charge, or two when the profile owns that spell's charge
            // upgrade, and the same value is also passed as the setup's last argument.
            int defaultCharges = 1;
            if (ProfileManager.GameProgress.HasUpgrade(info.upgradeCharge))
                defaultCharges += 1;
            spells[i].Setup(info, hud.GetSpellIcon(i), defaultCharges, 0, defaultCharges);
            // Outside studio levels every configured spell is enabled; in studio levels a spell is
            // enabled only if the profile has learned that slot. Time-run mode then disables all
            // of them.
            bool enable = info != null && ((ProfileManager.GameProgress.HasSpell(i) && LiveData.CurrentGameType == GameType.studioLevel) || (LiveData.CurrentGameType != GameType.studioLevel));

            if (LiveData.TimeRunMode)
                enable = false;
            if (enable)
            {
                LearnSpell(i);
                s.gameObject.SetActive(enable);
            }
        }
    }


    public void OnLevelTypeSet()
    {
        // The underwater flag set here gates swimming audio, the hands animation, and the bans on
        // weapons and consumables in the input handlers.
        swimming = Level.LevelSubType == LevelSubType.underwater;

        if (swimming)
        {
            audioSource.clip = swimmingSound;
            audioSource.loop = true;
            // Radius and height are halved each time this runs on an underwater level.
            controller.radius *= 0.5f;
            controller.height *= 0.5f;

            swimmingHands.gameObject.SetActive(true);
            // Weapons are hidden and disabled while the swimming hands take their place, and the
            // camera holder is lowered slightly.
            weapons.ActiveWeapon.gameObject.SetActive(false);
            weapons.DisableWeapons();
            weapons.ShowWeapons(true, true);
            weapons.GetComponent<HudBobbing>().enabled = false;

            cameraHolder.localPosition = Vector3.down * 0.15f;
        }
    }

    /// <summary>
    /// Builds one entry per slot, each followed by '@': "charges|fillPercent" for an available
    /// spell, else "-1". For example, 2 charges at 0.456 fill plus three unavailable slots give
    /// "2|45@-1@-1@-1@", with the fill truncated to a whole percent.
    /// </summary>
    internal string GetKnownSpellsSaveString()
    {
        string s = "";
        for (int i = 0; i < 4; i++)
        {
            if (spells[i] != null && spells[i].Available)

                s += spells[i].Charges.ToString() + "|" + ((int)(spells[i].ChargeFill * 100)).ToString();
            else
                s += "-1";
            s += "@";
        }
        return s;
    }

    /// <summary>
    /// Reads the format of GetKnownSpellsSaveString. The trailing '@' yields an empty last entry,
    /// which the empty check skips. Each remaining entry index is treated as a slot number, so that
    /// slot must already hold a SpellData from OnStart before SetCharge is called on it.
    /// </summary>
    internal void LearnSpellsFromSaveString(string sav)
    {
        var line = sav.Split('@');
        for (int i = 0; i < line.Length; i++)
        {
            if (line[i] == "-1" || string.IsNullOrEmpty(line[i]))
                continue;

            LearnSpell(i);

            var data = line[i].Split('|');
            // The stored percent is divided back to a 0–1 fill, so "45" becomes 0.45.
            spells[i].SetCharge(int.Parse(data[0]), int.Parse(data[1]) / 100f);
        }

    }

    internal void LootLoreScroll(short param)
    {
        // Nothing happens when the lore bank returns no entry for the parameter.
        LoreData data = Game.Defines.worldBank.GetLore(param);

        if (data)
        {
            paper.Show(true, data);
            ActiveWeapon.StopFiring();

            // Unscaled update mode keeps the weapon hide animation independent of Time.timeScale
            // while the game is paused for reading; HidePaper plays the matching show animation
            // and unpauses.
            weaponsAnimator.updateMode = AnimatorUpdateMode.UnscaledTime;

            weaponsAnimator.Play("weapon-hide");


            Game.Pause(true);
        }
    }

    public void EnableController(bool enable)
    {
        // While the player is attached to another transform the controller stays off, whatever
        // enable is requested.
        controller.enabled = (!stickedToTransform && enable);
    }

    /// <summary>
    /// Skipped entirely while paused, so both the blink motion and the interaction check freeze.
    /// </summary>
    void FixedUpdate()
    {
        if (Game.Paused)
            return;

        if (blinking)
        {
            // In FixedUpdate, Time.deltaTime returns the fixed step, so the blink reaches 1 after
            // about 0.2 s of fixed steps regardless of frame rate.
            blinkTimer += Time.deltaTime * 5;
            if (blinkTimer >= 1)
            {
                blinkTimer = 1;
                blinking = false;
                // At the end of the blink the controller and both colliders are turned back on;
                // Blink disabled them so the dash passes through enemies.
                EnableController(true);
                creatureCollider.enabled = true;
                creatureSolidCollider.enabled = true;
            }

            float blinkProgress = Game.Defines.animationCurves.easeOut.Evaluate(blinkTimer);

            // Position is eased between the start and target points recorded by Blink, and the
            // field of view is widened by a term driven by the remaining blink time.
            transform.position = blinkStartPositition + ((blinkTargetPosition - blinkStartPositition) * blinkProgress);
            Camera.main.fieldOfView = GameSettings.FovReal + Game.Defines.animationCurves.easeOut.Evaluate(1 - blinkTimer) * 10;

            if (blinking)
            {
                // Each enemy gathered by Blink takes 10 damage once when the player comes within
                // 0.4 units, then is removed; i-- keeps the loop from skipping the next entry
                // after RemoveAt.
                for (int i = 0; i < blinkRushedEnemies.Count; i++)
                {
                    var enemy = blinkRushedEnemies[i];
                    if (enemy == null)
                        continue;

                    if ((enemy.transform.position - transform.position).magnitude < 0.4f)
                    {
                        enemy.Damage(10, transform, this);
                        blinkRushedEnemies.RemoveAt(i);
                        i--;
                        continue;
                    }
                }
            }

        }

        // Runs every fixed step, including during blink, so the HUD action prompt follows what the
        // camera points at.
        CheckForInteractable();
    }
    public Vector3 MovementValue
    {
        // World-space input direction from the last Update, before speed and smoothing are
        // applied.
        get { return moveValue; }
    }
    Vector3 moveValue = Vector3.zero;
    void Update()
    {
        // Spell timers and the F9 and F8 keys are handled before the pause check, so they also run
        // while the game is paused.
        foreach (var sp in spells)
        {
            if (sp == null)
                continue;

            sp.Update();
        }

        if (Input.GetKeyDown(KeyCode.F9))
        {
            var autorun = GameSettings.Autorun;
            autorun = !autorun;
            GameSettings.SetAutorun(autorun);
            Notification.Show("Autorun " + (autorun ? "ON" : "OFF"), Notification.Type.message, 1);
        }

        if (Input.GetKeyDown(KeyCode.F8))
        {
            // Calling the kill handler with null refills every spell by the fixed 0.3 used for a
            // missing creature.
            Level.Player1.OnEnemyKilled(null);
        }

        if (Game.Paused)
            return;

        bool navigate = CanNavigate();

        if (navigate)
        {
            // Keyboard or stick look turns the body only when not strafing; while strafing the
            // same axis becomes sideways movement below.
            if (!strafing)
                targetRotation.y += lookAction * rotateSpeed * Time.deltaTime * 1f * GameSettings.LookSpeed;

            var senseMouse = GameSettings.MouseSensitivityValue;
            var senseGamepad = GameSettings.GamepadSensitivityValue;
            // The multiplier is 1 when invert is on and -1 when off, because a positive vertical
            // delta must lower the pitch angle for normal look.
            float invert = GameSettings.InvertMouseY ? 1 : -1;
            targetRotation.y += Input.GetAxisRaw("Mouse X") * 5f * senseMouse;
            targetRotation.x += Input.GetAxisRaw("Mouse Y") * 5f * senseMouse * invert;
            targetRotation.y += Input.GetAxisRaw("Gamepad X") * 5f * senseGamepad;
            targetRotation.x += Input.GetAxisRaw("Gamepad Y") * 5f * senseGamepad * invert;
            // Pitch is limited to ±55 degrees before smoothing, so the eased rotation never
            // overshoots it.
            targetRotation.x = Mathf.Clamp(targetRotation.x, -55, 55);
            var smooth = GameSettings.LookSmoothing;
            rotation = Vector3.Lerp(rotation, targetRotation, Time.deltaTime * smooth * 0.8f);

            // Yaw goes to the body transform and pitch to the fader, which carries the camera, so
            // movement along transform.forward stays level.
            Vector3 cameraYaw = rotation;
            Vector3 YawTarget = rotation;
            YawTarget.x = 0;
            cameraYaw.y = 0;
            transform.eulerAngles = YawTarget;
            fader.transform.localEulerAngles = cameraYaw;
        }

        if (strafing)
            axisMove.x = lookAction;

        // Movement is rebuilt from the current yaw each frame, so turning immediately redirects
        // input.
        moveValue = Vector3.zero;
        moveValue += transform.right * axisMove.x;
        moveValue += transform.forward * axisMove.z;

        if (swimming)
        {
            bool movingFwd = axisMove.z != 0;
            bool moving = axisMove.x != 0;
            // The hands animate only for forward or backward input; swim audio targets 0.4 for
            // forward motion, 0.2 for sideways only, and 0 when still, eased at 3 per second.
            swimmingHands.SetBool("moving", movingFwd);

            float swimmingAudio = 0;
            if (!movingFwd && moving)
                swimmingAudio = 0.2f;
            else if (movingFwd)
                swimmingAudio = 0.4f;

            audioSource.volume = Mathf.Lerp(audioSource.volume, swimmingAudio, Time.deltaTime * 3);
        }

        // The run key inverts the autorun setting. Autorun off: holding the key picks runSpeed,
        // releasing picks walkSpeed. Autorun on: the reverse.
        float speed = (GameSettings.Autorun != !Walking) ? walkSpeed : runSpeed;
        velocity.x = Mathf.Lerp(velocity.x, moveValue.x, Time.deltaTime * acceleration);
        velocity.z = Mathf.Lerp(velocity.z, moveValue.z, Time.deltaTime * acceleration);

        if (LevelLoader.header.levelSubType == (int)LevelSubType.underwater)
        {
            // Underwater the smoothed velocity is discarded and set from the camera axes, so
            // swimming follows the look pitch and has no acceleration easing.
            velocity = Camera.main.transform.forward * axisMove.z + Camera.main.transform.right * axisMove.x;
        }

        if (navigate)
        {
            Vector3 waterVel = Vector3.zero;
            // Water current is added after speed scaling, so it pushes at the same rate whether
            // walking or running.
            if (waterCurrent)
                waterVel += waterCurrent.Force;

            if (consumableInterface.Hasten)
                speed *= 1.25f;

            // Move is skipped while the controller is disabled, such as during blink or while
            // stuck to another transform.
            if (controller.enabled)
                controller.Move(waterVel + velocity * speed * Time.deltaTime);

            if (!swimming)
                if (velocity.magnitude > 0.1f)
                {
                    // Footsteps pan toward the side of sideways input, less when moving forward at
                    // the same time (±0.2 instead of ±0.5).
                    if (axisMove.x < 0)
                        stepAudioSource.panStereo = axisMove.z != 0 ? -0.2f : -0.5f;
                    else if (axisMove.x > 0)
                        stepAudioSource.panStereo = axisMove.z != 0 ? 0.2f : 0.5f;
                    else
                        stepAudioSource.panStereo = 0;

                    // The accumulator uses runSpeed even when walking, scaled by 0.5 while the run
                    // key is held; when it reaches stepInterval a random clip for the current
                    // ground type plays at a slightly varied pitch.
                    stepTimer += (runSpeed * Time.deltaTime) * (Walking ? 0.5f : 1);
                    if (stepTimer >= stepInterval)
                    {
                        if (groundType == GroundType.normal)
                        {
                            stepAudioSource.clip = SoundPlayer.SoundBank.stepSounds[UnityEngine.Random.Range(0, SoundPlayer.SoundBank.stepSounds.Length)];
                            stepAudioSource.volume = 0.015f;
                        }
                        else if (groundType == GroundType.water)
                        {
                            stepAudioSource.clip = SoundPlayer.SoundBank.stepWaterSounds[UnityEngine.Random.Range(0, SoundPlayer.SoundBank.stepWaterSounds.Length)];
                            stepAudioSource.volume = 0.05f;
                        }

                        stepAudioSource.pitch = UnityEngine.Random.Range(1, 1.2f);
                        stepTimer = 0;
                        stepAudioSource.Play();
                    }

                    CheckGroundType();
                }
        }

        // Releasing fire while the weapon is still firing stops it and skips the rest of the
        // frame's weapon logic.
        if (ActiveWeapon.Firing && (!fireKeyHeld))
        {
            ActiveWeapon.StopFiring();
            return;
        }

        if (CanFire() && fireKeyHeld && !weapons.AnimationPlaying && !transitioner.Transitioning)
        {
            // A failed Fire clears the held flag, so the key must be pressed again before another
            // attempt.
            if (!ActiveWeapon.Fire(inventory, this))
            {
                fireKeyHeld = false;
            }

            //If can't fire, then ammo has just run out
            if (!ActiveWeapon.HasAmmo(inventory) && !ActiveWeapon.Firing)
            {
                Notification.Show(ActiveWeapon.info.noAmmoMessage, Notification.Type.warning, 1.5f);

                //Attempt to switch weapon
                if (inventory.GetPreviousWeapon(ActiveWeapon.info.type, true) != ActiveWeapon.info.type)
                {
                    SwitchToNextBestWeaponWithAmmo();
                }
                fireKeyHeld = false;
            }
        }
    }

    /// <summary>
    /// Switches with the second SwitchWeapon argument true, whereas the automatic switch on running
    /// out of ammo passes false.
    /// </summary>
    internal void SwitchToNextBestWeapon()
    {
        WeaponInfo info = GetNextBestWeaponWithAmmo();
        if (info != null)
        {
            var nextWeapon = weapons.GetWeapon(info.type);
            weapons.SwitchWeapon(nextWeapon, true);
        }
    }
    /// <summary>
    /// The active weapon is skipped, the first remaining weapon becomes the candidate, and a later
    /// one replaces it only with a nonzero, strictly higher priority. For priorities 3, 0, 5 the
    /// result is the 5. Returns null when no other weapon has ammo.
    /// </summary>
    public WeaponInfo GetNextBestWeaponWithAmmo()
    {
        List<WeaponInfo> wpnsWithAmmo = inventory.GetWeaponsWithAmmo();

        WeaponInfo result = null;

        foreach (var item in wpnsWithAmmo)
        {
            if (item.type == ActiveWeapon.info.type)
                continue;

            if (result == null)
            {
                result = item;
                continue;
            }
            else
            {
                if (item.priority != 0 && item.priority > result.priority)
                {
                    result = item;
                }
            }
        }
        if (result && result.type != ActiveWeapon.info.type)
        {
            return result;
        }

        return null;
    }
    private void SwitchToNextBestWeaponWithAmmo()
    {
        WeaponInfo info = GetNextBestWeaponWithAmmo();
        if (info)
            weapons.SwitchWeapon(info.type, false);
    }

    internal void OnEnemyKilled(Creature creature)
    {
        // Refill scales with the victim's maximum health, e.g. 150 gives 1.5; a null creature
        // gives 0.3.
        float value = creature == null ? 0.3f : (creature.info.maxHealth * 0.01f);
        foreach (var sp in spells)
        {
            if (sp != null)
                sp.Refill(value);
        }
    }

    internal void SetArmor(int value)
    {
        data.currentArmor = value;
        hud.SetArmorValue(value);
    }

    internal void SetHealth(int value)
    {
        data.currentHealth = value;
        hud.SetHealthValue(value);
    }

    protected override void OnInputLocked(bool locked)
    {
    }

    private void DebugUpdate()
    {

    }

    protected override void OnLateUpdate()
    {
        // True for any height other than exactly 0.05, so SetPosition runs almost every frame.
        if (transform.position.y < 0.05f || transform.position.y > 0.05f)
        {
            SetPosition(transform.position);
        }
    }

    public void SetPosition(Vector3 position)
    {
        // On land, while unparented and with the controller on, height snaps to a whole unit plus
        // 0.05: 1.97 gives floor(2.07)+0.05 = 2.05, and 1.04 gives 1.05.
        if (LevelLoader.header.levelSubType != (int)LevelSubType.underwater)
            if (transform.parent == null)
                if (controller.enabled)
                    position.y = Mathf.FloorToInt(position.y + 0.1f) + 0.05f;

        transform.position = position;
    }

    void SelectConsumable(ConsumableType type, bool showSelection)
    {
        // The panel visibility is updated even for none, but the selection and profile are left
        // unchanged in that case.
        hud.ShowConsumablePanel(type != ConsumableType.none);

        if (type == ConsumableType.none)
            return;

        selectedConsumable = type;
        hud.UpdateConsumableSelector(inventory, selectedConsumable, showSelection);

        GameProfile.SelectConsumable(type);
    }

    internal void SetScore(uint value)
    {
        score = value;
    }

    public void AddScore(uint amount)
    {
        // The old value is kept so the HUD can animate from it to the new total; the amount is
        // scaled by difficulty first.
        long old = this.score;
        amount = GameUtil.RecalculateScoreFromDifficulty(amount);
        this.score += amount;
        hud.SetScoreValue_Animated(old, score);
    }

    protected override void OnLooted(PickupInfo loot, bool countTowardsBonus, bool firstTimeItem)
    {
        gameLog.ShowEntry(loot.DisplayName, loot.editorPreview);

        if (loot.type == PickupType.bonus)
        {
            AddScore((uint)loot.amount);

            if (countTowardsBonus)
                Level.OnBonusPickupCollected();
        }


        // Magic orb ammo goes through LootWeapon so the first orbs also unlock the orb weapon and
        // show the bomb counter; other ammo only refreshes the HUD when it matches the active
        // weapon.
        if (loot.type == PickupType.ammo)
        {
            if (loot.ammoType == AmmoType.magicOrbs)
            {
                LootWeapon(WeaponType.magicOrb, 0);
            }
            else if (loot.ammoType == ActiveWeapon.info.ammoType)
            {
                hud.SetAmmoValue(ActiveWeapon.GetAmmo(inventory), true);
            }
        }

        if (loot.type == PickupType.weapon)
        {

            LootWeapon(loot.weaponType, loot.amount);
        }

        if (loot.type == PickupType.consumable)
        {
            // The count is read after the pickup has been added; a first-time item becomes the
            // selected consumable.
            int amount = inventory.GetConsumable(loot.consumableType);

            if (firstTimeItem)
            {
                SelectConsumable(loot.consumableType, false);

                if (LiveData.CurrentGameType == GameType.studioLevel)
                {
                    TutorialScreen.Show(loot);
                }
            }

            if (selectedConsumable == loot.consumableType)
            {
                hud.SetConsumableValue(loot, amount, true);
            }
        }
    }
    void LootWeapon(WeaponType weaponType, int defaultAmmo)
    {
        WeaponInfo wp = Game.Defines.entitiesBank.GetWeapon(weaponType);

        // The bomb counter is shown whenever magic orbs are looted, owned or not.
        if (wp.type == WeaponType.magicOrb)
            Hud.ShowBombs(true);

        if (!inventory.HasWeapon(weaponType))
        {
            if (LiveData.CurrentGameType == GameType.studioLevel)
                TutorialScreen.Show(wp);
            else
                Notification.Show("You have found <color=#FFBB00>" + wp.GetDisplayName() + "</color>", Notification.Type.message, 2.5f);

            GameProfile.UnlockWeapon(weaponType);
            inventory.UnlockWeapon(weaponType);

            // Auto-switching never happens for magic orbs. When the mace is active its
            // quick-action flag is cleared and its animator is forced to the end of playback
            // before the switch.
            if (GameSettings.AutoSwitchToNewWeapon && wp.type != WeaponType.magicOrb)
            {
                secondaryKeyHeld = false;
                //if mace is active. Force update :D                                            
                if (ActiveWeapon.info.type == WeaponType.mace)
                {
                    quickActionMaceKeyHeld = false;

                    weapons.weaponMace.ForceUpadte();
                    weapons.weaponMace.WeaponAnimator.playbackTime = 1;
                }

                weapons.SwitchWeapon(weaponType, false);
            }
        }

        // Ammo is added on every loot, first time or not, and the HUD is refreshed only when it
        // belongs to the active weapon.
        if (wp.ammoType != AmmoType.none)
        {
            inventory.AddAmmo(wp.ammoType, defaultAmmo);

            if (weaponType == ActiveWeapon.Info.type)
            {
                hud.SetAmmoValue(ActiveWeapon.GetAmmo(inventory), true);
            }

            if (wp.ammoType == AmmoType.magicOrbs)
                Hud.RefreshBombs();
        }
    }

    void NextConsumable()
    {
        var next = inventory.GetNextConsumable(selectedConsumable);

        // SelectConsumable is called only when the inventory returns a different type, so cycling
        // through one owned item does nothing.
        if (next != selectedConsumable)
            SelectConsumable(next, true);
    }
    void PreviousConsumable()
    {
        var next = inventory.GetPreviousConsumable(selectedConsumable);

        if (next != selectedConsumable)
            SelectConsumable(next, true);
    }

    private void NextWeapon()
    {
        if (!CanSwitchWeapon())
            return;


        var nextType = inventory.GetNextWeapon(ActiveWeapon.info.type);

        if (nextType != ActiveWeapon.info.type)
            weapons.SwitchWeapon(nextType, false);
    }

    private void PreviousWeapon()
    {
        if (!CanSwitchWeapon())
            return;




        // Unlike the ammo check in Update, this passes false as the lookup's second argument.
        var prevType = inventory.GetPreviousWeapon(ActiveWeapon.info.type, false);
        if (prevType != ActiveWeapon.info.type)
            weapons.SwitchWeapon(prevType, false);
    }


    void OnTriggerEnter(Collider other)
    {
        // Pickups are handed the inventory and decide what to add; OnLooted reports back for the
        // HUD.
        if (other.tag == "Pickup")
        {
            other.GetComponent<Pickup>().Pick(this, inventory);
        }
    }

    /// <summary>
    /// Shared gate for look, movement, firing, weapon switching and interaction checks.
    /// </summary>
    bool CanNavigate()
    {
        if (inputLocked)
            return false;
        if (transitioner.Transitioning)
            return false;
        if (!Alive)
            return false;


        return true;
    }
    /// <summary>
    /// Every condition must clear: the in-game state, no switch in progress, the active weapon not
    /// firing, cooling down or using its secondary, no divine blast showing, the map closed, and
    /// finally CanNavigate.
    /// </summary>
    public bool CanSwitchWeapon()
    {
        if (GameStateManager.CurrentGameState != GameState.Type.game)
            return false;

        if (weapons.SwitchingWeapons)
            return false;

        if (ActiveWeapon)
            if (ActiveWeapon.Firing || ActiveWeapon.Cooldown)
                return false;

        if (ActiveWeapon && ActiveWeapon.SecondaryUsed)
            return false;


        if (DivineBlast.Instance.gameObject.activeSelf)
            return false;

        if (minimap.Shown)
            return false;

        return CanNavigate();
    }

    bool CanFire()
    {
        if (weapons.SwitchingWeapons)
            return false;


        if (minimap.Shown)
            return false;

        return CanNavigate();
    }

    protected override void OnHealed()
    {
        hud.SetHealthValue(data.currentHealth, true);
    }

    protected override void OnArmored()
    {
        hud.SetArmorValue(data.currentArmor, true);
    }

    protected override void OnDebugHit(Vector3 direction)
    {
    }


    /// <summary>
    /// HUD values animate only for the parts that actually lost points; the flash and hit direction
    /// always show.
    /// </summary>
    protected override void OnDamaged(Vector3 direction, int healthTaken, int armorTaken, bool showEffects, Creature attacker)
    {
        if (healthTaken > 0)
            hud.SetHealthValue(data.currentHealth, true);

        if (armorTaken > 0)
            hud.SetArmorValue(data.currentArmor, true);

        fader.Blink(colorDamageFlash, true);
        Hud.ShowHitDirection(direction);

        if (showEffects)
        {
            for (int i = 0; i < 2; i++)
            {
                ObjectsPool.Spawn_ParticleSmall(damageParticle, transform.position + Vector3.up);
            }
        }

        // Shake strength follows total loss: 5 points shakes lightly, 12 moderately, 25 or more
        // hardest.
        if (armorTaken + healthTaken < 8)
        {
            CameraShake.Shake(0.015f, 0.04f, 0.1f);
        }
        else if (armorTaken + healthTaken < 20)
        {
            CameraShake.Shake(0.02f, 0.05f, 0.2f);
        }
        else
        {
            CameraShake.Shake(0.025f, 0.05f, 0.3f);
        }
    }

    protected override void OnKilled()
    {
        hud.bloodScreen.Show();
    }

    public override CameraFader GetFader()
    {
        return fader;
    }

    public void OnMove(InputAction.CallbackContext context)
    {
        // After the level finishes the handler returns before clearing, so the last movement input
        // stays in effect.
        if (Level.LevelFinished)
            return;
        axisMove = Vector2.zero;
        Vector2 value = context.ReadValue<Vector2>();
        axisMove.x = value.x;
        axisMove.z = value.y;
    }

    public void OnLook(InputAction.CallbackContext context)
    {
        lookAction = context.ReadValue<float>();
    }
    public void OnStrafe(InputAction.CallbackContext context)
    {
        // Releasing strafe zeroes sideways input so the last look value does not keep sliding the
        // player.
        bool strafing = context.ReadValueAsButton();
        if (!strafing)
            axisMove.x = 0;

        this.strafing = strafing;
    }

    public void OnMap(InputAction.CallbackContext context)
    {
        if (inputLocked)
            return;

        // Only the performed phase toggles the map; the weapon hides while it is open, and CanFire
        // and CanSwitchWeapon block while it is shown.
        if (!context.performed)
            return;

        if (ActiveWeapon.Firing)
            return;

        if (weapons.SwitchingWeapons)
            return;

        minimap.Show(!minimap.Shown);

        weaponsAnimator.Play(minimap.Shown ? "weapon-hide" : "weapon-show");
    }

    void HidePaper()
    {
        weaponsAnimator.Play("weapon-show");
        paper.Show(false, null);
        Game.Pause(false);
    }
    public void OnMenu(InputAction.CallbackContext context)
    {
        if (!context.ReadValueAsButton())
            return;

        // Menu input closes an open lore page first instead of opening the menu.
        if (paper.Shown)
        {
            HidePaper();
        }
        else
        {
            GameMenu.ToggleShow();
        }
    }

    public void OnQuickAction(InputAction.CallbackContext context)
    {
        if (spellKeyHeld)
            return;

        if (swimming)
        {
            Notification.Show("Can't use weapons underwater", Notification.Type.message, 1.5f);
            return;
        }

        // When a switch is not allowed, only a mace quick action already in progress passes, so
        // its release can still clear the flag.
        if (!CanSwitchWeapon() && !quickActionMaceKeyHeld)
            return;

        // The flag is true only while the button is down and the active weapon is not the mace.
        quickActionMaceKeyHeld = (ActiveWeapon && ActiveWeapon.Info.type != WeaponType.mace && context.ReadValueAsButton());

        if (!context.ReadValueAsButton())
            return;

        if (CanSwitchWeapon())
        {
            if (weapons.ActiveWeapon.Info.type != WeaponType.mace)
                weapons.QuickAction_Mace();
        }
    }
    public void OnQuickAction_MagicBomb(InputAction.CallbackContext context)
    {
        if (spellKeyHeld)
            return;


        if (swimming)
        {
            Notification.Show("Can't use weapons underwater", Notification.Type.message, 1.5f);
            return;
        }

        if (!context.ReadValueAsButton())
            return;

        if (!CanSwitchWeapon())
            return;

        if (CanSwitchWeapon() && weapons.ActiveWeapon.Info.type != WeaponType.magicOrb)
        {
            // With no orbs left the message shows and no grenade quick action starts.
            if (inventory.GetAmmo(AmmoType.magicOrbs) == 0)
            {
                weapons.weaponMagicOrb.ShowNoAmmoMessage();
                return;
            }

            weapons.QuickAction_Grenade();
        }
    }

    //hold input
    public void OnSecondary(InputAction.CallbackContext context)
    {
        // The previous state allows firing the secondary only on the press edge, not on every
        // repeat while held.
        bool wasHeld = secondaryKeyHeld;
        // Holding the spell key forces secondary and fire to count as released, so spell and
        // weapon inputs never combine.
        secondaryKeyHeld = !spellKeyHeld && context.ReadValueAsButton();

        //we release the key if we press a spell key
        if (spellKeyHeld)
            return;

        // Locked input is still accepted during a transition, which the combined condition allows.
        if (inputLocked && !transitioner.Transitioning)
        {
            return;
        }

        if (secondaryKeyHeld && !wasHeld && CanFire())
        {
            ActiveWeapon.Secondary(inventory, this);
        }
    }

    // sets fire keys held
    public void OnFire(InputAction.CallbackContext context)
    {
        if (inputLocked && !transitioner.Transitioning)
        {
            return;
        }

        fireKeyHeld = !spellKeyHeld && context.ReadValueAsButton();
    }

    public void OnSwitchWeapon(InputAction.CallbackContext context)
    {
        if (inputLocked)
            return;

        if (!CanSwitchWeapon())
            return;

        Vector2 val = context.ReadValue<Vector2>();

        if (val.y < 0)
        {
            PreviousWeapon();
        }
        else if (val.y > 0)
        {
            NextWeapon();
        }
    }

    public void OnNextWeapon(InputAction.CallbackContext context)
    {
        if (inputLocked)
            return;

        if (!context.ReadValueAsButton())
            return;

        NextWeapon();
    }

    public void OnPreviousWeapon(InputAction.CallbackContext context)
    {
        if (inputLocked)
            return;

        if (!context.ReadValueAsButton())
            return;

        PreviousWeapon();
    }

    void Input_SwitchToWeapon(WeaponType weapon)
    {
        // The switch is buffered rather than performed, and unowned weapons are ignored.
        if (inventory.HasWeapon(weapon))
            weapons.BufferWeaponSwitch(weapon);
    }

    public void Input_WeaponMace(InputAction.CallbackContext context)
    {
        if (inputLocked)
            return;

        if (!context.ReadValueAsButton())
            return;

        Input_SwitchToWeapon(WeaponType.mace);
    }

    public void Input_WeaponFireRings(InputAction.CallbackContext context)
    {
        if (inputLocked)
            return;

        if (!context.ReadValueAsButton())
            return;

        Input_SwitchToWeapon(WeaponType.fireRings);
    }

    public void Input_WeaponSpellStriker(InputAction.CallbackContext context)
    {
        if (inputLocked)
            return;

        if (!context.ReadValueAsButton())
            return;

        Input_SwitchToWeapon(WeaponType.spellStriker);
    }

    public void Input_WeaponFrostweaver(InputAction.CallbackContext context)
    {
        if (inputLocked)
            return;

        if (!context.ReadValueAsButton())
            return;

        Input_SwitchToWeapon(WeaponType.iceStaff);
    }

    public void Input_WeaponPyroblast(InputAction.CallbackContext context)
    {
        if (inputLocked)
            return;

        if (!context.ReadValueAsButton())
            return;

        Input_SwitchToWeapon(WeaponType.pyroblast);
    }

    public void Input_WeaponStormGauntlets(InputAction.CallbackContext context)
    {
        if (inputLocked)
            return;

        if (!context.ReadValueAsButton())
            return;

        Input_SwitchToWeapon(WeaponType.stormGauntlets);
    }

    public void OnNextConsumable(InputAction.CallbackContext context)
    {
        if (inputLocked)
            return;

        if (!context.performed)
            return;

        NextConsumable();
    }

    public void OnPreviousConsumable(InputAction.CallbackContext context)
    {
        if (inputLocked)
            return;

        if (!context.performed)
            return;

        PreviousConsumable();
    }

    public void OnSpecial(InputAction.CallbackContext context)
    {
        if (inputLocked)
            return;

        if (!context.performed)
            return;

        // Requires the divine-touch ability, a full meter, and both fire and switch to be allowed;
        // the meter is consumed and hidden after firing.
        if (!inventory.DivineTouch)
            return;

        if (!inventory.DivinePowerFull)
            return;

        if (!CanSwitchWeapon() || !CanFire())
            return;

        if (swimming)
        {
            Notification.Show("Can't use weapons underwater", Notification.Type.message, 1.5f);
            return;
        }

        DivineBlast.Instance.Fire();
        inventory.ConsumeDivinePower();
        Hud.ShowDivineMeter(false);
    }

    public void OnUseConsumable(InputAction.CallbackContext context)
    {
        if (inputLocked)
            return;

        if (!context.performed)
            return;

        if (swimming)
        {
            Notification.Show("Can't use consumables underwater", Notification.Type.message, 1.5f);
            return;
        }

        if (selectedConsumable == ConsumableType.none)
            return;

        // An empty stack does nothing; a health item at full health gives feedback and keeps the
        // item.
        if (inventory.GetConsumable(this.selectedConsumable) == 0)
            return;

        if (selectedConsumable == ConsumableType.health && FullHealth)
        {
            Notification.Show("Health already full", Notification.Type.message, 1.5f);
            SoundPlayer.PlaySound(Game.Sounds.invalidUse, 1);
            return;
        }

        // The next type is looked up before the item is taken; when the stack empties the
        // selection moves to it, unless it is the same type.
        ConsumableType previousType = inventory.GetNextConsumable(selectedConsumable);

        if (inventory.TryToTakeConsumable(selectedConsumable, 1))
        {
            consumableInterface.Consume(selectedConsumable);
            PickupInfo loot = Game.Defines.entitiesBank.GetConsumable(selectedConsumable);

            hud.SetConsumableValue(loot, inventory.GetConsumable(selectedConsumable), false);

            if ((inventory.GetConsumable(selectedConsumable) <= 0) && previousType != selectedConsumable)
            {
                SelectConsumable(previousType, false);
            }
        }
    }

    void SetInteractibleTarget(Interactable target)
    {
        interactableTarget = target;
        hud.ShowAction(interactableTarget != null, interactableTarget && interactableTarget.CanShowActionLabel() ? interactableTarget.interactKeyword : "");
    }

    /// <summary>
    /// Clears the target first so a failed check leaves nothing usable, then raycasts from the
    /// camera on two layers.
    /// </summary>
    void CheckForInteractable()
    {
        interactableTarget = null;

        if (transitioner.Transitioning || !CanNavigate())
        {
            SetInteractibleTarget(null);
            return;
        }

        Transform camera = fader.transform;

        Debug.DrawRay(transform.position + Vector3.up * 0.5f, camera.forward * useDistance, Color.red, 2);
        var hittedObject = Physics.Raycast(camera.position, camera.forward, out objHitCast, useDistance, Game.Defines.layers.interactors);
        var hitWall = Physics.Raycast(camera.position, camera.forward, out wallHitCast, useDistance, Game.Defines.layers.solidCollision);

        if (hittedObject || hitWall)
        {
            // A wall hit wins if the wall itself is Interactable; otherwise an object hit is used
            // only with no wall hit or a wall farther away than the object.
            if (hitWall)
            {
                interactableNormal = wallHitCast.normal;
                interactableTarget = wallHitCast.collider.GetComponent<Interactable>();
            }

            if (interactableTarget == null)
                if (hittedObject)
                {
                    if (hitWall == false || wallHitCast.distance > objHitCast.distance)
                    {
                        interactableNormal = objHitCast.normal;
                        interactableTarget = objHitCast.collider.GetComponent<Interactable>();
                    }
                }
        }

        SetInteractibleTarget(interactableTarget);
    }

    public void OnInteract(InputAction.CallbackContext context)
    {
        if (inputLocked)
            return;

        if (!context.performed)
            return;

        if (transitioner.Transitioning)
            return;

        if (paper.Shown)
        {
            HidePaper();
            return;
        }

        // The stored normal is flipped so Use gets the direction pointing into the target.
        if (interactableTarget)
        {
            interactableTarget.Use(this, inventory, interactableNormal * -1);

            return;
        }
        // With nothing to use, a short ray at chest height plays an invalid-use sound if a solid
        // surface is within reach.
        RaycastHit obj;
        //Nothing to interact; making a little bit of noise
        bool hit = Physics.Raycast(transform.position + Vector3.up * 0.5f, transform.forward, out obj, useDistance, Game.Defines.layers.solidCollision);
        if (hit)
            SoundPlayer.PlaySound(audioSource, Game.Sounds.invalidUse);
    }

    internal void SetLookAxis(Vector3 euler)
    {
        transform.localRotation = Quaternion.Euler(euler);
        // Rotation and its target are both reset so smoothing does not swing back toward the old
        // look direction.
        targetRotation = euler;
        rotation = euler;
    }

    public void OnRun(InputAction.CallbackContext context)
    {
        runKeyHeld = context.ReadValueAsButton();
    }


    public void OnSpellKey(InputAction.CallbackContext context)
    {
        bool wasPressed = spellKeyHeld;
        spellKeyHeld = context.ReadValueAsButton();

        // The HUD is told only on a change of state, not on every callback.
        if (wasPressed != spellKeyHeld)
        {
            Hud.SetSpellKeyHeld(spellKeyHeld);
        }
    }

    public override void OnRotationSet(Vector3 eulerAngles)
    {
        // The euler argument is ignored; angles come from the transform, and the fader pitch is
        // zeroed.
        rotation = transform.eulerAngles;
        targetRotation = rotation;

        transform.eulerAngles = rotation;
        fader.transform.localEulerAngles = Vector3.zero;
    }

    public override void OnTransitioned()
    {
        weapons.ResetCurrent();
    }

    public override bool CanBeDamaged()
    {
        // Damage is refused under god mode, during a fader transition, and while blinking.
        if (Cheats.godMode)
            return false;

        if (fader.Fading)
            return false;

        if (blinking)
            return false;

        return true;
    }

    /// <summary>
    /// Static, so it outlives this component between levels; null means nothing to restore, and
    /// lastScore totals score across saved levels.
    /// </summary>
    static Inventory persistantInventory = new Inventory();
    public static uint lastScore = 0;
    public static void ClearPersistantInventory()
    {
        if (persistantInventory != null)
            persistantInventory = null;

        lastScore = 0;
    }

    public void SaveInventory()
    {

        if (persistantInventory == null)
            persistantInventory = new Inventory();

        // Each save adds this level's whole score to the running total, so saving twice in one
        // level counts it twice.
        lastScore += score;

        persistantInventory.FromInventory(inventory);
    }

    public void LoadInventory()
    {
        if (persistantInventory == null)
        {
            return;
        }
        inventory.FromInventory(persistantInventory);
    }

    internal void SetChunkRadarSize(float size)
    {
        // Scanner radius is the view distance plus 2, e.g. 20 gives 22.
        if (chunkScanner)
            chunkScanner.radius = size + 2;
    }

    protected override void OnGroundTypeSet()
    {
        if (groundType == GroundType.normal)
        {
            stepAudioSource.volume = 0.01f;
        }
        else if (groundType == GroundType.water)
        {
            stepAudioSource.volume = 0.1f;
        }

        // A footstep already playing switches its clip to the new surface.
        if (stepAudioSource.isPlaying)
        {
            if (groundType == GroundType.normal)
            {
                stepAudioSource.clip = SoundPlayer.SoundBank.stepSounds[UnityEngine.Random.Range(0, SoundPlayer.SoundBank.stepSounds.Length)];
            }
            else if (groundType == GroundType.water)
            {
                stepAudioSource.clip = SoundPlayer.SoundBank.stepWaterSounds[UnityEngine.Random.Range(0, SoundPlayer.SoundBank.stepWaterSounds.Length)];
            }
        }
    }

    public string Save_GetSaveString()
    {
        // Record layout is pose:pitch:yaw:roll, then the inventory string, then
        // weaponType:consumableType, then health:armor:bonusCount, joined by '='. Angles are
        // truncated to whole degrees.
        string s = SaveGame.TransformToSave(transform, true);
        s += ":" + ((int)fader.transform.localRotation.eulerAngles.x).ToString();
        s += ":" + ((int)transform.localRotation.eulerAngles.y).ToString();
        s += ":" + ((int)transform.localRotation.eulerAngles.z).ToString();
        s += "=";
        s += inventory.Save_GetSaveString();
        s += "=" + ((int)ActiveWeapon.info.type).ToString() + ":" + ((int)selectedConsumable).ToString();
        s += "=" + data.currentHealth + ":" + data.currentArmor + ":" + Level.BonusLootCollected;
        return s;
    }

    public void Load_FromString(string value)
    {
        var line = value.Split("=");
        // The first record field, angle parts included, is passed whole to the transform loader.
        SaveGame.TransformFromSave(transform, line[0]);

        targetRotation = transform.localRotation.eulerAngles;
        rotation = targetRotation;

        // The teleport runs with the controller disabled so the CharacterController does not
        // override the new position.
        MovePlayer(transform.position);

        var euler = transform.localRotation.eulerAngles;

        // The loaded rotation is split: the body keeps yaw and roll with pitch zeroed, the fader
        // camera keeps pitch and roll with yaw zeroed.
        var _X = euler;
        var _Y = euler;

        _X.x = 0;
        _Y.y = 0;

        transform.localRotation = Quaternion.Euler(_X);
        fader.transform.localRotation = Quaternion.Euler(_Y);

        euler = transform.eulerAngles;
        targetRotation = euler;
        inventory.Save_Load(line[1]);

        var split = line[2].Split(":");
        // The consumable at index 1 is restored before the weapon at index 0, which switches with
        // the second argument true.
        SelectConsumable((ConsumableType)int.Parse(split[1]), false);
        weapons.SwitchWeapon((WeaponType)int.Parse(split[0]), true);

        var split2 = line[3].Split(":");

        data.currentHealth = int.Parse(split2[0]);
        data.currentArmor = int.Parse(split2[1]);

        Level.SetLootFoundAmount(int.Parse(split2[2]));

        // Health and armor are written directly and the HUD is refreshed through the heal and
        // armor callbacks.
        OnArmored();
        OnHealed();

        // Key indicators are rebuilt from the first six key counts, indexed by KeyType.
        for (int i = 0; i < 6; i++)
        {
            hud.ShowKey(inventory.keys[i] > 0, (KeyType)i);
        }

        if (inventory.DivinePowerFull)
        {
            Hud.ShowDivineMeter(true);
            Hud.RefreshDivineMeter();
        }
    }

    internal void MovePlayer(Vector3 pos)
    {
        EnableController(false);
        transform.position = pos;
        EnableController(true);
    }

    public void ShowTeleportFx()
    {
        teleportFx.gameObject.SetActive(true);
    }

    public void OnSpell1(InputAction.CallbackContext context)
    {
        if (!context.ReadValueAsButton())
            return;

        OnSpellUse(0);
    }

    public void OnSpell2(InputAction.CallbackContext context)
    {
        if (!context.ReadValueAsButton())
            return;

        OnSpellUse(1);
    }

    public void OnSpell3(InputAction.CallbackContext context)
    {
        if (!context.ReadValueAsButton())
            return;

        OnSpellUse(2);
    }

    public void OnSpell4(InputAction.CallbackContext context)
    {
        if (!context.ReadValueAsButton())
            return;

        OnSpellUse(3);
    }

    /// <summary>
    /// Nothing happens while the developer console is visible, the slot is empty, or the spell is
    /// not ready or available.
    /// </summary>
    void OnSpellUse(int spellIdx)
    {
        if (DeveloperConsoleBehaviour.Visible)
            return;

        if (spells[spellIdx] == null)
            return;
        if (spells[spellIdx].SpellInfo == null)
            return;

        if (!spells[spellIdx].Ready)
            return;

        if (!spells[spellIdx].Available)
            return;

        switch (spells[spellIdx].SpellInfo.type)
        {
            // An unhandled spell type returns before OnUse, so no charge is spent; each handled
            // type triggers the matching consumable effect.
            default:
                return;

            case SpellInfo.Type.HellFire:
                consumableInterface.Consume(ConsumableType.scrollHellfire);
                break;

            case SpellInfo.Type.Repulsion:
                consumableInterface.Consume(ConsumableType.repulsion);
                break;

            case SpellInfo.Type.HolyNova:
                consumableInterface.Consume(ConsumableType.scrollHolyNova);
                break;

            case SpellInfo.Type.WizzardsWrath:
                consumableInterface.Consume(ConsumableType.weaponPower);
                break;
        }

        spells[spellIdx].OnUse();
    }

    protected override void OnEnableSystems(bool enable)
    {
        creatureSolidCollider.enabled = enable;
        controller.enabled = enable;
    }

    public bool HasSpell(int idx)
    {
        return spells[idx] != null && spells[idx].Available;
    }

    public void LearnSpell(int idx)
    {
        // Enabling and showing only happen for a populated slot, but achievements are still
        // checked in studio levels.
        if (spells[idx] != null)
        {
            spells[idx].Enable(true);
            Hud.ShowSpell(idx, true);
        }

        if (LiveData.CurrentGameType == GameType.studioLevel)
        {
            // One available spell grants the first achievement and four grant the second; each
            // call repeats the check.
            int c = 0;
            foreach (var item in spells)
            {
                if (item != null && item.Available)
                    c++;
            }

            if (c >= 1)
                Achievements.Achieve("spellcaster");

            if (c >= 4)
                Achievements.Achieve("wizard");
        }
    }
    public void LearnAllSpells()
    {
        for (int i = 0; i < spells.Length; i++)
            LearnSpell(i);
    }
    bool blinking = false;

    List<Creature> blinkRushedEnemies = new List<Creature>();
    float blinkTimer = 0;
    Vector3 blinkTargetPosition;
    Vector3 blinkStartPositition;
    bool stickedToTransform;

    /// <summary>
    /// Requires an enabled controller. Spheres of radius 0.15 are cast 3 units ahead from just
    /// above the feet; enemies (tagged directly or through their parent) are queued for rush
    /// damage, and other hits limit the distance.
    /// </summary>
    public void Blink()
    {
        if (!controller.enabled)
            return;

        Vector3 direction = Level.Player1.transform.forward;
        RaycastHit[] hits = Physics.SphereCastAll(Level.Player1.transform.position + Vector3.up * 0.17f, 0.15f, direction, 3, (int)Game.Defines.layers.pathfindingSolid);

        blinkRushedEnemies.Clear();

        List<Vector3> all = new List<Vector3>();
        creatureCollider.enabled = false;
        creatureSolidCollider.enabled = false;
        foreach (var hit in hits)
        {
            var obj = hit.collider;
            if (obj.tag == "Enemy" || (obj.transform.parent != null && obj.transform.parent.tag == "Enemy"))
            {
                var creature = obj.GetComponent<Creature>();

                if (creature == null && obj.transform.parent && obj.transform.parent.tag == "Enemy")
                {
                    creature = obj.transform.parent.GetComponent<Creature>();
                }

                if (creature)
                {
                    blinkRushedEnemies.Add(creature);
                }
            }
            else
            {
                // Each obstacle point is pulled back 0.35 units toward the player, so a wall 2
                // units away stops the dash near 1.65.
                all.Add(hit.point - (direction * 0.35f));
            }
        }
        Vector3 target = transform.position + direction * 3;

        for (int i = 0; i < all.Count; i++)
        {
            // Keeps the shortest distance to any obstacle point, capped at the full 3 units, and
            // applies it along the facing direction.
            var magnitude = (transform.position - target).magnitude;
            var magnitude2 = (all[i] - transform.position).magnitude;
            if (magnitude2 < magnitude)
            {
                target = transform.position + direction * magnitude2;
            }
        }
        blinking = true;
        EnableController(false);
        blinkStartPositition = transform.position;
        blinkTargetPosition = target;
        // The target keeps the start height, so the dash is always horizontal.
        blinkTargetPosition.y = blinkStartPositition.y;
        blinkTimer = 0;

        Level.Player1.fader.Blink(Color.white, false);
    }

    public ObjectScanner EnemyScanner { get { return enemyScanner; } }
    /// <summary>
    /// Parenting to a transform turns the controller off and sets the flag that keeps
    /// EnableController from turning it back on; passing null restores both.
    /// </summary>
    public void StickToTransform(Transform trans)
    {
        Level.Player1.transform.SetParent(trans);
        Level.Player1.controller.enabled = trans == null;
        stickedToTransform = trans != null;
    }
}
