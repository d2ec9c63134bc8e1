/*
 * Animates a block-type button bar open and closed by scaling its width, and keeps one child
 * EditorSwitchBlockTypeButton selected at a time.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditorBlockBar : MonoBehaviour
{
    public AnimationCurve curveAnimation = AnimationCurve.Linear(0, 0, 1, 1);
    public float showSpeed = 5;
    public RectTransform targetTransform;
    public float targetWidth = 180f;

    EditorSwitchBlockTypeButton[] buttons;
    EditorSwitchBlockTypeButton selectedButton;

    /// <summary>
    /// Open fraction from 0 to 1, mapped through curveAnimation to a width. With showSpeed 5 it
    /// moves from one end to the other in 0.2 seconds.
    /// </summary>
    float path;
    bool showing;

    void Start()
    {
        buttons = GetComponentsInChildren<EditorSwitchBlockTypeButton>();

        foreach(EditorSwitchBlockTypeButton button in buttons)
            button.OnClick.AddListener(() => { OnButtonSelected(button); });

        if(buttons.Length > 0)
            OnButtonSelected(buttons[0]);

        // The width laid out in the scene replaces the serialized targetWidth before the bar
        // collapses to zero.
        targetWidth = targetTransform.sizeDelta.x;
        SetWidth(0);
    }

    void OnButtonSelected(EditorSwitchBlockTypeButton modeButton)
    {
        if (selectedButton)
            selectedButton.Select(false);

        modeButton.Select(true);
        selectedButton = modeButton;

    }

    void Update()
    {
        if (showing && path < 1f)
        {
            path += showSpeed * Time.deltaTime;
            if (path > 1)
                path = 1;

            SetWidth(path);
        }

        if (!showing && path > 0)
        {
            path -= showSpeed * Time.deltaTime;
            if (path < 0)
                path = 0;

            SetWidth(path);
        }
    }

    public void Show(bool show)
    {
        // Activation comes first because Update does not run on an inactive object. Closing leaves
        // the bar active until SetWidth(0) deactivates it.
        if (show)
            gameObject.SetActive(true);

        showing = show;
    }

    public void SetWidth(float value)
    {
        Vector2 size = targetTransform.sizeDelta;
        size.x = targetWidth * curveAnimation.Evaluate(value);
        targetTransform.sizeDelta = size;

        if(value == 0)
        {
            gameObject.SetActive(false);
        }
    }
}
