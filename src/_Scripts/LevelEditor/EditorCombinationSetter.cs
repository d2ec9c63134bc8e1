/*
 * Edits which switch combination an actor expects. Show reveals one toggle per triggerSwitch
 * target, up to the toggle count, and loads the actor's message. Save writes the toggles back as a
 * string of '1' and '0' characters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EditorCombinationSetter : Window
{
    EditorActor activeActor;

    [SerializeField] Toggle[] toggles;

    public void Show(EditorActor actor)
    {
        List<EditorActor> children = actor.Targets;
        foreach (Toggle tb in toggles)
        {
            tb.gameObject.SetActive(false);
            tb.isOn = false;
        }

        int count = 0;
        foreach(EditorActor ch in children)
        {
            if(ch.info.type == ActorType.triggerSwitch)
            {
                toggles[count].gameObject.SetActive(true);
                ++count;
                if (count >= toggles.Length) break;
            }
        }

        FromTextValue(actor.Message);

        activeActor = actor;
        Show();
    }

    string GetTextValue()
    {
        string value = "";
        foreach(Toggle tb in toggles)
        {
            // Writes every toggle, hidden ones included, so the length equals the toggle count.
            // For example, the first and third of four on gives "1010".
            value += tb.isOn ? "1" : "0";
        }
        return value;
    }

    void FromTextValue(string value)
    {
        // Reading stops at the first character that is not '0' or '1', leaving later toggles off.
        for (int i = 0; i < value.Length; ++i)
        {
            if(value[i] != '0' && value[i] != '1')
            {
                break;
            }

            toggles[i].isOn = value[i] == '1';
        }
    }

    public void Save()
    {
        activeActor.SetTextValue(GetTextValue());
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
