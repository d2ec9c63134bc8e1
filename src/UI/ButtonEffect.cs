/*
 * Plays hover and click sounds for a UI button, with pitch and volume drawn at random from the
 * serialized ranges, and runs a blink animation on hover. Nothing plays when a MainMenuButton on
 * the same object is not interactable. When the assigned Unity Button is not interactable, hover
 * stays silent and a click plays the invalid-use sound instead.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonEffect : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler
{
    [SerializeField]
    private RangeFloat volume = new(1f, 1f);

    [SerializeField]
    private RangeFloat pitch = new(1f, 1f);

    [SerializeField]
    private AudioClip click;

    [SerializeField]
    private AudioClip hover;

    [SerializeField]
    private Material matGrayscale;

    [SerializeField]
    private Button uiButton;

    private MainMenuButton button;

    void Start()
    {
        button = GetComponent<MainMenuButton>();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // The invalid-use sound goes to the general channel, while normal clicks use the default
        // channel.
        if (uiButton && uiButton.interactable == false)
        {
            SoundPlayer.PlaySound(Game.Sounds.invalidUse, pitch.Random, volume.Random, SoundPlayer.SoundChannelType.general);
            return;
        }

        if (button && button.interactible == false)
            return;

        if (click)
            SoundPlayer.PlaySound(click, pitch.Random, volume.Random);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (uiButton && uiButton.interactable == false)
            return;

        if (button && button.interactible == false)
            return;

        if (hover)
            SoundPlayer.PlaySound(hover, pitch.Random, volume.Random);

        TransformAnimator.PlayBlinkAnimation(transform);
    }

    public void EnableInteraction(bool enable)
    {
        // A null material lets the image go back to its default material. Disabling swaps in the
        // grayscale one. uiButton must be assigned.
        uiButton.image.material = enable ? null : matGrayscale;
        uiButton.interactable = enable;
    }
}
