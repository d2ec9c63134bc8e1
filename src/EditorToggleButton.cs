/*
 * An on/off editor button. Each click or shortcut press flips on, plays a matching sound, shows
 * the pressed look while on, and fires OnClick, so listeners can read On for the new value. It
 * uses the toolbar button's state-and-easing scheme in Update. Here the pressed state stands for
 * on and blocks press, release and hover changes until the toggle turns off. Unlike the
 * mode-switch button, SetState always records leaving pressed, and open editor windows block only
 * the shortcut, not the animation.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class EditorToggleButton : MonoBehaviour,IPointerEnterHandler,IPointerExitHandler,IPointerClickHandler, IPointerDownHandler,IPointerUpHandler
{
	public LevelEditorDefines.EditMode editMode = LevelEditorDefines.EditMode.none;

	public KeyCode shortuctKey = KeyCode.None;

	public UnityEvent OnClick;

	/// <summary>
	/// Reports the value flipped by OnClicked.
	/// </summary>
	public bool On
	{
		get { return on; }
		private set { }
    }

	public UnityEngine.UI.Image icon;
	public bool disabled;

	[Header("Colors")]
	public Color colorNormal;
	public Color colorOver;
	public Color colorPressed;
	public Color colorDisabled;
	public float animationSpeed = 3f;

	LevelEditorDefines.UiElementState previousState = LevelEditorDefines.UiElementState.normal;
	LevelEditorDefines.UiElementState state = LevelEditorDefines.UiElementState.normal;

	float path = 0f;
	bool pointerInside = false;
	bool on = false;

	void Start()
	{
		icon.color = colorNormal;
		if (disabled) Disable(true);
	}

	void Update()
	{
		if (state == LevelEditorDefines.UiElementState.disabled) return;

		// Holding LeftControl suppresses the shortcut.
		if (!Input.GetKey(KeyCode.LeftControl))
		{
			if (Input.GetKeyDown(shortuctKey))
			{
				// Only the shortcut waits for windows to close; the animation below keeps running.
				if (!LevelEditor.AnyWindowOpened()) OnClicked();
			}
		}

		if ((state == LevelEditorDefines.UiElementState.held || state == LevelEditorDefines.UiElementState.pressed) && path < 1)
		{
			path += Time.deltaTime * animationSpeed * 1.5f;
			if (path >= 1)
			{
				path = 1;
			}
		}
		else if (state == LevelEditorDefines.UiElementState.hover && path < 1)
		{
			path += Time.deltaTime * animationSpeed;
			if (path >= 1)
			{
				path = 1;
			}
		}
		else if (state == LevelEditorDefines.UiElementState.normal && path > 0)
		{
			path -= Time.deltaTime * animationSpeed * 1.25f;
			if (path <= 0)
			{
				path = 0;
			}
		}

		transform.localRotation = Quaternion.Euler(Vector3.forward * (-10) * path);
		// After turning off, the pressed tint and scale formulas keep applying as path falls,
		// until the next SetState resets previousState.
		if (previousState == LevelEditorDefines.UiElementState.pressed)
		{
			icon.color = colorNormal + (colorPressed - colorNormal) * path;
			transform.localScale = Vector3.one * (1f + 0.15f * (1 - path));
			return;
		}

		if (state == LevelEditorDefines.UiElementState.held || state == LevelEditorDefines.UiElementState.pressed)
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
		// Every exit from pressed is recorded here; the usePressedState switch of the mode button
		// does not exist in this class.
		if (state == LevelEditorDefines.UiElementState.pressed)
		{
			previousState = state;
		}
		else
		{
			previousState = LevelEditorDefines.UiElementState.normal;
		}
		state = newState;
	}

	void OnClicked()
	{
		// on flips before the sound and Select run. Turning on plays the down sound and enters
		// pressed. Turning off plays the up sound and returns to normal. OnClick listeners then
		// see the new On.
		on = !on;
        SoundPlayer.PlaySound(on ? Game.Sounds.editorButtonDown : Game.Sounds.editorButtonUp, UnityEngine.Random.Range(0.9f, 1.1f));
		Select(on);
		OnClick.Invoke();
	}

	/// <summary>
	/// Press and release play no sound here; the toggle sounds come from OnClicked.
	/// </summary>
	public void OnPointerDown(PointerEventData pointerEventData)
	{
		if (state == LevelEditorDefines.UiElementState.pressed) return;
		if (state == LevelEditorDefines.UiElementState.disabled) return;
		SetState(LevelEditorDefines.UiElementState.held);
	}


	public void OnPointerUp(PointerEventData pointerEventData)
	{
		if (state == LevelEditorDefines.UiElementState.pressed) return;
		if (state == LevelEditorDefines.UiElementState.disabled) return;
		if (!pointerInside) return;
		SetState(LevelEditorDefines.UiElementState.hover);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		// pointerInside is tracked even while on, so a click after re-entering still reaches
		// OnClicked and turns the toggle off.
		pointerInside = true;

		if (state == LevelEditorDefines.UiElementState.pressed) return;

		if (state == LevelEditorDefines.UiElementState.disabled) return;

		SoundPlayer.PlaySound(Game.Sounds.editorHoverSoft, UnityEngine.Random.Range(0.9f, 1.1f));
		SetState(LevelEditorDefines.UiElementState.hover);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		pointerInside = false;

		if (state == LevelEditorDefines.UiElementState.pressed) return;

		if (state == LevelEditorDefines.UiElementState.disabled) return;

		SetState(LevelEditorDefines.UiElementState.normal);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (!pointerInside) return;
		if (state == LevelEditorDefines.UiElementState.disabled) return;
		
		OnClicked();
	}

	public void Disable(bool disable)
	{
		// Disabling leaves on unchanged, and Disable(false) shows the normal look whatever on
		// holds.
		SetState(disable ? LevelEditorDefines.UiElementState.disabled : LevelEditorDefines.UiElementState.normal);
		icon.color = disable ? colorDisabled : colorNormal;
	}

	public void Select(bool select)
	{
		if (select)
		{
			SetState(LevelEditorDefines.UiElementState.pressed);
		}
		else
		{
			SetState(LevelEditorDefines.UiElementState.normal);
		}
	}
}
