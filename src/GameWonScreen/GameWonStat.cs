/*
 * Handles a single row on the results screen: a value label, an optional extra label revealed
 * later, and an optional name label. The values go in through the setters, and the screen's reveal
 * loop reads ExtraValue to learn whether the row takes a second step.
 */
using UnityEngine;
using TMPro;

public class GameWonStat : MonoBehaviour
{
    /// <summary>
    /// Set by SetExtraValue or SetExtraValueToShow; SetExtraValueToShow flags the row without
    /// changing labelExtra's text.
    /// </summary>
    bool extraValueSet = false;
    public bool ExtraValue { get { return extraValueSet; } }

    public TextMeshProUGUI labelValue;
    public TextMeshProUGUI labelExtra;
    public TextMeshProUGUI labelName;

    public AudioClip soundShow;
    public AudioClip soundExtra;

    public void Show(bool show)
    {
        gameObject.SetActive(show);

        if (show)
        {
            TransformAnimator.PlayBlinkAnimation(transform, 6f, 0.1f);
            SoundPlayer.PlaySound(soundShow, 1);
        }
    }

    public void SetLabelName(string text)
    {
        // labelName can be left unassigned on rows that have no name label.
        if (labelName)
            labelName.text = text;
    }

    public void SetValue(uint value)
    {
        _SetValue(value.ToString());
    }

    public void SetTextValue(string text)
    {
        _SetValue(text);
    }

    public void SetValue(int value)
    {
        _SetValue(value.ToString());
    }

    public void SetProgress(int value, int max)
    {
        _SetValue(value.ToString() + "/" + max.ToString());
    }

    public void SetTime(double time, bool showMiliseconds = false)
    {
        // Works in hundredths of a second. For example 125.678 gives times 12567, so 67 hundredths
        // and 125 seconds, shown as "02:05.67". Without milliseconds, 125.678 rounds to 126 and
        // shows as "02:06".
        int times = (int)(time * 100);
        int miliseconds = times % 100;
        int seconds = times / 100;

        if (!showMiliseconds)
            seconds = Mathf.RoundToInt((float)time);

        int min = seconds / 60;
        int sec = seconds % 60;

        _SetValue(min.ToString("00") + ":" + sec.ToString("00") + (showMiliseconds ? "<alpha=#AA>." + miliseconds.ToString("00") : ""));
    }

    void _SetValue(string text)
    {
        labelValue.text = text;
    }

    public void SetExtraValue(uint value)
    {
        labelExtra.text = "+" + GameUtil.FormatScore(value);
        extraValueSet = true;
    }

    public void SetExtraValueToShow()
    {
        extraValueSet = true;
    }

    public void SetExtraValue(string val)
    {
        labelExtra.text = val;
        extraValueSet = true;
    }

    public void ShowExtraValue()
    {
        labelExtra.gameObject.SetActive(true);
        TransformAnimator.PlayBlinkAnimation(labelExtra.transform, 6f, 0.1f);
        SoundPlayer.PlaySound(soundExtra, 1);
    }

    internal void SetPercentValue(int bonusLootFoundPercent)
    {
        labelValue.text = bonusLootFoundPercent.ToString() + "%";
    }
}
