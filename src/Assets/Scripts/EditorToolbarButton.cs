/*
 * Animates a toolbar icon in response to pointer events and fires OnClick when a click lands on
 * it. The pointer handlers only switch an internal state (normal, hover, held, disabled) and play
 * sounds. Update then eases a 0 to 1 progress value toward that state each frame and derives the
 * icon's tint, rotation and scale from it. Disable stops that animation and applies the disabled
 * tint. SetNotification shows or hides an overlay that reuses the icon's sprite.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class EditorToolbarButton : MonoBehaviour,IPointerEnterHandler,IPointerExitHandler,IPointerClickHandler,IPointerDownHandler,IPointerUpHandler
{
	public UnityEvent OnClick;

	public UnityEngine.UI.Image icon;
	public bool disabled;
	public UnityEngine.UI.Image iconOverlay;

	[Header("Colors")]
	public Color colorNormal;
	public Color colorOver;
	public Color colorPressed;
	public Color colorDisabled;
	public float animationSpeed = 3f;

	/// <summary>
	/// Written only through SetState. Disabled blocks every handler, except that enter and exit
	/// still update pointerInside.
	/// </summary>
	LevelEditorDefines.UiElementState state = LevelEditorDefines.UiElementState.normal;

	/// <summary>
	/// Animation progress is clamped to 0..1. At 0 the button has its resting look; at 1 it has the
	/// full hover or press look.
	/// </summary>
	float path = 0f;
	bool pointerInside = false;

	void Start()
	{
		icon.color = colorNormal;
		// The disabled Inspector flag is read only here; later changes must go through Disable.
		if (disabled) Disable(true);
		iconOverlay.sprite = icon.sprite;
	}

	void Update()
	{
		// While disabled, the transform keeps whatever the last animated frame left, and the tint
		// stays as Disable set it.
		if(state == LevelEditorDefines.UiElementState.disabled) return;

        // Rates differ by state. With animationSpeed 3, held climbs 4.5 per second (about 0.22 s
        // to full), hover climbs 3 per second, and normal falls 3.75 per second.
        if (state == LevelEditorDefines.UiElementState.held && path < 1.0f)
        {
            path += Time.deltaTime * animationSpeed * 1.5f;
            if (path >= 1.0f)
            {
                path = 1.0f;
            }
        }
        else if (state == LevelEditorDefines.UiElementState.hover && path < 1.0f)
        {
            path += Time.deltaTime * animationSpeed;
            if (path >= 1.0f)
            {
                path = 1.0f;
            }
        }
        else if (state == LevelEditorDefines.UiElementState.normal && path > 0.0f)
        {
            path -= Time.deltaTime * animationSpeed * 1.25f;
            if (path <= 0.0f)
            {
                path = 0.0f;
            }
        }

        // Tilts the icon up to -10 degrees about z as path reaches 1.
        transform.localRotation = Quaternion.Euler(Vector3.forward * (-10) * path);

        // Held shrinks the icon as path grows (scale 1.15 at 0, 1.0 at 1), while hover grows it
        // (1.0 to 1.15). Going from a settled hover to held keeps path at 1, so the full press
        // tint appears at once.
        if (state == LevelEditorDefines.UiElementState.held)
        {
			icon.color = colorNormal + (colorPressed - colorNormal) * path;
			transform.localScale = Vector3.one * (1f + 0.15f * (1 - path));
			return;
        }

        icon.color = colorNormal + (colorOver - colorNormal) * path;
        transform.localScale = Vector3.one * (1f + 0.15f * path);
    }

	void SetState(LevelEditorDefines.UiElementState newState)
	{
		state = newState;
	}

	public void OnPointerDown(PointerEventData pointerEventData) 
	{
		if (state == LevelEditorDefines.UiElementState.disabled) return;

		SoundPlayer.PlaySound(Game.Sounds.editorButtonDown, SoundPlayer.SoundChannelType.ui, UnityEngine.Random.Range(0.9f, 1.1f));
		SetState(LevelEditorDefines.UiElementState.held);
	}


	public void OnPointerUp(PointerEventData pointerEventData) 
	{
		if (state == LevelEditorDefines.UiElementState.disabled) return;
		// A release after the pointer has left does nothing, because exit already set the state
		// back to normal.
		if (!pointerInside) return;

		SoundPlayer.PlaySound(Game.Sounds.editorButtonUp, SoundPlayer.SoundChannelType.ui, UnityEngine.Random.Range(0.9f, 1.1f));
		SetState(LevelEditorDefines.UiElementState.hover);
	}

	public void OnPointerEnter(PointerEventData eventData) 
	{
		pointerInside = true;
		if (state == LevelEditorDefines.UiElementState.disabled) return;

		SoundPlayer.PlaySound(Game.Sounds.editorHoverSoft, SoundPlayer.SoundChannelType.ui, UnityEngine.Random.Range(0.9f, 1.1f));
		SetState(LevelEditorDefines.UiElementState.hover);
	}

	public void OnPointerExit(PointerEventData eventData)
    {
        pointerInside = false;
        if (state == LevelEditorDefines.UiElementState.disabled) return;
        
        SetState(LevelEditorDefines.UiElementState.normal);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (state == LevelEditorDefines.UiElementState.disabled) return;
		// The pointer must still be inside, so pressing and then dragging off the button fires no
		// OnClick.
		if (!pointerInside) return;

        OnClick.Invoke();
	}

	public void Disable(bool disable)
	{
		SetState(disable ? LevelEditorDefines.UiElementState.disabled : LevelEditorDefines.UiElementState.normal);
		icon.color = disable ? colorDisabled : colorNormal;
	}

	public void SetNotification(bool set)
	{
		iconOverlay.gameObject.SetActive(set);
	}
}
