using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

// The host's input script, one command a line: key <KeyCode>, hold <KeyCode> <seconds>, down <KeyCode>, up <KeyCode>,
// click <button text or object name>[#n], type <text>, mouse <x> <y>, scroll <dy>, wait <seconds>, show, quit.
// Keys, the wheel and mouse movement reach both the old Input class and the Input System actions.
public class InputScript
{
    readonly TextWriter output;
    readonly HashSet<string> heldPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    readonly HashSet<string> rebound = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    public InputScript(TextWriter output) { this.output = output; }

    // Runs one command; false when the script asks to quit.
    public bool Execute(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#")) return true;
        int space = line.IndexOf(' ');
        string command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
        string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
        switch (command)
        {
            case "key":
                Press(ParseKey(arg), true);
                PlayerLoopRunner.RunFrame();
                Press(ParseKey(arg), false);
                PlayerLoopRunner.RunFrame();
                break;
            case "hold":
                var parts = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 2) throw new FormatException("hold <KeyCode> <seconds>");
                Press(ParseKey(parts[0]), true);
                PlayerLoopRunner.RunSeconds(ParseSeconds(parts[1]));
                Press(ParseKey(parts[0]), false);
                PlayerLoopRunner.RunFrame();
                break;
            case "down": Press(ParseKey(arg), true); PlayerLoopRunner.RunFrame(); break;
            case "up": Press(ParseKey(arg), false); PlayerLoopRunner.RunFrame(); break;
            case "scroll": Scroll(ParseSeconds(arg)); break;
            case "click": Click(arg); PlayerLoopRunner.RunFrame(); break;
            case "type": Type(arg); PlayerLoopRunner.RunFrame(); break;
            case "mouse": MoveMouse(arg); break;
            case "wait": PlayerLoopRunner.RunSeconds(ParseSeconds(arg)); break;
            case "show": Show(); break;
            case "quit": return false;
            default: output.WriteLine("Unknown command: " + line); break;
        }
        return !Application.QuitRequested;
    }

    static KeyCode ParseKey(string name)
    {
        if (Enum.TryParse(name, true, out KeyCode key)) return key;
        return UnityEngine.Input.KeyFromName(name);
    }

    static float ParseSeconds(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    // ---------- keys ----------

    void Press(KeyCode key, bool down)
    {
        if (down) UnityEngine.Input.SimulateKeyDown(key); else UnityEngine.Input.SimulateKeyUp(key);
        Control(ControlPath(key), down, null);
    }

    // A control of the Input System changed (pressed or released, or a value such as the mouse delta): every enabled action bound to it hears it.
    void Control(string path, bool down, object value)
    {
        if (down) heldPaths.Add(path); else heldPaths.Remove(path);
        // A waiting interactive rebinding takes the next key pressed (and its release), as the Input System's does.
        if (down ? InputActionRebindingExtensions.RebindingOperation.Complete(path) && rebound.Add(path) : rebound.Remove(path)) return;
        foreach (var player in PlayerInput.all.ToArray())
        {
            if (!player || !player.isActiveAndEnabled || player.actions == null) continue;
            foreach (var map in player.actions.actionMaps)
                foreach (var action in map.actions)
                    if (action.enabled) Route(action, path, down, value);
        }
    }

    // A bound control changed: buttons start+perform on press and cancel on release; composites carry their vector.
    void Route(InputAction action, string path, bool down, object value)
    {
        var bindings = action.bindings;
        for (int i = 0; i < bindings.Count; i++)
        {
            var b = bindings[i];
            if (b.isComposite || !string.Equals(b.effectivePath, path, StringComparison.OrdinalIgnoreCase)) continue;
            var control = ControlOf(path);
            if (b.isPartOfComposite)
            {
                var v = CompositeValue(bindings, i, out bool axis);
                object cv = axis ? (object)v.x : v; // a 1DAxis composite carries a float
                if (v == Vector2.zero) Fire(action, InputActionPhase.Canceled, cv, control);
                else { if (!action.IsPressed()) Fire(action, InputActionPhase.Started, cv, control); Fire(action, InputActionPhase.Performed, cv, control); }
            }
            else if (value != null) Fire(action, down ? InputActionPhase.Performed : InputActionPhase.Canceled, value, control);
            else if (down) { Fire(action, InputActionPhase.Started, 1f, control); Fire(action, InputActionPhase.Performed, 1f, control); }
            else Fire(action, InputActionPhase.Canceled, 0f, control);
            return;
        }
    }

    // The 2D vector of the composite that binding i belongs to, from the parts held now (a 1DAxis: its x, negative/positive parts).
    Vector2 CompositeValue(IReadOnlyList<InputBinding> bindings, int i, out bool axis)
    {
        int start = i;
        while (start > 0 && bindings[start].isPartOfComposite) start--;
        axis = string.Equals(bindings[start].path, "1DAxis", StringComparison.OrdinalIgnoreCase);
        var v = Vector2.zero;
        for (int j = start + 1; j < bindings.Count && bindings[j].isPartOfComposite; j++)
        {
            if (!heldPaths.Contains(bindings[j].effectivePath ?? "")) continue;
            switch ((bindings[j].name ?? "").ToLowerInvariant())
            {
                case "up": v.y += 1; break;
                case "down": v.y -= 1; break;
                case "left": case "negative": v.x -= 1; break;
                case "right": case "positive": v.x += 1; break;
                default: v.x += 1; break;
            }
        }
        return v;
    }

    static InputControl ControlOf(string path)
    {
        int slash = path.IndexOf('/');
        InputDevice device = path.StartsWith("<Mouse>") ? Mouse.current : (InputDevice)Keyboard.current;
        return device[path.Substring(slash + 1)];
    }

    // The Unity Events of a PlayerInput: each handler method the action names, on the active components that have it.
    // "Type.Method" is a call wired to that component type: made even while it is disabled and, with no parameter, without the context.
    static void Fire(InputAction action, InputActionPhase phase, object value, InputControl control)
    {
        if (!action.Trigger(phase, value, control)) return;
        var context = new InputAction.CallbackContext(action, phase, value, control, Time.time);
        foreach (var handler in action.handlers)
            foreach (var mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
            {
                int dot = handler.LastIndexOf('.');
                if (!mb || (dot < 0 ? !mb.isActiveAndEnabled : mb.GetType().Name != handler.Substring(0, dot))) continue;
                var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                var m = mb.GetType().GetMethod(handler.Substring(dot + 1), flags, null, new[] { typeof(InputAction.CallbackContext) }, null);
                var m0 = m != null || dot < 0 ? null : mb.GetType().GetMethod(handler.Substring(dot + 1), flags, null, System.Type.EmptyTypes, null);
                if (m == null && m0 == null) continue;
                try { if (m != null) m.Invoke(mb, new object[] { context }); else m0.Invoke(mb, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
    }

    // "<Keyboard>/space", "<Keyboard>/leftShift", "<Mouse>/leftButton"... as the Input System names controls.
    public static string ControlPath(KeyCode key)
    {
        switch (key)
        {
            case KeyCode.Mouse0: return "<Mouse>/leftButton";
            case KeyCode.Mouse1: return "<Mouse>/rightButton";
            case KeyCode.Mouse2: return "<Mouse>/middleButton";
            case KeyCode.Mouse3: return "<Mouse>/backButton";
            case KeyCode.Mouse4: return "<Mouse>/forwardButton";
            case KeyCode.Return: return "<Keyboard>/enter";
            case KeyCode.KeypadEnter: return "<Keyboard>/numpadEnter";
            case KeyCode.LeftControl: return "<Keyboard>/leftCtrl";
            case KeyCode.RightControl: return "<Keyboard>/rightCtrl";
            case KeyCode.BackQuote: return "<Keyboard>/backquote";
        }
        string n = key.ToString();
        if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) return "<Keyboard>/" + (key - KeyCode.Alpha0);
        if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9) return "<Keyboard>/numpad" + (key - KeyCode.Keypad0);
        return "<Keyboard>/" + char.ToLowerInvariant(n[0]) + n.Substring(1);
    }

    // ---------- pointer and text ----------

    static readonly Regex Tags = new Regex("<[^>]*>");
    static string Plain(string text) => Tags.Replace(text ?? "", "").Trim();

    static IEnumerable<TMP_Text> VisibleTexts() =>
        UnityEngine.Object.FindObjectsOfType<TMP_Text>().Where(t => t.isActiveAndEnabled && Plain(t.text).Length > 0);

    static IEnumerable<UnityEngine.UI.Text> VisibleLegacyTexts() =>
        UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().Where(t => t.isActiveAndEnabled && Plain(t.text).Length > 0);

    // "name#n": the n-th (from 1) of the objects that show or bear that name.
    void Click(string what)
    {
        int n = 1, hash = what.LastIndexOf('#');
        if (hash > 0 && int.TryParse(what.Substring(hash + 1), out int index) && index > 0) { n = index; what = what.Substring(0, hash); }
        var matches = VisibleTexts().Where(t => string.Equals(Plain(t.text), what, StringComparison.OrdinalIgnoreCase)).Select(t => t.gameObject)
            .Concat(VisibleLegacyTexts().Where(t => string.Equals(Plain(t.text), what, StringComparison.OrdinalIgnoreCase)).Select(t => t.gameObject))
            .Concat(UnityEngine.Object.FindObjectsOfType<Transform>().Where(tr => tr.gameObject.activeInHierarchy && tr.name == what).Select(tr => tr.gameObject))
            .Distinct().ToList();
        if (matches.Count < n) { output.WriteLine("click: nothing named or labelled '" + what + "'" + (n > 1 ? " #" + n : "")); return; }
        var target = matches[n - 1];
        // As the event system does for a pointer that comes over the object and clicks it: enter, down, up, click.
        var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
        var enter = ExecuteEvents.GetEventHandler<IPointerEnterHandler>(target);
        if (enter != null) ExecuteEvents.Execute(enter, data, ExecuteEvents.pointerEnterHandler);
        var handler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
        if (handler == null) { output.WriteLine("click: '" + what + "' is not clickable"); return; }
        var press = ExecuteEvents.GetEventHandler<IPointerDownHandler>(target);
        if (press != null) { ExecuteEvents.Execute(press, data, ExecuteEvents.pointerDownHandler); ExecuteEvents.Execute(press, data, ExecuteEvents.pointerUpHandler); }
        ExecuteEvents.Execute(handler, data, ExecuteEvents.pointerClickHandler);
    }

    // The mouse pointer to screen pixel x y (origin bottom left); for one frame its movement is the mouse axes (0.1 per pixel,
    // as Unity's "Mouse X"/"Mouse Y") and the value of the actions bound to the mouse delta.
    void MoveMouse(string arg)
    {
        var xy = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (xy.Length != 2) throw new FormatException("mouse <x> <y>");
        var to = new Vector3(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture), 0f);
        var delta = (Vector2)(to - UnityEngine.Input.mousePosition);
        UnityEngine.Input.mousePosition = to;
        UnityEngine.Input.SimulateAxis("Mouse X", delta.x * 0.1f);
        UnityEngine.Input.SimulateAxis("Mouse Y", delta.y * 0.1f);
        Control("<Mouse>/delta", true, delta);
        PlayerLoopRunner.RunFrame();
        Control("<Mouse>/delta", false, Vector2.zero);
    }

    // The mouse wheel turned by dy notches (up when positive): one frame of scroll delta, and the wheel's up/down buttons.
    void Scroll(float dy)
    {
        UnityEngine.Input.SimulateMouseScroll(new Vector2(0f, dy));
        UnityEngine.Input.SimulateAxis("Mouse ScrollWheel", dy * 0.1f);
        string path = dy > 0 ? "<Mouse>/scroll/up" : "<Mouse>/scroll/down";
        Control(path, true, null);
        PlayerLoopRunner.RunFrame();
        Control(path, false, null);
        PlayerLoopRunner.RunFrame();
    }

    void Type(string text)
    {
        var fields = UnityEngine.Object.FindObjectsOfType<TMP_InputField>().Where(f => f.isActiveAndEnabled && f.interactable).ToList();
        var field = fields.FirstOrDefault(f => f.isFocused) ?? fields.FirstOrDefault();
        if (field == null) { output.WriteLine("type: no active input field"); return; }
        try { field.HostType(text); field.HostSubmit(); }
        catch (Exception e) { Debug.LogException(e); } // the field's event handlers, as the event system calls them
    }

    void Show()
    {
        output.WriteLine("[scene] " + SceneManager.GetActiveScene().name);
        foreach (var t in VisibleTexts()) output.WriteLine("[text] " + t.gameObject.name + ": " + Plain(t.text).Replace("\n", " / "));
        foreach (var t in VisibleLegacyTexts()) output.WriteLine("[text] " + t.gameObject.name + ": " + Plain(t.text).Replace("\n", " / "));
    }
}
