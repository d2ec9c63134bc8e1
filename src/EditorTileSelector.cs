/*
 * A single atlas tile that passes left clicks to the callback given in Setup. Before Setup runs,
 * clicks do nothing.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class EditorTileSelector : MonoBehaviour, IPointerClickHandler
{
	int id;
	UnityAction callback;
	UnityAction callbackRightClick;

    public void Setup(int tileId, UnityAction callbackAction, UnityAction callbackRightClickAction)
	{
		id = tileId;
		callback = callbackAction;
		callbackRightClick = callbackRightClickAction;
	}

    public void OnPointerClick(PointerEventData eventData)
    {
		if(eventData.button == PointerEventData.InputButton.Left)
		{
			if(callback != null)callback();
		}
    }
}
