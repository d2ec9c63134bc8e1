/*
 * Pauses the game to show a modal card with icon, title, description and detail for a pickup,
 * weapon, creature, spell or ultimate ability. The static Show overloads drop the request while
 * the developer console is visible and, for pickups, weapons and creatures, when there is no
 * tutorial description, then forward to the private Show, which also locks player input and starts
 * a fade-in. Init must run first to set the shared instance, and a fire-key press after
 * safetySkipTime dismisses the card, unpausing and unlocking input.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class TutorialScreen : MonoBehaviour {
    enum Type {
        Item = 0,
        Weapon = 1,
    }

    /// <summary>
    /// Seconds after showing during which fire presses are ignored and the continue prompt stays
    /// hidden.
    /// </summary>
    public float safetySkipTime = 0.5f;
    private static TutorialScreen instance;

    public CanvasGroup canvasGroup;
    public TextMeshProUGUI labelTitle;
    public TextMeshProUGUI labelDescription;
    public TextMeshProUGUI labelDetail;
    public TextMeshProUGUI continuePrompt;
    public Image icon;

    public AudioClip soundShow;
    public AudioClip soundDismiss;

    private float promptTimer = 0f;

    public void Init() {
        instance = this;
    }

    public static void Show(PickupInfo pickup) {
        if (DeveloperConsole.DeveloperConsoleBehaviour.Visible) return;
        if (String.IsNullOrEmpty(pickup.tutorialDescription)) return;

        instance.Show(pickup.tutorialIcon, pickup.DisplayName, pickup.tutorialDescription, pickup.tutorialDetail);
    }

    public static void Show(UltimateAbilityInfo ability) {
        if (DeveloperConsole.DeveloperConsoleBehaviour.Visible) return;
        instance.Show(ability.sprite, ability.displayName, ability.description, ability.descriptionDetail);
    }

    public static void Show(SpellInfo spell) {
        if (DeveloperConsole.DeveloperConsoleBehaviour.Visible) return;
        instance.Show(spell.tutorialIcon, spell.displayName, spell.description, "");
    }

    public static void Show(WeaponInfo weapon) {
        if (DeveloperConsole.DeveloperConsoleBehaviour.Visible) return;
        if (String.IsNullOrEmpty(weapon.tutorialDescription)) return;

        instance.Show(weapon.tutorialIcon, weapon.Name, weapon.tutorialDescription, weapon.tutorialDetail);
    }

    public static void Show(CreatureInfo creature) {
        if (DeveloperConsole.DeveloperConsoleBehaviour.Visible) return;
        if (String.IsNullOrEmpty(creature.tutorialDescription)) return;
        instance.Show(creature.tutorialIcon, creature.DisplayName, creature.tutorialDescription, creature.tutorialDetail);
    }

    private void Show(Sprite icon, string name, string desc, string detail) {
        Game.Pause(true);
        gameObject.SetActive(true);
        this.icon.sprite = icon;
        labelTitle.text = name;
        labelDescription.text = desc;
        labelDetail.text = detail;
        // Reset to zero so Update can fade the card in.
        canvasGroup.alpha = 0f;

        continuePrompt.gameObject.SetActive(false);
        promptTimer = 0f;
        
        SoundPlayer.PlaySound(soundShow, SoundPlayer.SoundChannelType.general, 1f);
        Level.Player1.LockInput(true);
    }


    private void Update() {
        // Unscaled time keeps the fade and the delay running while the game is paused; at 5 per
        // second the fade takes about 0.2 seconds.
        if (canvasGroup.alpha < 1f) canvasGroup.alpha += Time.unscaledDeltaTime * 5f;

        if (promptTimer < safetySkipTime) {
            promptTimer += Time.unscaledDeltaTime;

            if (promptTimer > safetySkipTime) {
                continuePrompt.gameObject.SetActive(true);
            }
        }
    }

    public void OnFireKeyPressed(InputAction.CallbackContext context) {
        // An inactive screen ignores the input, and only the performed phase of the action counts.
        if (!gameObject.activeSelf) return;
        if (!context.performed) return;
        if (promptTimer < safetySkipTime) return;
        
        SoundPlayer.PlaySound(soundDismiss, SoundPlayer.SoundChannelType.general, 1f);
        gameObject.SetActive(false);
        Game.Pause(false);
        Level.Player1.LockInput(false);
    }
}
