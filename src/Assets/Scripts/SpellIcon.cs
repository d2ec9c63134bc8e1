/*
 * Drives one spell slot's UI: its sprite, a charge count label, a charge bar that eases toward a
 * target each frame, a cooldown overlay that reuses the icon sprite, and a key label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpellIcon : MonoBehaviour
{
    [SerializeField] private Image icon;
    [SerializeField] private Image gamepadIcon;
    [SerializeField] private Image chargeFill;
    [SerializeField] private Image cooldown;
    [SerializeField] private TextMeshProUGUI labelKey;
    [SerializeField] private TextMeshProUGUI labelCharges;

    private static Color colorDim = new Color(0.65f, 0.65f, 0.65f, 1);
    private static readonly Color colorFade = new(1f, 1f, 1f, 0.4f);
    private float targetFill;
    public void Setup(Sprite iconSprite, float startingChargeFill, int charges)
    {
        icon.sprite = iconSprite;
        cooldown.sprite = icon.sprite;
        // This passes instant as false, so the bar eases in from whatever fillAmount the image
        // already had.
        SetChargeFill(startingChargeFill, false);
        labelCharges.text = charges.ToString();
        targetFill = startingChargeFill;
    }

    internal void OnCharged()
    {
        TransformAnimator.PlayBlinkAnimation(icon.transform, 7, 0.15f);
        SoundPlayer.PlaySound(Game.Sounds.spellReplenish, 1f);
    }

    internal void OnCooldown()
    {
        TransformAnimator.PlayBlinkAnimation(icon.transform, 7, 0.15f);
        SoundPlayer.PlaySound(Game.Sounds.spellReplenish, 1f);
    }

    public void SetCharges(int charges, bool maxCharges)
    {
        labelCharges.text = charges.ToString();
        // The count switches to the warning color once it reaches zero.
        labelCharges.color = charges > 0 ? Color.white : Game.Defines.colorLabelWarning;
    }

    internal void OnUse()
    {
        icon.material = Game.Defines.materialGrayscale;
    }

    internal void SetChargeFill(float value, bool instant = false)
    {
        targetFill = value;
        // Instant updates snap the bar at once; the others are left for Update to ease in.
        if (instant) UpdateChargeFill(value);
    }
    internal void SetCooldown(float value, bool instant = false)
    {
        cooldown.fillAmount = value;
    }

    private void UpdateChargeFill(float value)
    {
        chargeFill.fillAmount = value;
    }
    void Update()
    {
        if (chargeFill.fillAmount != targetFill)
        {
            // Each frame closes a share of the remaining gap equal to five times the frame time,
            // so the bar moves fast at first and then slows as it nears the target.
            chargeFill.fillAmount = Mathf.Lerp(chargeFill.fillAmount, targetFill, Time.deltaTime * 5);
        }
    }

    internal void SetKey(string v)
    {
        // Shows the key name in brackets, so "Q" becomes "[Q]".
        labelKey.text = $"[{v}]";
    }
    internal void OnSpellKeyHeld(bool set)
    {
        // The gamepad icon is optional; while the key is not held it is drawn at 40% opacity.
        if (gamepadIcon)
            gamepadIcon.color = set ? Color.white : colorFade;
    }
}
