/*
 * A layer toggle button that flips an on/off flag, recolours its image and then runs the action
 * given to SetToggleAction, which must be set before the first toggle.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditorLayerMarker : MonoBehaviour
{
    public Image buttonTogle;
    public Color colorToggleNormal = Color.white;
    public Color colorToggleOff = Color.red;

    /// <summary>
    /// Starts on, drawn in the normal colour.
    /// </summary>
    private bool toggled = true;
    private UnityEngine.Events.UnityAction toggleAction;

    public void OnToggled()
    {
        toggled = !toggled;

        buttonTogle.color = toggled ? colorToggleNormal : colorToggleOff;

        toggleAction();
    }

    public void SetToggleAction(UnityEngine.Events.UnityAction action)
    {
        toggleAction = action;
    }
}
