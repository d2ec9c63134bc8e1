/*
 * Shows a bar of mode buttons that extends and retracts horizontally. Start collects the child
 * buttons, hooks their clicks and selects the default one. Show sets the direction, and Update
 * moves a 0-to-1 progress value that SetWidth maps through the curve onto the bar's width.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EditorSwitchButtonBar : MonoBehaviour
{
    // The curve defining the button bar extending
    // and retracting animation.
    public AnimationCurve curveAnimation = AnimationCurve.Linear(0, 0, 1, 1);
    public float showSpeed = 5.0f;
    public RectTransform targetTransform;

    public float targetWidth = 180.0f;

    public int defaultSelection;

    private bool showing = false;
    private EditorSwitchModeButton[] buttons;
    private EditorSwitchModeButton selectedButton;
    private float path;

    // Start is called before the first frame update
    void Start()
    {
        buttons = GetComponentsInChildren<EditorSwitchModeButton>();
        foreach (var item in buttons)
        {
            // Each click goes through OnButtonSelected, which deselects the previous button.
            item.OnClick.AddListener(() => {OnButtonSelected(item);});
        }

        if (buttons.Length > 0)
        {
            // defaultSelection must be a valid index into the child buttons.
            OnButtonSelected(buttons[defaultSelection]);
        }

        // The inspector width is replaced by the transform's width at start, which becomes the
        // fully extended size.
        targetWidth = targetTransform.sizeDelta.x;
    }

    private void OnButtonSelected(EditorSwitchModeButton modeButton)
    {
        if (selectedButton)
        {
            selectedButton.Select(false);
        }
        // Only buttons with usePressedState show a pressed look, but any clicked button becomes
        // the selected one.
        if (modeButton.usePressedState)
        {
            modeButton.Select(true);
        }
        selectedButton = modeButton;
    }

    void Update()
    {
        if (showing && path < 1)
        {
            path += showSpeed * Time.deltaTime;
            if (path > 1){path = 1;}
            this.SetWidth(path);
        }
        else if (!showing && path > 0)
        {
            path -= showSpeed * Time.deltaTime;
            if (path < 0){path = 0;}
            this.SetWidth(path);   
        }
    }

    public void Show(bool show)
    {
        if (show)
        {
            // The object must be active for Update to run the extend animation.
            gameObject.SetActive(true);
        }
        showing = show;
    }    

    public void SetWidth(float value)
    {
        var sizeDelta = targetTransform.sizeDelta;
        sizeDelta.x = targetWidth * curveAnimation.Evaluate(value);
        targetTransform.sizeDelta = sizeDelta;

        // At zero width the bar deactivates itself, so Update stops until Show(true) reactivates
        // it.
        if (value == 0)
        {
            gameObject.SetActive(false);
        }
    }

    // Enables or disables all buttons.
    internal void EnableButtons(bool enable)
    {
        foreach (var button in buttons)
        {
            button.Disable(!enable);
        }
    }
}
