/*
 * Provides an edit-menu button that picks a block type for the level editor, with an animated
 * hover and press look. Pointer callbacks and a Shift-plus-key shortcut change a UI state. Update
 * moves a 0-to-1 progress value toward that state and uses it to blend color, scale and optional
 * rotation. Selecting the button puts it in the pressed state and passes its block type to
 * LevelEditor. While pressed, pointer enter, exit, down and up are ignored until Select(false) or
 * Disable changes the state.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Switch block types using the buttons in the level editor's
/// edit mode menu.
/// </summary>
public class EditorSwitchBlockTypeButton : MonoBehaviour, 
    IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler,
    IPointerDownHandler, IPointerUpHandler
{
    public LevelEditorDefines.BlockType blockType;
    public KeyCode shortuctKey;
    public UnityEvent OnClick;
    public Image icon;
    public bool disabled;
    public bool rotationAnimation;

    public float animationSpeed = 3.0f;

    [Header("Colors")]
    public Color colorNormal;
    public Color colorOver;
    public Color colorPressed;
    public Color colorDisabled;

    /// <summary>
    /// Holds pressed only when the last change left the pressed state; every other change sets it
    /// to normal. This lets the pressed look play out after a deselect.
    /// </summary>
    private LevelEditorDefines.UiElementState previousState;
    private LevelEditorDefines.UiElementState state;

    /// <summary>
    /// Animation progress from 0 to 1. It grows 1.5 times faster when pressed, at base speed when
    /// hovered, and shrinks 1.25 times faster when back to normal.
    /// </summary>
    private float path;
    private bool pointerInside;

    // Start is called before the first frame update
    void Start()
    {
        icon.color = colorNormal;
        if (disabled){Disable(true);}
    }

    // Update is called once per frame
    void Update()
    {
        // Disabled buttons neither animate nor react to the shortcut.
        if (state == LevelEditorDefines.UiElementState.disabled)
        {
            return;
        }

        // Allow Shift-Keypress for mouse-free block selection
        if (LevelEditor.GetEditMode() == LevelEditorDefines.EditMode.walls &&
            Input.GetKey(KeyCode.LeftShift) && 
            Input.GetKeyDown(shortuctKey))
        {
            SoundPlayer.PlaySound(
                Game.Sounds.editorButtonDown, 
                UnityEngine.Random.Range(0.9f, 1.1f));
            OnClicked();
        }

        if (state == LevelEditorDefines.UiElementState.held || 
            state == LevelEditorDefines.UiElementState.pressed)
        {
            if (path < 1) 
            {
                path += Time.deltaTime * animationSpeed * 1.5f;

                if (path >= 1){path = 1;}
            }
        }
        else if (state == LevelEditorDefines.UiElementState.hover)
        {
            if (path < 1) 
            {
                path += Time.deltaTime * animationSpeed;

                if (path >= 1){path = 1;}
            }
        }
        else if (state == LevelEditorDefines.UiElementState.normal && path > 0)
        {
            path -= Time.deltaTime * animationSpeed * 1.25f;

            if (path <= 0){path = 0;}
        }

        if (rotationAnimation)
        {
            // Tilts the icon up to -10 degrees around the z axis at full progress.
            transform.localRotation = 
                Quaternion.Euler(Vector3.forward * (-10 * path));
        }

        // our object shrinks several frames after we released it. so wait 
        // for the release animation to finish
        if (previousState == LevelEditorDefines.UiElementState.pressed)
        {
            // Pressed styling blends toward colorPressed and shrinks from 1.15 scale at progress 0
            // to 1.0 at progress 1.
            icon.color = colorNormal + (colorPressed - colorNormal) * path;
            transform.localScale = Vector3.one * (1 + 0.15f * (1-path));
        }
        else
        {
            if (state == LevelEditorDefines.UiElementState.held || 
                state == LevelEditorDefines.UiElementState.pressed)
            {
                icon.color = colorNormal + (colorPressed - colorNormal) * path;
                transform.localScale = Vector3.one * (1 + 0.15f * (1-path));
            }
            else
            {
                // Hover styling blends toward colorOver and grows to 1.15 scale at full progress.
                icon.color = colorNormal + (colorOver - colorNormal) * path;
                transform.localScale = Vector3.one * (1 + 0.15f * path);
            }
        }
    }

    /// <summary>
    /// Sets a new uistate state
    /// </summary>
    /// <param name="newState"></param>
    private void SetState(LevelEditorDefines.UiElementState newState)
    {
        if (state == LevelEditorDefines.UiElementState.pressed)
        {
            this.previousState = state;
        }
        else
        {
            this.previousState = LevelEditorDefines.UiElementState.normal;
        }
        this.state = newState;
    }

    private void OnClicked()
    {
        Select(true);
        OnClick.Invoke();
    }

    public void OnPointerDown(PointerEventData pointerEventData)
    {
        if (state == LevelEditorDefines.UiElementState.pressed) {return;}
        if (state == LevelEditorDefines.UiElementState.disabled) {return;}

        SoundPlayer.PlaySound(
            Game.Sounds.editorButtonDown, 
            UnityEngine.Random.Range(0.9f, 1.1f));
        SetState(LevelEditorDefines.UiElementState.held);
    }

    public void OnPointerUp(PointerEventData pointerEventData)
    {
        if (state == LevelEditorDefines.UiElementState.pressed) {return;}
        if (state == LevelEditorDefines.UiElementState.disabled) {return;}

        // A release outside the button leaves the state unchanged.
        if (!pointerInside) {return;}

        SoundPlayer.PlaySound(
            Game.Sounds.editorButtonUp, 
            UnityEngine.Random.Range(0.9f, 1.1f));
        SetState(LevelEditorDefines.UiElementState.hover);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (state == LevelEditorDefines.UiElementState.pressed) {return;}

        // Tracked even while disabled, so a click after re-enabling knows whether the pointer is
        // over the button.
        pointerInside = true;

        if (state == LevelEditorDefines.UiElementState.disabled) {return;}

        SoundPlayer.PlaySound(
            Game.Sounds.editorHoverSoft, 
            UnityEngine.Random.Range(0.9f, 1.1f),
            UnityEngine.Random.Range(0.9f, 1.1f),
            SoundPlayer.SoundChannelType.general);

        SetState(LevelEditorDefines.UiElementState.hover);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (state == LevelEditorDefines.UiElementState.pressed) {return;}

        pointerInside = false;

        if (state == LevelEditorDefines.UiElementState.disabled) {return;}

        SetState(LevelEditorDefines.UiElementState.normal);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Clicks count only while the pointer is over the button.
        if (!pointerInside) {return;}
        if (state == LevelEditorDefines.UiElementState.disabled) {return;}
        OnClicked();
    }

    public void Disable(bool disable)
    {
        SetState(disable ? LevelEditorDefines.UiElementState.disabled : LevelEditorDefines.UiElementState.normal);
        icon.color = disable ? colorDisabled : colorNormal;
    }

    public void Select(bool select)
    {
        if (select)
        {
            SetState(LevelEditorDefines.UiElementState.pressed);
            // Only selecting tells LevelEditor about the block type; deselecting changes the look
            // only.
            LevelEditor.SetBlockType(this.blockType);
        }
        else
        {
            SetState(LevelEditorDefines.UiElementState.normal);
        }
    }
}
