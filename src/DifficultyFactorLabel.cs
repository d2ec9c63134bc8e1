/*
 * Shows one difficulty factor value in a text label, colored by whether the value is good, bad or
 * neutral. SetTextValue writes the given text as is, while SetValue formats a number according to
 * the serialized style.
 */
using TMPro;
using UnityEngine;

public class DifficultyFactorLabel : MonoBehaviour
{
    public enum ValueType
    {
        neutral,
        good,
        bad
    }

    public enum Style
    {
        number,
        integralNumber,
        percent,
        text,
    }

    [SerializeField]
    private TextMeshProUGUI labelValue;

    [SerializeField]
    private Color colorGood;

    [SerializeField]
    private Color colorNeutral;

    [SerializeField]
    private Color colorBad;

    [SerializeField]
    private Style style;

    public void SetTextValue(string text, ValueType valueType)
    {
        if (valueType == ValueType.neutral)
        {
            labelValue.color = colorNeutral;
        }
        else
        {
            labelValue.color = valueType == ValueType.good ? colorGood : colorBad;
        }

        labelValue.text = text;
    }

    public void SetValue(float value, ValueType valueType)
    {
        if (valueType == ValueType.neutral)
        {
            labelValue.color = colorNeutral;
        }
        else
        {
            labelValue.color = valueType == ValueType.good ? colorGood : colorBad;
        }

        // Zero always shows a dash in the neutral color, overriding the good or bad color chosen
        // above.
        if (value == 0)
        {
            labelValue.text = "-";
            labelValue.color = colorNeutral;
            return;
        }
        switch (style)
        {
            case Style.integralNumber:
                // Positive values get an explicit plus sign, and negative ones already carry a
                // minus from ToString. For example, -3.6 rounds to -4 and shows as -4.
                labelValue.text = Mathf.Sign(value) > 0 ? "+" : "";
                labelValue.text += Mathf.RoundToInt(value).ToString();
                break;
            case Style.number:
                labelValue.text = Mathf.Sign(value) > 0 ? "+" : "";
                labelValue.text += value.ToString("0.0");
                break;
            case Style.percent:
                labelValue.text = Mathf.Sign(value) > 0 ? "+" : "";
                // The value is a fraction, so 0.256 becomes 26 and shows as +26%.
                labelValue.text += Mathf.RoundToInt(value*100).ToString() + "%";
                break;
        }
    }
}
