/*
 * One message row of the game log, stepping from visible through hiding to off. Setup shows the
 * text for the given seconds; then the canvas group fades out and the object deactivates, clearing
 * used and setting dirty, which GameLog reads to recycle the row.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameLogEntry : MonoBehaviour
{
    private enum State
    {
        visible, hiding, off
    }

    public TextMeshProUGUI label;
    public Color labelColor;

    public Image icon;
    public RawImage rawIcon;
    public CanvasGroup canvasGroup;

    private State state = State.off;
    private float timer;

    private Color color = Color.white;
    private Color colorWhite = Color.white;

    private float hideTimer;

    private Color startColor = Color.white;

    private bool used = false;
    private bool dirty = false;

    void Start()
    {
    }

    void Update()
    {
        if (state == State.visible)
        {
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                timer = 0;
                state = State.hiding;
                // hideTimer falls from 1 at 1.5 per second, so the fade takes about 0.67 s and
                // drives canvasGroup.alpha directly.
                hideTimer = 1f;
            }
        }

        if (state == State.hiding)
        {
            hideTimer -= Time.deltaTime * 1.5f;
            if (hideTimer < 0)
            {
                hideTimer = 0;
                state = State.off;
                // Update stops running once the object is inactive, so only Setup can start the
                // cycle again.
                gameObject.SetActive(false);
                used = false;
                dirty = true;
            }
            canvasGroup.alpha = hideTimer;
            label.color = color;
            if (icon)
                icon.color = colorWhite;
        }
    }

    public void Setup(Texture iconSprite, string text, float timeVisible)
    {
        timer = timeVisible;
        label.text = text;
        gameObject.SetActive(true);
        state = State.visible;
        color = labelColor;
        label.color = labelColor;
        used = true;
        dirty = false;
        canvasGroup.alpha = 1;
        if (rawIcon)
        {
            // The icon object is shown only when a texture was passed.
            rawIcon.gameObject.SetActive(iconSprite != null);
            rawIcon.texture = iconSprite;
        }
    }

    public bool IsUsed()
    {
        return used;
    }

    public bool Dirty()
    {
        return dirty;
    }
}
