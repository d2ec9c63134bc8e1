/*
 * Drives one shared dialog window that shows either a one-button message or a yes/no confirmation.
 * Initialize stores the instance and must run before the static calls, which use it directly. Each
 * call clears earlier listeners, adds the caller's callback ahead of a listener that hides the
 * window, and works with plain Buttons, MainMenuButtons or both, depending on which are assigned.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MessageBox : Window
{
    private static MessageBox instance;

    public TextMeshProUGUI labelTitle;
    public TextMeshProUGUI labelMessage;
    public TextMeshProUGUI labelButtonPositive;
    public TextMeshProUGUI labelButtonNegative;
    public Button buttonYes;
    public Button buttonNo;

    public MainMenuButton buttonPositive;
    public MainMenuButton buttonNegative;

    public void Initialize()
    {
        instance = this;
    }

    /// <summary>
    /// onClose is optional; either way, the positive button hides the window.
    /// </summary>
    public static void ShowMessage(string title, string message, UnityEngine.Events.UnityAction onClose = null)
    {
        instance.gameObject.SetActive(true);
        instance.labelTitle.text = title;
        instance.labelMessage.text = message;

        // Each label's parent is its button object, so toggling the parent hides or shows the
        // whole button.
        if (instance.labelButtonNegative)
            instance.labelButtonNegative.transform.parent.gameObject.SetActive(false);
        if (instance.labelButtonPositive)
        {
            instance.labelButtonPositive.transform.parent.gameObject.SetActive(true);
            instance.labelButtonPositive.text = "Ok";
        }

        // Clearing listeners first keeps callbacks from earlier dialogs from firing again.
        if (instance.buttonYes)
        {
            instance.buttonYes.onClick.RemoveAllListeners();
            if (onClose != null)
                instance.buttonYes.onClick.AddListener(onClose);
            instance.buttonYes.onClick.AddListener(() => { instance.Hide(); });
        }

        if (instance.buttonPositive)
        {
            instance.buttonPositive.OnClick.RemoveAllListeners();
            if (onClose != null)
                instance.buttonPositive.OnClick.AddListener(onClose);
            instance.buttonPositive.OnClick.AddListener(() => { instance.Hide(); });
        }

        instance.Show();
    }

    public static void ShowConfirmation(string title, string message, UnityEngine.Events.UnityAction onConfirm, UnityEngine.Events.UnityAction onDecline = null)
    {
        instance.gameObject.SetActive(true);
        instance.labelTitle.text = title;
        instance.labelMessage.text = message;

        if (instance.labelButtonNegative)
        {
            instance.labelButtonNegative.transform.parent.gameObject.SetActive(true);
            instance.labelButtonNegative.text = "No";
        }

        if (instance.labelButtonPositive)
        {
            instance.labelButtonPositive.transform.parent.gameObject.SetActive(true);
            instance.labelButtonPositive.text = "Yes";
        }

        // buttonNo is used without a check of its own, so it must be assigned whenever buttonYes
        // is; the same holds for buttonNegative with buttonPositive.
        if (instance.buttonYes)
        {
            instance.buttonYes.onClick.RemoveAllListeners();
            if (onConfirm != null)
                instance.buttonYes.onClick.AddListener(onConfirm);
            instance.buttonNo.onClick.RemoveAllListeners();
            if (onDecline != null)
                instance.buttonNo.onClick.AddListener(onDecline);
            instance.buttonYes.onClick.AddListener(() => { instance.Hide(); });
            instance.buttonNo.onClick.AddListener(() => { instance.Hide(); });
        }

        if (instance.buttonPositive)
        {
            instance.buttonPositive.OnClick.RemoveAllListeners();
            if (onConfirm != null)
                instance.buttonPositive.OnClick.AddListener(onConfirm);
            instance.buttonNegative.OnClick.RemoveAllListeners();
            if (onDecline != null)
                instance.buttonNegative.OnClick.AddListener(onDecline);
            instance.buttonPositive.OnClick.AddListener(() => { instance.Hide(); });
            instance.buttonNegative.OnClick.AddListener(() => { instance.Hide(); });
        }

        instance.Show();
    }
}
