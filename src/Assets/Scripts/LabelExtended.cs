/*
 * Holds a caption text field and a value text field and sets the text of each one separately.
 */
using UnityEngine;
using TMPro;

public class LabelExtended : MonoBehaviour
{
    public TextMeshProUGUI label;
    public TextMeshProUGUI value;

    public void SetValue(string text)
    {
        this.value.text = text;
    }

    public void SetLabel(string text)
    {
        this.label.text = text;
    }
}
