/*
 * Toggles a challenge row between done and not done by showing or hiding the checkmark image and
 * switching the label between two colors.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeLabel : MonoBehaviour
{
    [SerializeField]
    private Image checkmark;

    [SerializeField]
    private TextMeshProUGUI label;

    [SerializeField]
    private Color colorLabelNormal;

    [SerializeField]
    private Color colorLabelChecked;

    public void SetChecked(bool check)
    {
        checkmark.enabled = check;
        label.color = check ? colorLabelChecked : colorLabelNormal;
    }
}
