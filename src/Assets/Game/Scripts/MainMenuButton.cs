/*
 * A menu button driven both by pointer events and by NavigationObject navigation; it recolors its
 * label for the normal, hover, selected and disabled looks. On hover it moves a selector onto
 * itself, blinks and plays a sound. Confirming plays a click and invokes OnClick; in a ButtonGroup
 * it also marks itself as the group's selection. Non-interactible buttons report CanNavigateTo
 * false and ignore confirm.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TMPro;

public class MainMenuButton : NavigationObject, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    private static MainMenuButton selected;

	public Transform selector;
	public Button button;

	public ButtonGroup buttonGroup;

	public bool formatFirstLetter = true;

	public Color colorNormal;
	public Color colorOver;
	public Color colorSelected;
	public Color colorDisabled;

	public bool interactible = true;

	public UnityEvent OnClick;
	public UnityEvent OnHover;
	public TextMeshProUGUI label;
    bool mouseOver;

    float animTimer;

    ButtonSound buttonSound;

    protected override bool CanNavigateTo => base.CanNavigateTo && interactible;

    /// <summary>
    /// The label is reset to normal before the group is told; only a group button then takes the
    /// selected color.
    /// </summary>
    public override void ConfirmSelection()
    {
        if (!interactible)
            return;

        // Confirming the group's already-selected button does nothing, so OnClick does not fire
        // again.
        if (buttonGroup && buttonGroup.IsSelected(this))
        {
            return;
        }

        if (buttonSound)
        {
            buttonSound.PlayClick();
        }
        OnClick.Invoke();
        SetLabelColor(colorNormal);
        if (selector)
            selector.gameObject.SetActive(false);
        mouseOver = false;
        if (buttonGroup)
        {
            buttonGroup.OnButtonSelected(this);
            SetLabelColor(colorSelected);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        ConfirmSelection();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // OnHover fires here only when this button is not already the current navigation object.
        if (NavigationObject.Current != this)
        {
            OnHover.Invoke();
        }
        SetCurrentNavigation(true);
    }

    void SetLabelColor(Color color)
    {
        label.color = color;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }

    // Start is called before the first frame update
    void Start()
    {
        button = GetComponent<Button>();
        buttonSound = GetComponent<ButtonSound>();

        if (!interactible)
        {
            SetLabelColor(colorDisabled);
        }

        if (label && formatFirstLetter)
        {
            // Wraps the first character in a color tag, so "Play" becomes
            // "<color=#D9AE41>P</color>lay".
            label.text = $"<color=#D9AE41>{label.text[0]}</color>" + label.text.Substring(1, label.text.Length - 1);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetInteractible(bool set)
    {
        interactible = set;
        if (!interactible)
            SetLabelColor(colorDisabled);
        else SetLabelColor(colorNormal);
    }

    internal void Select(bool select)
    {
        if (select)
        {
            SetLabelColor(colorSelected);
        }
        else
        {
            SetLabelColor(colorNormal);
        }
    }

    /// <summary>
    /// Entering records mouseOver even for a disabled button, but a disabled button gets no
    /// selector, blink, hover event, color change or sound.
    /// </summary>
    protected override void OnNavigation(bool entered)
    {
        if (entered)
        {
            mouseOver = true;
            if (!interactible) return;

            if (selector != null)
            {
                selector.position = transform.position;
                selector.gameObject.SetActive(true);
            }

            TransformAnimator.PlayBlinkAnimation(transform, 6.5f);
            OnHover.Invoke();
            SetLabelColor(colorOver);

            if (buttonSound)
            {
                buttonSound.PlayHover();
            }
        }
        else
        {
            if (!interactible) return;
            SetLabelColor(colorNormal);
        }
    }
}
