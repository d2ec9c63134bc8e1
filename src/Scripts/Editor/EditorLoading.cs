/*
 * Loading overlay shown while a level is being created or updated, driven through static methods
 * on one instance that Initialize must register first. Show sets the type and the progress state.
 * ShowSuccess and ShowError switch to a result state with a message. SetStatus decides which
 * labels and the close button are visible. While the overlay is in progress, Update pulses the
 * title's alpha.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EditorLoading : MonoBehaviour
{
    private static EditorLoading instance;

    private enum Status
    {
        none = -1,
        progress,
        success,
        error
    }

    public enum Type
    {
        none = -1,
        create,
        update
    }

    private Status status = Status.none;
    private Type type = Type.none;

    [SerializeField]
    private CanvasGroup titleGroup;
    [SerializeField]
    private Transform labelCreating;
    [SerializeField]
    private Transform labelUpdating;
    [SerializeField]
    private TextMeshProUGUI labelStatusError;
    [SerializeField]
    private TextMeshProUGUI labelStatusSuccess;
    [SerializeField]
    private Transform button;

    [SerializeField]
    private SpriteAnimation imageAnimator;


    public void Initialize()
    {
        instance = this;
    }

    #region MONO

    private void Update()
    {
        if (status == Status.progress)
        {
            titleGroup.alpha = 0.5f + 0.5f * GameUtil.FloatValue(0);
        }
    }
    #endregion

    public static void Show(Type loadingType)
    {
        instance.type = loadingType;
        // The type is set before SetStatus so that the create or update label reflects the new
        // type.
        instance.SetStatus(Status.progress);
        instance.gameObject.SetActive(true);
        instance.imageAnimator.Play("load");
    }

    private void SetStatus(Status newStatus)
    {
        status = newStatus;

        titleGroup.gameObject.SetActive(status == Status.progress);
        labelCreating.gameObject.SetActive(type == Type.create);
        labelUpdating.gameObject.SetActive(type == Type.update);

        labelStatusSuccess.gameObject.SetActive(status == Status.success);
        labelStatusError.gameObject.SetActive(status == Status.error);
        // The close button appears only for a success or error result, never while loading.
        button.gameObject.SetActive(status != Status.none && status != Status.progress);
    }


    public static void ShowSuccess(string message)
    {
        instance.SetStatus(Status.success);
        instance.labelStatusSuccess.text = message;
        instance.imageAnimator.Play("success");
    }

    public static void ShowError(string message)
    {
        instance.SetStatus(Status.error);
        instance.labelStatusError.text = message;
        instance.imageAnimator.Play("error");
    }

    public void Close()
    {
        // Only hides the overlay; the status stays as it is until the next Show.
        gameObject.SetActive(false);
    }
}
