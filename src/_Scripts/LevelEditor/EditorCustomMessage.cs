/*
 * Edits an actor's free-text message: Show loads it into the input field, Save writes it back and
 * hides, and Cancel hides without writing.
 */
using UnityEngine;
using TMPro;

public class EditorCustomMessage : Window
{

    [SerializeField] TMP_InputField input;

    EditorActor activeActor;

    public void Show(EditorActor actor)
    {
        input.text = actor.Message;
        activeActor = actor;
        Show();
    }

    public void Save()
    {
        activeActor.SetTextValue(input.text);
        Hide();
    }

    public void Cancel()
    {
        Hide();
    }

    protected override void OnHide()
    {
        activeActor = null;
    }
}
