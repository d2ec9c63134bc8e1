/*
 * Manages the level editor's overlay: a column of layer markers, a timed on-screen message, and a
 * canvas that fades according to the shown flag. Start creates the markers and highlights the
 * ground layer. Marker clicks go to LevelEditor.ToggleLayer, and SelectLayerMarker highlights one
 * marker by layer index. The static Shown property and Show method act on the instance registered
 * in Awake.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EditorUI : MonoBehaviour
{
	static EditorUI instance;

	public static bool Shown { get { return instance.shown; } }

	public CanvasGroup canvasGroup;

	[Header("Layer Marker")]
	public RectTransform layerMarkersCollection;
	public GameObject prefabLayerMarker;

	public TextMeshProUGUI labelScreenMessage;

	public EditorLoading loading;

	public Color colorMessage = Color.white;
	public Color colorError = Color.white;

	List<Image> layerMarkers = new List<Image>();

	bool shown = true;

	float screenMessageTimer = 0f;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		instance = null;
	}

	void Start()
	{
		int layerMarkersCount = 6;

        // The inclusive bound makes seven markers. Marker i toggles layer 6 - i, so the first
        // child is layer 6 and the last is layer 0.
        for (int i = 0; i <= layerMarkersCount; i++)
        {
			int idx = i;
			GameObject g = Instantiate(prefabLayerMarker, layerMarkersCollection);
			layerMarkers.Add(g.GetComponent <Image>());

			g.GetComponent<EditorLayerMarker>().SetToggleAction(() => OnLayerToggled(layerMarkersCount - idx));
        }

		SelectLayerMarker(LevelEditor.GroundLayerIndex);
		loading.Initialize();
    }

	void Update()
	{
		if (shown)
		{
			if (canvasGroup.alpha < 1f) canvasGroup.alpha += Time.deltaTime * 3f;
		}
		else
		{
			if (canvasGroup.alpha > 0f) canvasGroup.alpha -= Time.deltaTime * 4f;
		}

		// Counting stops once the timer drops below zero, so the hide runs once per message. A
		// zero duration hides the message on the next frame.
		if (screenMessageTimer >= 0f)
		{
			screenMessageTimer -= Time.deltaTime;
			if (screenMessageTimer <= 0f)
			{
				(labelScreenMessage.transform.parent.gameObject).SetActive(false);
			}
		}
	}

	public void SelectLayerMarker(int layerIndex)
	{		
        int count = layerMarkers.Count;

        for (int idx = 0; idx < count; idx++)
        {
            // Walks the list backwards to match Start's numbering. Layer 0 lights list index 6,
            // the marker that toggles layer 0, drawing it black at 1.5 times size; all other
            // markers are set to clear.
            Image m = layerMarkers[count - idx - 1];
            m.color = (layerIndex == idx) ? Color.black : Color.clear;
            m.transform.localScale = (layerIndex == idx) ? Vector3.one * 1.5f : Vector3.one;
        }        
	}

	public void ShowScreenMessage(string message, float duration, Notification.Type type = Notification.Type.message)
	{
		// Only warning uses colorError; every other type uses colorMessage.
		labelScreenMessage.color = (type == Notification.Type.warning) ? colorError : colorMessage;
		labelScreenMessage.text = message;
		screenMessageTimer = duration;
		labelScreenMessage.transform.parent.gameObject.SetActive(true);
	}

	public void OnLayerToggled(int layerId)
	{
		LevelEditor.ToggleLayer(layerId);
    }

	public static void Show(bool show, bool instant = false)
	{
		instance.shown = show;
		// instant snaps the alpha. Otherwise Update fades it in at 3 per second or out at 4 per
		// second.
		if (instant) instance.canvasGroup.alpha = show ? 1f : 0f;
		instance.canvasGroup.transform.gameObject.SetActive(show);
	}
}
