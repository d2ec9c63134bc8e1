/*
 * Drives weapon switching and the quick mace and grenade actions. SwitchWeapon queues the target
 * in nextWeapon and plays the switch animation. Event_OnWeaponSwitch then does the actual swap of
 * active objects and UI, and Event_OnWeaponSwitchEnd clears the switching flag. A quick action
 * remembers the current weapon, switches with sped-up animators and fires on the swap. On
 * Event_OnAttackEnd it switches back, moving stage from changingWeapon to execution to
 * changingWeaponLast. Update starts a queued switch once the player can switch and isn't holding
 * fire.
 */
using UnityEngine;

public class WeaponsInterface : MonoBehaviour
{
    private enum QuickActionType { none = -1, mace, grenade }
    /// <summary>
    /// Tracks quick-action progress: changingWeapon until the swap, execution while attacking,
    /// changingWeaponLast while returning to the previous weapon.
    /// </summary>
    private enum Stage { none = -1, changingWeapon, execution, changingWeaponLast }

    [Header("Links")]
    [SerializeField]
    private Animator weaponsAnimator = null;
    [SerializeField]
    private PlayerController player = null;

    [Header("Weapons")]
    public WeaponMace weaponMace = null;
    public Weapon weaponFireRings = null;
    public Weapon weaponSpellCannon = null;
    public Weapon weaponIceStaff = null;
    public Weapon weaponPyroblast = null;
    public WeaponMagicOrb weaponMagicOrb = null;
    public Weapon weaponCrossbow = null;
    public Weapon weaponGrimoire = null;
    public Weapon weaponStormGauntlets = null;

    private Weapon activeWeapon = null;
    public Weapon ActiveWeapon { get { return activeWeapon; } }

    private Weapon nextWeapon = null;
    private Weapon nextWeaponBuffer = null;

    private bool switchingWeapons = false;
    public bool SwitchingWeapons { get { return switchingWeapons; } }

    /// <summary>
    /// The weapon to return to when a quick action's attack ends.
    /// </summary>
    private Weapon previousWeapon = null;

    private bool weaponsShown = false;
    /// <summary>
    /// True only while weapons are visible and a switch animation is running.
    /// </summary>
    public bool AnimationPlaying { get { return weaponsShown && SwitchingWeapons; } }

    private QuickActionType actionType = QuickActionType.none;

    private Stage stage = Stage.none;

    public bool NextWeaponQueued { get { return nextWeapon != null; } }

    /// <summary>
    /// Sets the mace animator to 1.4 and the switch animator to 1.2. Event_OnWeaponSwitchEnd sets
    /// all of them back to 1 when the return switch finishes.
    /// </summary>
    public void QuickAction_Mace ()
    {
        previousWeapon = activeWeapon;
        
        actionType = QuickActionType.mace;
        SetStage(Stage.changingWeapon);

        SwitchWeapon(weaponMace);
        weaponMace.WeaponAnimator.speed = 1.4f;

        weaponsAnimator.speed = 1.2f;
    }

    /// <summary>
    /// Follows the same sequence as the mace action but with the magic orb, which always fires on
    /// the swap.
    /// </summary>
    public void QuickAction_Grenade ()
    {
        previousWeapon = activeWeapon;

        actionType = QuickActionType.grenade;
        SetStage(Stage.changingWeapon);

        SwitchWeapon(weaponMagicOrb);
        weaponMagicOrb.WeaponAnimator.speed = 1.4f;

        weaponsAnimator.speed = 1.2f;
    }

    /// <summary>
    /// Returns null for any type with no field here.
    /// </summary>
    public Weapon GetWeapon (WeaponType type)
    {
        if(type == WeaponType.mace) return weaponMace;
        if(type == WeaponType.fireRings) return weaponFireRings;
        if(type == WeaponType.spellStriker) return weaponSpellCannon;
        if(type == WeaponType.iceStaff) return weaponIceStaff;
        if(type == WeaponType.pyroblast) return weaponPyroblast;
        if(type == WeaponType.magicOrb) return weaponMagicOrb;
        if(type == WeaponType.crossbow) return weaponCrossbow;
        if(type == WeaponType.grimoire) return weaponGrimoire;
        if(type == WeaponType.stormGauntlets) return weaponStormGauntlets;

        return null;
    }
    
    /// <summary>
    /// Goes through the type overload, so a queued weapon still has to pass the enabled, inventory
    /// and already-active checks.
    /// </summary>
    public void SwitchToNextWeapon ()
    {
        if(nextWeapon == null) return;

        if(activeWeapon) activeWeapon.StopFiring();

        SwitchWeapon(nextWeapon.info.type);
    }

    private bool weaponsEnabled = true;

    /// <summary>
    /// The guarded entry point. It does nothing when weapons are disabled, when the inventory lacks
    /// the type, when the type maps to no weapon, or when that weapon is already active. Before
    /// switching, it clears the cooldown of the outgoing weapon.
    /// </summary>
    public void SwitchWeapon (WeaponType type, bool instant = false)
    {
        if(!weaponsEnabled) return;

        Weapon weapon = null;

        if(!player.Inventory.HasWeapon(type)) return;

        weapon = GetWeapon(type);

        if(weapon == null) return;

        if(weapon == activeWeapon) return;

        if(activeWeapon != null)
        {
            activeWeapon.ClearWeaponCooldown();
        }

        SwitchWeapon(weapon, instant);
    }

    /// <summary>
    /// The unguarded entry point, used by quick actions and Update; it checks neither
    /// weaponsEnabled nor the inventory. It only sets nextWeapon. activeWeapon changes in
    /// Event_OnWeaponSwitch, which instant switches call right away.
    /// </summary>
    public void SwitchWeapon (Weapon weapon, bool instant = false)
    {
        if(activeWeapon) activeWeapon.OnSwitchOff();
        weapon.OnWeaponSwitch();

        nextWeapon = weapon;

        // Instant
        if(instant)
        {
            Event_OnWeaponSwitch();
            return;
        }

        // Animated
        weaponsAnimator.Play("weapon-switch");
        switchingWeapons = true;

        // A weapon's own switch sound takes priority over the shared one.
        if(weapon.info.switchWeaponSound != null)
        {
            SoundPlayer.PlaySound(weapon.info.switchWeaponSound, Random.Range(0.95f, 1.05f), 0.8f, SoundPlayer.SoundChannelType.ui);
        }
        else
        {
            SoundPlayer.PlaySound(Game.Sounds.weaponSwitch, Random.Range(0.95f, 1.05f), 0.8f, SoundPlayer.SoundChannelType.ui);
        }
    }

    /// <summary>
    /// Unlike ShowWeapons, ignores weaponsEnabled. An instant show starts the clip at normalized
    /// time 0.99, its end, and marks weapons shown at once.
    /// </summary>
    public void ForceShowWeapons (bool instant = false)
    {
        if(weaponsAnimator) weaponsAnimator.Play("weapon-show", -1, instant ? .99f : 0f);

        if(instant) OnWeaponShown();

        weaponsShown = true;
    }

    public void ShowWeapons (bool show, bool instant = false)
    {
        if(show && !weaponsEnabled) return;

        if(show)
        {
            if(weaponsAnimator) weaponsAnimator.Play("weapon-show", -1, instant ? .99f : 0f);

            if(instant) OnWeaponShown();
        }
        else
        {
            if(weaponsAnimator) weaponsAnimator.Play("weapon-hide", -1, instant ? .99f : 0f);
        }

        weaponsShown = show;
    }

    internal void DisableWeapons()
    {
        weaponsEnabled = false;
    }

    public void OnWeaponShown ()
    {
        weaponsShown = true;
    }

    /// <summary>
    /// When arriving from another level, hides the mace and instantly re-equips the weapon held
    /// before. Otherwise it equips the mace only if nothing is active yet.
    /// </summary>
    internal void InitOnLevelStart ()
    {
        if(LiveData.travelingFromPreviousLevel)
        {
            weaponMace.gameObject.SetActive(false);

            SwitchWeapon(LiveData.selectedWeaponOnPreviousLevel, true);
            activeWeapon.gameObject.SetActive(true);

            activeWeapon.UpdateUi(player.Inventory);
        }
        else
        {
            // First time equip
            if(activeWeapon == null)
            {
                activeWeapon = weaponMace;
                activeWeapon.gameObject.SetActive(true);
                activeWeapon.UpdateUi(player.Inventory);
            }
        }
    }

    /// <summary>
    /// Completes a switch: hides the old weapon, makes nextWeapon active and clears the queue.
    /// During a quick action's first switch, it moves to execution and fires. The orb always fires.
    /// The mace fires unless its key is held while a secondary attack is available.
    /// </summary>
    public void Event_OnWeaponSwitch ()
    {
        if(activeWeapon) activeWeapon.gameObject.SetActive(false);
        
        activeWeapon = nextWeapon;
        activeWeapon.gameObject.SetActive(true);
        nextWeapon = null;
        activeWeapon.UpdateUi(player.Inventory);

        if(stage == Stage.changingWeapon)
        {
            if(actionType == QuickActionType.mace)
            {
                SetStage(Stage.execution);

                if(player.QuickActionMaceKeyHeld == false || activeWeapon.SecondaryAvailable == false)
                {
                    activeWeapon.Fire(player.Inventory, player);
                }
            }

            if(actionType == QuickActionType.grenade)
            {
                SetStage(Stage.execution);

                activeWeapon.Fire(player.Inventory, player);
            }
        }
    }

    /// <summary>
    /// Speeds are restored only when the return switch ends (changingWeaponLast), so they stay
    /// raised through the attack.
    /// </summary>
    public void Event_OnWeaponSwitchEnd ()
    {
        switchingWeapons = false;

        if(actionType != QuickActionType.none && stage == Stage.changingWeaponLast)
        {
            weaponMace.WeaponAnimator.speed = 1f;
            weaponMagicOrb.WeaponAnimator.speed = 1f;
            weaponsAnimator.speed = 1f;

            actionType = QuickActionType.none;
        }
    }

    /// <summary>
    /// Ends a quick attack by switching back to the remembered weapon. For the grenade, it first
    /// tells the orb that its throw has ended.
    /// </summary>
    public void Event_OnAttackEnd ()
    {
        if(actionType == QuickActionType.mace || actionType == QuickActionType.grenade)
        {
            SetStage(Stage.changingWeaponLast);

            if(actionType == QuickActionType.grenade)
            {
                weaponMagicOrb.AnimationEvent_OnThrowEnd();
            }

            SwitchWeapon(previousWeapon);
        }
    }

    internal void ResetCurrent ()
    {
        switchingWeapons = false;
        ActiveWeapon.StopFiring();
    }

    /// <summary>
    /// Each stage change is logged together with the current action type.
    /// </summary>
    private void SetStage (Stage nextStage)
    {
        stage = nextStage;

        Debug.Log("[" + actionType.ToString() + "] - " + stage.ToString());
    }

    /// <summary>
    /// nextWeapon stays set until Event_OnWeaponSwitch clears it, so this condition is checked
    /// again every frame while a weapon is queued.
    /// </summary>
    private void Update ()
    {
        if(nextWeapon && player.CanSwitchWeapon() && !player.FireKeyHeld)
        {
            SwitchWeapon(nextWeapon);
        }
    }

    /// <summary>
    /// Queues a weapon for Update to switch to, unless it is already active; a type with no weapon
    /// clears the queue. The weapon also becomes previousWeapon, so a quick action ending
    /// afterwards returns to it.
    /// </summary>
    internal void BufferWeaponSwitch ( WeaponType switchWeapon )
    {
        if(activeWeapon && activeWeapon.info.type == switchWeapon)
        {
            return;
        }

        nextWeapon = GetWeapon(switchWeapon);
        previousWeapon = nextWeapon;
    }
}
