/*
 * Lets the player rebind one binding of an input action by clicking a menu row. The action is
 * looked up lazily from the asset by map and action name, and LoadSavedKeybind applies a saved
 * override from PlayerPrefs. A click starts an interactive rebinding operation. Its complete and
 * cancel callbacks play a sound, refresh the key label and end binding mode. While binding mode is
 * on, the key label uses its own color and pulses, and hover changes to it are held back.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.Controls;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class KeyBinding : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [SerializeField]
    private TextMeshProUGUI labelDesc;

    [SerializeField]
    private TextMeshProUGUI labelKey;
    /// <summary>
    /// True between StartRebinding and StopKeyBinding. It drives the pulsing key label and the
    /// binding color.
    /// </summary>
    private bool settingKey = false;

    [SerializeField]
    private Color colorMainNormal = Color.yellow;

    [SerializeField]
    private Color colorMainOver = Color.yellow;

    [SerializeField]
    private Color colorKeyNormal = Color.white;

    [SerializeField]
    private Color colorKeyOver = Color.white;

    [SerializeField]
    private Color colorKeyBinding = Color.white;

    [Header("Serious stuff")]
    private InputActionRebindingExtensions.RebindingOperation RebindingOperation;
    public InputActionAsset InputActionAsset;
    private InputAction InputAction;
    private PlayerInput PlayerInput;
    public string MapName;
    public string InputName;

    [Range(0, 10)]
    public int BindingIndex = 0;

    private bool mouseIn = false;

    public Type type;

    public enum Type
    {
        Button,
        Composite
    }

    private void Awake()
    {
        Check();
    }

    /// <summary>
    /// Looks the action up only once. FindAction with false returns null instead of throwing when
    /// the map or action is missing. For map Player and input Jump, the lookup string is
    /// Player/Jump.
    /// </summary>
    private void Check()
    {
        if (InputAction != null) return;
        InputAction = InputActionAsset.FindAction(MapName + "/" + this.InputName, false);
    }

    private string original;
    private InputActionRebindingExtensions.RebindingOperation rebindOperation;

    private void Start()
    {
        labelDesc.color = colorMainNormal;
        labelKey.color = colorKeyNormal;

        InputBindingText(InputAction);
    }

    /// <summary>
    /// Calls Check itself because KeyBindings reads display names from rows gathered with inactive
    /// children included, and their Awake may not have run yet.
    /// </summary>
    public string GetDisplayName()
    {
        Check();
        return InputAction.GetBindingDisplayString(BindingIndex);
    }

    private void InputBindingText(InputAction InputAction)
    {
        labelKey.text = GetDisplayName();
    }

    void Update() {

        if(settingKey) {
            labelKey.alpha = 0.5f + 0.5f * GameUtil.FloatValue(0);
        }


    }

    /// <summary>
    /// Control paths come in the form /Keyboard/q, while binding paths use &lt;Keyboard&gt;/q, so
    /// the device prefix is rewritten before comparing. For example, /Gamepad/buttonSouth becomes
    /// &lt;Gamepad&gt;/buttonSouth. Only the bindings of the asset's first action map are searched.
    /// The first match shows a message, ends binding mode and returns true.
    /// </summary>
    private bool isBindingInUse(string path) {

        var m = InputActionAsset.actionMaps[0];
        
        var bindings = m.bindings;
        string path2 = path;
        path2 = path.Replace("/Keyboard", "<Keyboard>");
        path2 = path2.Replace("/Gamepad", "<Gamepad>");
        path2 = path2.Replace("/Mouse", "<Mouse>");
    
        int idx = 0;
        foreach(var action  in bindings) {
            idx += 1;
            if(action.effectivePath == path2) {
                string s = action.ToDisplayString();
                Debug.Log(action.action + " Is already using the key " + s);
                KeyBindings.ShowMessage("Key '<color=white>" + s + "</color> is already assigned to another action.");
                StopKeyBinding();
                return true;
            }
        }

        return false;
    }

    public void StartRebinding()
    {
        settingKey = true;
        if (type==Type.Button)
        {
            // Waits 0.1 seconds after a matching control for a better candidate. Escape and keys
            // already in use are rejected in OnPotentialMatch before the rebind can complete.
            RebindingOperation = InputAction.PerformInteractiveRebinding()
                .WithTargetBinding(BindingIndex)
                .OnMatchWaitForAnother(0.1f)
                .OnComplete(operation => RebindComplete())
                .OnPotentialMatch(operation =>
                {
                    if (operation.selectedControl.path == "/Keyboard/escape")
                    {
                        operation.Cancel();
                        return;
                    }

                    if (isBindingInUse(operation.selectedControl.path))
                    {
                        operation.Cancel();
                        return;
                    }
                })
                .WithCancelingThrough("<Keyboard>/escape")
                .OnCancel(operation => OnCancelRebind())

                .Start();
        }
        else if (type == Type.Composite)
        {
            // Composite rows are set up the same way, with BindingIndex selecting which binding of
            // the action is replaced.
            RebindingOperation = InputAction.PerformInteractiveRebinding()
                .WithTargetBinding(BindingIndex)
                .OnMatchWaitForAnother(0.1f)
                .OnPotentialMatch(operation =>
                {
                    if (operation.selectedControl.path == "/Keyboard/escape")
                    {
                        operation.Cancel();
                        return;
                    }

                    if (isBindingInUse(operation.selectedControl.path))
                    {
                        operation.Cancel();
                        return;
                    }
                })
                .WithCancelingThrough("<Keyboard>/escape")
                .OnComplete(operation => RebindComplete())
                .OnCancel(operation => OnCancelRebind())
                .Start();
        }

        SetColors(mouseIn);
    }

    /// <summary>
    /// Disposes the operation, so any read of RebindingOperation must happen before this call.
    /// </summary>
    void StopKeyBinding() {
        settingKey = false;
        SetColors(mouseIn);
        RebindingOperation.Dispose();
    }

    void OnCancelRebind() {
        SoundPlayer.PlaySound(Game.Sounds.cancelAction, 0.5f);
        StopKeyBinding();
    }

    /// <summary>
    /// New key has been mapped. Save to player prefs.
    /// </summary>
    private void RebindComplete()
    {
        SoundPlayer.PlaySound(Game.Sounds.confirmAction, 0.5f);
        InputBindingText(InputAction);
        // The override is stored under the action name plus the index, for example Jump2. It must
        // be read before StopKeyBinding disposes the operation.
        PlayerPrefs.SetString(RebindingOperation.action.name + BindingIndex.ToString(), RebindingOperation.action.bindings[BindingIndex].overridePath);
        KeyBindings.HideMessage();
        StopKeyBinding();
    }

    /// <summary>
    /// Restores the path recorded by LoadSavedKeybind, so that method must have run first. It then
    /// saves the resulting override path under the same key.
    /// </summary>
    internal void Reset()
    {
        // bind the key/trigger
        InputAction.ApplyBindingOverride(BindingIndex, original);
        InputBindingText(InputAction);

        PlayerPrefs.SetString(InputAction.name + BindingIndex.ToString(), InputAction.bindings[BindingIndex].overridePath);
    }

    public void LoadSavedKeybind()
    {
        Check();

        if (InputAction.bindings.Count == 0) return;

        var d = InputAction.bindings[BindingIndex].path;
        original = d;
        // The default path is the fallback when nothing was saved, and an empty saved string also
        // falls back to it.
        var g = PlayerPrefs.GetString(InputAction.name + BindingIndex.ToString(), InputAction.bindings[BindingIndex].path);
        if (string.IsNullOrEmpty(g)) g = original;


        // bind the key/trigger
        InputAction.ApplyBindingOverride(BindingIndex, g);
        InputBindingText(InputAction);
    }


    /// <summary>
    /// Hovering picks the over color for the description. During binding mode, the key label
    /// ignores hover and uses the binding color and pulsing alpha; otherwise its alpha returns to
    /// 1.
    /// </summary>
    private void SetColors(bool over)
    {
        this.labelDesc.color = over ? colorMainOver : colorMainNormal;
        if (settingKey)
        {
            this.labelKey.color = colorKeyBinding;
        }
        else
            labelKey.color = over ? colorKeyOver : colorKeyNormal;
        if (settingKey)
        {
            this.labelKey.alpha = 0.5f + 0.5f * GameUtil.FloatValue(0);
        }
        else
            this.labelKey.alpha = 1f;
    }

    private void CancelKey()
    {
        SetColors(mouseIn);
        this.labelKey.alpha = 1f;
        this.settingKey = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        StartRebinding();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        mouseIn = true;
        SetColors(mouseIn);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        mouseIn = false;
        // Leaves the binding-mode look in place. StopKeyBinding recolors later using the updated
        // mouseIn.
        if (settingKey) return;
        SetColors(mouseIn);
    }
}
