/*
 * Menu controls driven by directional navigation. SettingsCheckbox flips its toggle on confirm.
 * SettingsSlider keeps the slider's raw value and maps it linearly onto displayRange for the
 * label. Holding left or right repeats steps: one step on press, another after 0.25 s, then one
 * every 0.1 s until OnStopHorizontal clears the direction. Both controls highlight their label and
 * blink it when navigation enters them.
 */
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static Game;

public class SettingsCheckbox : NavigationObject
{
    [SerializeField]
    Toggle toggle;
    [SerializeField]
    TextMeshProUGUI label;

    protected override void OnNavigation(bool entered)
    {
        label.color = entered ? Game.Defines.colorUILabelSelected : Game.Defines.colorUILabelNormal;

        if (entered)
        {
            TransformAnimator.PlayBlinkAnimation(label.transform, 6.5f, 0.075f);
        }
    }

    public override void ConfirmSelection()
    {
        toggle.isOn = !toggle.isOn;
    }
}

public class SettingsSlider : NavigationObject
{
    [SerializeField]
    RangeFloat displayRange = new RangeFloat(0f, 1f);

    [SerializeField]
    TextMeshProUGUI labelValue;
    [SerializeField]
    TextMeshProUGUI label;

    [SerializeField]
    Slider slider;

    [SerializeField]
    string textOnValueZero = "";

    [SerializeField]
    bool integralValue = false;

    [SerializeField]
    bool showDecimalPoint = false;

    [SerializeField]
    float tickValueChange = 0.1f;

    [SerializeField]
    float debugVal;

    [SerializeField]
    UnityEngine.Events.UnityEvent onValueChanged = null;

    static readonly float tickLength = 0.1f;
    static readonly float firstTickLength = 0.25f;

    public float Value
    {
        get { return slider.value; }
    }

    public float RealValue
    {
        get
        {
            var settingVal = displayRange.min + (displayRange.max - displayRange.min) * Value;
            // Rounded to one decimal: with a range of 0 to 10 and a value of 0.347, the setting is
            // 3.47 and is returned as 3.5.
            return Mathf.Round(settingVal * 10) / 10f;
        }
    }

    public int IntergralRealValue
    {
        get { return Mathf.RoundToInt(displayRange.min + (displayRange.max - displayRange.min) * Value); }
    }

    void Start()
    {
        slider.onValueChanged.AddListener(OnValueChanged);
    }

    int side;
    float timer = firstTickLength;

    void Update()
    {
        // side is -1, 0 or 1, and zero means no direction is held.
        if (side == 0) return;

        timer -= Time.deltaTime;
        if (timer <= 0f)
        {
            // After the first, longer wait, each later repeat uses the shorter interval.
            timer = tickLength;

            SetValue(slider.value + (tickValueChange * side));
        }
    }

    void OnValueChanged(float value)
    {
        onValueChanged.Invoke();
        UpdateLabel();
    }

    protected override void OnStopHorizontal()
    {
        side = 0;
    }

    protected override bool OnNavigateLeft()
    {
        timer = firstTickLength;
        side = -1;

        // The click plays only while the slider can still move down, but the step is applied
        // either way and the slider clamps it to its limits.
        if (slider.value > slider.minValue)
        {
            SoundPlayer.PlaySound(Game.Sounds.editorButtonDown, 0.95f, 0.9f, SoundPlayer.SoundChannelType.ui);
        }

        SetValue(slider.value + (tickValueChange * side));
        return true;
    }

    protected override bool OnNavigateRight()
    {
        timer = firstTickLength;
        side = 1;

        if (slider.value < slider.maxValue)
        {
            SoundPlayer.PlaySound(Game.Sounds.editorButtonDown, 1.1f, 1f, SoundPlayer.SoundChannelType.ui);
        }

        SetValue(slider.value + (tickValueChange * side));
        return true;
    }

    public void SetValue(float value)
    {
        // Keeps the previous value visible in the inspector.
        debugVal = slider.value;
        // Changing the value also raises the slider's onValueChanged, which runs the configured
        // event and refreshes the label.
        slider.value = value;
        UpdateLabel();
    }

    public void SetFromRealValue(float value)
    {
        value = Mathf.Clamp(value, displayRange.min, displayRange.max);

        value -= displayRange.min;

        // Inverse of the display mapping: the value is clamped to the display range and offset by
        // its minimum before dividing by displayRange.Range.
        float realValue = (float)value / displayRange.Range;

        slider.value = realValue;

        UpdateLabel();
    }

    void UpdateLabel()
    {
        // When the slider is at zero and textOnValueZero is set, that text is shown in the
        // disabled colour; any other value restores white before the number is formatted.
        if (textOnValueZero != "" && slider.value <= 0f)
        {
            labelValue.text = textOnValueZero;
            labelValue.color = Defines.colorLabelDisabled;
            return;
        }
        else if (labelValue.color != Color.white)
        {
            labelValue.color = Color.white;
        }

        if (integralValue)
        {
            labelValue.text = IntergralRealValue.ToString();
        }
        else
        {
            // F0 rounds the one-decimal value again, to a whole number.
            labelValue.text = showDecimalPoint ? RealValue.ToString("0.0") : RealValue.ToString("F0");
        }
    }

    public void SetRange(float min, float max)
    {
        // The slider itself does not move, so the shown number changes only at the next label
        // update.
        displayRange.min = min;
        displayRange.max = max;
    }

    protected override void OnNavigation(bool entered)
    {
        label.color = entered ? Defines.colorUILabelSelected : Defines.colorUILabelNormal;

        if (entered)
        {
            TransformAnimator.PlayBlinkAnimation(label.transform, 6.5f, 0.075f);
        }
    }
}
