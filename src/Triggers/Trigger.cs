/*
 * Keeps a list of objects inside a trigger collider, optionally filtered to one tag, and fires a
 * UnityEvent on each accepted enter and exit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Trigger : MonoBehaviour
{
    [SerializeField]
    private UnityEvent OnTrigger;

    [SerializeField]
    private UnityEvent OnTriggerLeave;

    [SerializeField]
    private string acceptableTag = "";

    /// <summary>
    /// The same object is added once per enter event, for example once for each of its colliders.
    /// Remove takes out only one copy.
    /// </summary>
    private List<GameObject> detected = new List<GameObject>();

    public GameObject GetFirstDetected(GameObject ignoreObject)
    {
        if (detected.Count == 0)
            return null;

        // Returns the first object by entry order that is not ignoreObject, or null if there is
        // none.
        foreach (var obj in detected)
        {
            if (obj == ignoreObject)
                continue;

            return obj;
        }
        return null;
    }

    public void ClearDetected()
    {
        detected.Clear();
    }

    private void OnTriggerEnter(Collider other)
    {
        // An empty acceptableTag accepts every collider.
        if (string.IsNullOrEmpty(acceptableTag) == false && other.tag != acceptableTag)
            return;

        detected.Add(other.gameObject);
        OnTrigger.Invoke();
    }

    private void OnTriggerExit(Collider other)
    {
        if (string.IsNullOrEmpty(acceptableTag) == false && other.tag != acceptableTag)
            return;

        detected.Remove(other.gameObject);
        OnTriggerLeave.Invoke();
    }
}
