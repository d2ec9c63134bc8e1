/*
 * Base weapon that gates the subclass fire and secondary hooks behind two flags. Fire skips OnFire
 * while fireCooldown is set and sets the flag after a successful shot; subclasses or
 * ClearWeaponCooldown clear it. Secondary skips OnSecondary during cooldown or while secondaryUsed
 * is set, and subclasses reset that flag when their secondary ends. Each frame, Update tints the
 * weapon images by the player's ground shade plus extraBrightness, sets the animator haste and
 * calls OnUpdate.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class Weapon : MonoBehaviour
{
    [Header("Links")]
    [SerializeField] protected Transform ownerTransform;
    public WeaponInfo info;
    public WeaponInfo Info { get { return info; } private set { } }
    [SerializeField] private TextMeshProUGUI ammoLabel;
    [SerializeField] private Image uiAmmoImage;
    public PlayerController player;
    protected bool fireCooldown;
    private bool _firing;
    public bool Firing { get {return _firing;} }
    protected float extraBrightness;
    [SerializeField] private Image[] visuals;
    protected bool secondaryUsed;
    /// <summary>
    /// Set once in Start. It is true when there is no secondary shop item; otherwise it is true
    /// when the upgrade is owned, in time run mode, or outside studio levels.
    /// </summary>
    private bool secondaryAvailable;

    public virtual Animator WeaponAnimator { get { return null; } }
    public bool Cooldown { get { return fireCooldown; } }
    public bool SecondaryUsed { get { return secondaryUsed; } }
    public bool SecondaryAvailable { get { return secondaryAvailable; } }

    protected virtual void OnStart()
    {
        //By default
    }

    private void Start()
    {
        if (info.shopItemSecondaryAttack == null)
        {
            secondaryAvailable = true;
        }
        else
        {
            secondaryAvailable = ProfileManager.GameProgress.HasUpgrade(info.shopItemSecondaryAttack.uid) || LiveData.TimeRunMode || LiveData.CurrentGameType != GameType.studioLevel;
        }

        OnStart();
    }

    public int GetAmmo(Inventory inventory)
    {
        return inventory.GetAmmo(info.ammoType);
    }

    /// <summary>
    /// Returns false only when the secondary is unavailable or OnSecondary fails. When a passive,
    /// the cooldown or an earlier use blocks it, it reports true without acting.
    /// </summary>
    public bool Secondary(Inventory inventory, Creature creature)
    {
        if (!secondaryAvailable)
            return false;

        if (OnSecondaryPassive())
            return true;

        if (fireCooldown)
            return true;

        if (secondaryUsed)
            return true;

        // Storing the result blocks repeat triggers until a subclass clears secondaryUsed.
        secondaryUsed = OnSecondary(inventory, creature);
        return secondaryUsed;
    }

    /// <summary>
    /// During cooldown this reports true without calling OnFire. A failed OnFire clears Firing.
    /// </summary>
    public bool Fire(Inventory inventory, Creature creature)
    {
        if (fireCooldown)
            return true;

        bool result = OnFire(inventory, creature);
        if (result)
        {
            fireCooldown = true;
            _firing = true;
            return result;
        }

        _firing = false;
        return result;
    }

    public void StopFiring()
    {
        OnStopFiring();
        _firing = false;
    }

    public virtual void OnStopFiring()
    {

    }

    protected virtual void ResetToIdle()
    {
        //Default
    }

    public virtual bool OnFire(Inventory inventory, Creature creature) { return false; }
    public virtual bool OnSecondary(Inventory inventory, Creature creature) { return false; }
    public virtual bool OnSecondaryPassive() { return false; }
    public virtual bool HasSecondary { get { return false; } }

    public void ForceUpadte()
    {
        Update();
    }

    private void Update()
    {
        // Example: a ground shade of 0.6 plus extraBrightness of 1 clamps to 1, full white. The
        // clamp also keeps a decayed, negative extraBrightness from going below black.
        float brightNess = Mathf.Clamp(Level.GetPlayer(0).GroundShadeValue + extraBrightness, 0f, 1f);
        Color col = Color.white * brightNess;
        foreach (var v in visuals)
        {
            // Multiplying Color.white scales alpha too, so alpha is set back to 1 to keep the
            // images opaque.
            col.a = 1;
            v.color = col;
        }

        if (WeaponAnimator)
        {
            WeaponAnimator.SetFloat("haste", player.consumableInterface.Spellhasten ? ConsumableInterface.SpellHastenValue : 1);
        }

        OnUpdate();
    }

    protected virtual void OnUpdate()
    {
    }

    public void UpdateAmmoLabel(Inventory inventory)
    {
        int ammo = GetAmmo(inventory);
        // Weapons without an ammo type pass -1.
        player.hud.SetAmmoValue(info.ammoType == AmmoType.none ? -1 : ammo, false);
    }

    public void UpdateUi(Inventory inventory)
    {
        UpdateAmmoLabel(inventory);

        // The mace shows its alternate icon while any raw mana is held.
        if (info.type == WeaponType.mace)
        {
            if (inventory.GetAmmo(AmmoType.rawMana) > 0)
            {
                uiAmmoImage.sprite = info.ammoIconAlt;
            }
            else
            {
                uiAmmoImage.sprite = info.ammoIcon;
            }
        }
        else if (info.ammoIcon != null)
        {
            uiAmmoImage.sprite = info.ammoIcon;
        }
    }

    public virtual void OnSwitchOff()
    {

    }

    public virtual void UpdateInactive()
    {

    }

    public virtual void OnWeaponSwitch()
    {

    }

    public void ClearWeaponCooldown()
    {
        fireCooldown = false;
    }

    internal bool HasAmmo(Inventory inventory)
    {
        if (info.type == WeaponType.mace)
        {
            return true;
        }

        return GetAmmo(inventory) > 0;
    }

    public virtual void ShowNoAmmoMessage()
    {
        
    }
}
