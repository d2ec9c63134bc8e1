/*
 * Drives a full-screen fade and blink post effect. Update moves a visibility value through a small
 * state machine, where In holds targetVisibility and Out holds 0, and writes it with color and
 * step into specMaterial, which OnRenderImage blits over the camera image. Fades and blinks use
 * unscaled time, so they keep running while the game is paused. A blink either animates a UI
 * vignette's alpha or briefly takes over visibility and color. Update also publishes the camera
 * position as the global shader vector _WorldPos.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class CameraFader : MonoBehaviour
{
    private enum State
    {
        In,
        Out,
        FadeOut,
        FadeIn,
        Blink
    }

    //this is a normalized range float. The name of this is fade value outside of this script
    [Range(0,1)]
    [SerializeField]
    private float visibility = 1;

    [Range(0, 100)]
    [SerializeField]
    private int step = 25;

    [SerializeField]
    private Color fadeColor = Color.black;

    [SerializeField]
    private AnimationCurve blinkCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    [Range(0, 1.5f)]
    [SerializeField]
    private float blinkFactor = 1f;

    private float fadeOutSpeed = 1.5f;
    private float fadeInSpeed = 2f;
    private float blinkTime;
    private float targetVisibility = 1f;
    
    private Color blinkColor = Color.white;

    private State state;
    /// <summary>
    /// When this is set, the blink is in progress, independently of the fade state.
    /// </summary>
    private bool blinking;

    [SerializeField]
    private Material specMaterial;

    [Header("Blink")]
    [SerializeField]
    private bool useBlinkVignette;
    [SerializeField]
    private Image blinkVignette;

    public bool Fading { get => state == State.FadeOut || state == State.FadeIn; }

    private void Start()
    {
        SetStep(step);
    }

    private void Update()
    {
        Shader.SetGlobalVector("_WorldPos", transform.position);

        if (blinking)
        {
            // At 4 units per unscaled second a blink lasts about 0.25 s.
            blinkTime += Time.unscaledDeltaTime * 4f;
            if (blinkTime >= 1)
            {
                blinkTime = 1f;
                blinking = false;
                if(useBlinkVignette)
                {
                    blinkVignette.enabled = false;
                }
            }

            if (useBlinkVignette)
            {
                var blinkColor = blinkVignette.color;
                // The vignette alpha falls as the curve rises; with the default linear curve at
                // 0.5 and both factors at 1 it is 0.4.
                blinkColor.a = (1f - blinkCurve.Evaluate(blinkTime)) * 0.8f * blinkFactor * GameSettings.ScreenFlashFactor;
                blinkVignette.color = blinkColor;
            }
            else
            {
                // On the frame the blink ends, visibility returns to targetVisibility instead of
                // the last curve value.
                visibility = blinking ? blinkCurve.Evaluate(blinkTime) * blinkFactor * GameSettings.ScreenFlashFactor : targetVisibility;
            }
        }

        if (state == State.FadeIn)
        {
            visibility += Time.unscaledDeltaTime * fadeInSpeed;
            if (visibility >= targetVisibility)
            {
                visibility = targetVisibility;
                SetState(State.In);
            }
        }

        if (state == State.FadeOut)
        {
            visibility -= Time.unscaledDeltaTime * fadeOutSpeed;

            // Reaching zero stops any weather effects and enters Out, which pins visibility to
            // exactly 0 even if this step overshot.
            if (visibility <= 0)
            {
                WeatherManager.ForceStopEffects();
                SetState(State.Out);
            }
        }

        if (specMaterial)
        {
            // The blink color reaches the material only in the non-vignette mode; otherwise the
            // fade color is used.
            specMaterial.SetColor("_Color", blinking && !useBlinkVignette ? blinkColor : fadeColor);
            specMaterial.SetInt("_Step", step);
            specMaterial.SetFloat("_fadeValue", visibility);
        }
        
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit (source, destination, specMaterial);
    }

    private void SetState(State newState)
    {
        state = newState;

        switch (state)
        {
            case State.In:
                visibility = targetVisibility;
                break;
            case State.Out:
                visibility = 0f;
                break;
            default:
                break;
        }
    }

    public void FadeIn(bool reset = false)
    {
        // Fades started through FadeIn and FadeOut reset the speed to 2 and 1, replacing any speed
        // set by the WithSpeed variants.
        fadeInSpeed = 2;
        if (reset) visibility = 0;
        SetState(State.FadeIn);
    }

    public void FadeOut(bool reset = false)
    {
        fadeOutSpeed = 1;
        // Resetting to 1 makes the fade start from fully visible, so at speed 1 it takes one
        // second.
        if(reset)visibility = 1;
        SetState(State.FadeOut);
    }

    public void SetOut()
    {
        SetState(State.Out);
    }

    public void FadeOutWithSpeed(float speed = 1, bool reset = false)
    {
        fadeOutSpeed = speed;
        if(reset)visibility = 1;
        SetState(State.FadeOut);
    }
    
    public void FadeInWithSpeed(float speed = 1, bool reset = false)
    {
        fadeInSpeed = speed;
        if(reset)visibility = 0;
        SetState(State.FadeIn);
    }

    public bool IsGoingOut()
    {
        if (state == State.FadeOut)
            return true;
        return false;
    }

    public bool IsOut()
    {
        if (state == State.Out)
            return true;
        return false;
    }

    public bool IsIn()
    {
        if (state == State.In)
            return true;
        return false;
    }

    public void SetStep(int stepValue)
    {
        // The step is clamped to 0 to 100, the same range the inspector allows.
        step = Mathf.Clamp(stepValue, 0, 100);
    }

    public void SetVisibility(float value)
    {
        visibility = value;
    }

    public void SetTargetVisibility(float value)
    {
        targetVisibility = value;
    }

    public void Blink(Color blinkColor, bool constantColor = false)
    {
        // Blinks are ignored during a fade, because the non-vignette blink would overwrite the
        // fading visibility.
        if (Fading)
            return;

        this.blinkColor = blinkColor;
        
        blinkTime = 0f;
        blinking = true;

        if(useBlinkVignette && blinkVignette)
        {
            blinkVignette.enabled = true;
            var col = blinkColor;
            // Unless constantColor is set, the vignette is tinted white when the ScreenFlashColors
            // setting is off.
            if(!constantColor && !GameSettings.ScreenFlashColors)
            {
                col = Color.white;
            }
            // The alpha starts at 0 so the vignette does not pop in before Update animates it.
            col.a = 0f;
            blinkVignette.color = col;
        }
    }

    public float GetFadeValue()
    {
        return visibility;
    }

    public void SetFadeColor(Color color)
    {
        fadeColor = color;
    }
}
