/*
 * Switches a label between keyboard and gamepad prompts, refreshing only when the game's active
 * input type changes.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This component changes the active key for keyboard or gamepad
/// </summary>
public class InputActionLabel : MonoBehaviour
{
    [SerializeField] Transform[] keyboardNodes;

    [SerializeField] Transform[] gamepadNodes;

    InputType inputType = InputType.NONE;

    void Update()
    {
        if (inputType != Game.ActiveInputType)
        {
            inputType = Game.ActiveInputType;

            UpdateKeys();
        }
    }

    /// <summary>
    /// Keyboard nodes show only for DEFAULT and gamepad nodes only for GAMEPAD; any other type
    /// hides both.
    /// </summary>
    public void UpdateKeys()
    {
        foreach (Transform child in keyboardNodes)
        {
            child.gameObject.SetActive(inputType == InputType.DEFAULT);
        }

        foreach (Transform child in gamepadNodes)
        {
            child.gameObject.SetActive(inputType == InputType.GAMEPAD);
        }
    }

    void Start()
    {
        UpdateKeys();
    }

    /// <summary>
    /// Update applies any type change made while disabled, and the rebuild sizes the layout right
    /// away for the nodes now shown.
    /// </summary>
    void OnEnable()
    {
        Update();

        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
    }
}
