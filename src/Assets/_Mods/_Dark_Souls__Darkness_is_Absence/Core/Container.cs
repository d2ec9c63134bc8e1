/*
 * Holds a display name, an item capacity and a pickup list; Empty is true when the list holds
 * none.
 */
using System.Collections.Generic;
using UnityEngine;

public class Container : MonoBehaviour
{
	public string displayName = "Container";
	public int maxItems = 1;
	public List<PickupInfo> items;
	public bool Empty
	{
		get
		{
			return items.Count == 0;
		}
	}
}
