/*
 * Makes an icon that opens a URL on click. On hover it tints the icon, plays a sound and blink
 * animation, and shows a shared label with the tooltip, aligned horizontally under the icon. Exit
 * restores the colour cached in Start and hides the label.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class LinkButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private TextMeshProUGUI label;
    [SerializeField] private string tooltip;
    [SerializeField] private Color mouseOverIconColor;
    [SerializeField] private AudioClip clickSound;
    [SerializeField] private AudioClip hoverSound;
    [SerializeField] private string url;

    private bool mouseIn;
    private Color colorDefault;
    private Image icon;

    void Start()
    {
        icon = GetComponent<Image>();
        colorDefault = icon.color;
    }

    void Update()
    {
        
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        SoundPlayer.PlaySound(clickSound);
        Application.OpenURL(url);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        TransformAnimator.PlayBlinkAnimation(transform, 7f, 0.15f);
        mouseIn = true;
        icon.color = mouseOverIconColor;
        SoundPlayer.PlaySound(hoverSound);
        label.gameObject.SetActive(true);
        label.text = "• " + tooltip + " •";
        // Only x is moved to the icon's position; the label keeps its own height.
        Vector3 pos = label.transform.position;
        pos.x = transform.position.x;
        label.transform.position = pos;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        mouseIn = false;
        icon.color = colorDefault;
        label.gameObject.SetActive(false);
    }
}
