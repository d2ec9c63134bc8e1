/*
 * Runs the key bindings menu page. It gathers the KeyBinding rows under a container, loads their
 * saved bindings once, and copies their display names into static hint strings that other code
 * reads. The single instance is kept in a static field, so rows can show or hide a timed message
 * through static methods. Bindings are saved to PlayerPrefs when the page is hidden or after a
 * confirmed reset.
 */
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine;

public class KeyBindings : MenuSection
{
    private static KeyBindings instance = null;

    [SerializeField]
    private Transform bindingsContainer;
    KeyBinding[] keyBindings;

    [SerializeField]
    private TMPro.TextMeshProUGUI labelMessage;

    [SerializeField]
    KeyBinding bindInteract;
    [SerializeField]
    KeyBinding bindMap;

    [SerializeField]
    KeyBinding bindUseConsumable;

    [SerializeField]
    KeyBinding bindSpecialAbility;

    [SerializeField]
    KeyBinding[] bindSpells;

    /// <summary>
    /// These defaults are used until RefreshTipKeys overwrites them with the current bindings.
    /// </summary>
    public static string hintInteractKey = "E";
    public static string hintUseConsumableKey = "Q";
    public static string hintMapKey = "TAB";

    public static string hintSpecialAbility = "MMB";

    /// <summary>
    /// Index 0 to 3 maps to spell1 through spell4, and any other index gives NONE.
    /// </summary>
    public static string GetSpellKey(int idx) {
        if (idx == 0) return spell1;
        else if (idx == 1) return spell2;
        else if (idx == 2) return spell3;
        else if (idx == 3) return spell4;
        return "NONE";
    }

    public static string spell1 = "X";
    public static string spell2 = "C";
    public static string spell3 = "V";
    public static string spell4 = "B";

    [SerializeField]
    MainMenuButton backButton;

    [SerializeField]
    MenuSettings settings;

    public static bool InstanceShown
    {
        get
        {
            return instance != null && instance.gameObject.activeInHierarchy;
        }
    }

    void Start()
    {
        // The static message and reset methods dereference instance, so they need Start to have
        // run.
        instance = this;
        if (keyBindings == null)
        {
            CheckKeys();
        }
    }

    public override void OnBackButton()
    {
        SoundPlayer.PlaySound(Game.Sounds.menuBack, SoundPlayer.SoundChannelType.general, 0.4f);
        settings.ShowKeybindings(false);
    }

    float messageTimer = 0;
    // Update is called once per frame
    void Update()
    {
        if(messageTimer>0) {
            messageTimer -= Time.deltaTime;
            if(messageTimer<=0) {
                labelMessage.gameObject.SetActive(false);
            }
        }
    }

    public static void HideMessage() {
        instance.messageTimer = 0;
        instance.labelMessage.gameObject.SetActive(false);
    }
    public static void ShowMessage(string message) {
        // Update counts this down and hides the label after 2.5 seconds.
        instance.messageTimer = 2.5f;
        instance.labelMessage.text = message;
        instance.labelMessage.gameObject.SetActive(true);
    }

    public static void Reset()
    {
        // The reset runs only when the confirmation is accepted, through ConfirmReset.
        MessageBox.ShowConfirmation("Reset Key Bindings", "Are you sure you want to reset all key bindings back to default?", instance.ConfirmReset);
    }

    void ConfirmReset()
    {
        foreach (var b in keyBindings)
        {
            b.Reset();
        }
        PlayerPrefs.Save();
        RefreshTipKeys();
    }

    internal static void TryToHideOnBack()
    {
        // Unity's bool conversion is false for a null or destroyed instance.
        if (instance)
        {
            instance.OnBackButton();
        }
    }

    public void CheckKeys()
    {
        // Guarded so loading runs only once. Passing true to GetComponentsInChildren includes
        // inactive rows.
        if (keyBindings != null) return;
        keyBindings = bindingsContainer.GetComponentsInChildren<KeyBinding>(true);
        foreach (var obj in keyBindings)
        {
            obj.LoadSavedKeybind();
        }
        RefreshTipKeys();
    }

    /// <summary>
    /// Requires bindSpells to hold at least four entries.
    /// </summary>
    private void RefreshTipKeys() {
        hintInteractKey = bindInteract.GetDisplayName();
        hintMapKey = bindMap.GetDisplayName();
        hintUseConsumableKey = bindUseConsumable.GetDisplayName();
        hintSpecialAbility = bindSpecialAbility.GetDisplayName();

        spell1 = bindSpells[0].GetDisplayName();
        spell2 = bindSpells[1].GetDisplayName();
        spell3 = bindSpells[2].GetDisplayName();
        spell4 = bindSpells[3].GetDisplayName();

    }

    public void Show(bool show)
    {
        gameObject.SetActive(show);
        // Hiding the page persists pending binding changes and updates the hints.
        if (!show) {
            PlayerPrefs.Save();
            RefreshTipKeys();
        }
    }
}
