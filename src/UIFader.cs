/*
 * Makes the alpha of a label and/or canvas group pulse. A timer runs from 0 to 1 at fadeSpeed
 * cycles per second, wraps back to 0, and goes through GameUtil.FloatValueEvaluate to pick a value
 * inside fadeRange.
 */
using TMPro;
using UnityEngine;

public class UIFader : MonoBehaviour
{
    [SerializeField]
    private float fadeSpeed = 2f;

    [SerializeField]
    private RangeFloat fadeRange = new(0f, 1f);

    [SerializeField]
    private TextMeshProUGUI label;

    [SerializeField]
    private CanvasGroup canvasGroup;

    public enum UpdateType { scaledTime, unscaledTime }
    /// <summary>
    /// Unscaled time is the default, so the fade keeps running when Time.timeScale is 0.
    /// </summary>
    [SerializeField]
    private UpdateType updateType = UpdateType.unscaledTime;

    /// <summary>
    /// Starts halfway through a cycle. With fadeSpeed 2, one full cycle takes 0.5 seconds.
    /// </summary>
    private float time = 0.5f;

    void Update()
    {
        time += (updateType == UpdateType.scaledTime ? Time.deltaTime : Time.unscaledDeltaTime) * fadeSpeed;

        if (time > 1f)
            time = 0f;

        float range = fadeRange.min + fadeRange.Range * GameUtil.FloatValueEvaluate(time);
        
        if (label)
            label.alpha = range;

        if (canvasGroup)
            canvasGroup.alpha = range;
    }
}
