/*
 * Tracks one spell's charges, its recharge countdown and a post-cast cooldown, and pushes each
 * change to a SpellIcon. Setup must run first, because it stores the icon and the recharge range
 * that every later call uses.
 */
using UnityEngine;

public class SpellData
{
    private SpellInfo spellInfo;
    private int maxCharges = 1;
    private SpellIcon icon;
    private float chargeFill;
    private float chargeFillRange = 1;
    private float cooldown = 1;
    private int charges;
    private bool available;
    public bool Available => available;

    public SpellInfo SpellInfo => spellInfo;
    public float ChargeFill => chargeFill;

    private bool Full => chargeFill <= 0;

    /// <summary>
    /// Casting needs at least one charge left and a cooldown that has finished.
    /// </summary>
    public bool Ready => charges > 0 && cooldown >= 1;
    public bool MaxCharges => charges >= maxCharges;

    public int Charges => charges;

    public void Enable(bool enable)
    {
        available = enable;
    }

    public void Setup(SpellInfo info, SpellIcon spellIcon, int startCharges, float currentChargeFill, int setMaxCharges = 1)
    {
        spellInfo = info;
        icon = spellIcon;
        chargeFill = currentChargeFill;
        chargeFillRange = info.replenishTarget;
        charges = startCharges;
        maxCharges = setMaxCharges;
        icon.Setup(info.sprite, chargeFill, charges);
    }

    public void OnUse()
    {
        charges--;
        // Using a spell restarts recharge from the full range, so any partial progress is dropped.
        SetChargeFill(chargeFillRange, true);
        icon.OnUse();
        icon.SetCharges(charges, MaxCharges);
        cooldown = 0;
    }

    private void SetChargeFill(float value, bool instant = false)
    {
        chargeFill = value;
        // chargeFill counts down, so the icon gets the finished fraction: with range 10 and
        // chargeFill 4 the icon shows 0.6.
        icon.SetChargeFill(1 - chargeFill / chargeFillRange, instant);
    }

    public void Update()
    {
        if (cooldown < 1)
        {
            // At 0.33 per second the cooldown takes about three seconds to go from 0 to 1.
            cooldown += Time.deltaTime * 0.33f;
            icon.SetCooldown(cooldown);
            if (cooldown >= 1)
            {
                cooldown = 1;
                icon.OnCooldown();
            }
        }
    }

    internal void Refill(float value)
    {
        if (chargeFill > 0)
        {
            SetChargeFill(chargeFill - value);
            if (chargeFill <= 0)
            {
                charges = Mathf.Min(maxCharges, charges + 1);
                // Overshoot is dropped: range 10, fill 3 and value 5 give one charge and a fresh
                // fill of 10. At the cap the fill stays 0, so Refill does nothing until the next
                // OnUse.
                if (charges < maxCharges)
                    SetChargeFill(chargeFillRange);
                else
                    SetChargeFill(0);

                icon.OnCharged();
            }

            icon.SetCharges(charges, MaxCharges);
        }
    }

    internal void SetCharge(int currentCharges, float val)
    {
        charges = currentCharges;
        icon.SetCharges(currentCharges, MaxCharges);
        SetChargeFill(val);
    }
}
