/*
 * Keeps at most one MainMenuButton selected: selecting a button deselects the previous one, and
 * Start applies the optional default.
 */
using UnityEngine;

public class ButtonGroup : MonoBehaviour
{
    MainMenuButton selected;
    MainMenuButton Selected => selected;

    [SerializeField] MainMenuButton defaultSelected;

    public bool IsSelected(MainMenuButton button) => selected == button;

    void Start()
    {
        if (defaultSelected)
        {
            OnButtonSelected(defaultSelected);
        }
    }

    public void OnButtonSelected(MainMenuButton button)
    {
        // Reselecting the current button returns early, so it gets no repeated Select(true).
        if (selected == button) return;

        if (selected)
        {
            selected.Select(false);
        }

        selected = button;
        button.Select(true);
    }
}
