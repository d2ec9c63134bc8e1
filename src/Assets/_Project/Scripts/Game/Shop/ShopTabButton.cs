/*
 * Marks a shop tab as active, with the image's default material and a white tint, or inactive,
 * with the grayscale material and the deselected tint; selecting also blinks the icon.
 */
using UnityEngine;
using UI = UnityEngine.UI;

public class ShopTabButton : MonoBehaviour
{
    [SerializeField] Material matGrayscale;
    [SerializeField] Color deselectedColor;
    [SerializeField] UI.Image icon;

    public void Select(bool playAnimation)
    {
        _Select(true);
        TransformAnimator.PlayBlinkAnimation(icon.transform, 7, 0.1f);
    }

    public void Deselect()
    {
        _Select(false);
    }

    void _Select(bool select)
    {
        // A null material makes the Image fall back to its default UI material.
        icon.material = select ? null : matGrayscale;
        icon.color = select ? Color.white : deselectedColor;
    }
}
