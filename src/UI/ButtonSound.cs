/*
 * Plays hover and click sounds with random pitch and volume on the general channel, but only when
 * PlayHover or PlayClick is called. A MainMenuButton on the same object that is not interactable
 * blocks both. The pointer handlers only repeat that check and play nothing themselves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonSound : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler
{
    [SerializeField]
    private RangeFloat volume = new (1f,1f);

    [SerializeField]
    private RangeFloat pitch = new (1f,1f);
    
    [SerializeField]
    private AudioClip click;
    
    [SerializeField]
    private AudioClip hover;

    /// <summary>
    /// Looked up in Start, so calls made before Start are not checked.
    /// </summary>
    private MainMenuButton button;
    
    void Start()
    {
        button = GetComponent<MainMenuButton>();
    }

    public void PlayHover()
    {
        if (button && button.interactible == false)
            return;

        SoundPlayer.PlaySound(hover, pitch.Random, volume.Random, SoundPlayer.SoundChannelType.general);
    }

    public void PlayClick()
    {
        if (button && button.interactible == false)
            return;

        SoundPlayer.PlaySound(click, pitch.Random, volume.Random, SoundPlayer.SoundChannelType.general);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (button)
            if (button.interactible == false)
                return;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (button)
            if (button.interactible == false)
                return;
    }
}
