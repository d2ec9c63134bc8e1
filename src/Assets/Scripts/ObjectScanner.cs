/*
 * Tracks the game objects inside a trigger collider, filtered by tag and layer name, and notifies
 * registered listeners once for each newly entered object. Objects are dropped on trigger exit, by
 * RemoveTarget or by Clear.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;


public class ObjectScanner : MonoBehaviour
{
    [SerializeField] private SphereCollider detector;
    [SerializeField] private string[] allowedTags;
    [SerializeField] private string[] ignoreTags;
    [SerializeField] private List<string> ignoreLayer;

    /// <summary>
    /// Created only on the first registration, so it stays null when no one listens.
    /// </summary>
    private UnityEvent<GameObject> OnObjectEnter;

    [System.NonSerialized] public List<GameObject> objects = new List<GameObject>();

    public int ObjectsCount
    {
        get { return objects.Count; }
    }

    public float Radius
    {
        get
        {
            // Falls back to a radius of 1 when no detector is assigned.
            if (!detector) return 1f;
            else return detector.radius;
        }
    }

    public void RegisterOnObjectEnterEvent(UnityAction<GameObject> action)
    {
        if (OnObjectEnter == null) OnObjectEnter = new UnityEvent<GameObject>();
        OnObjectEnter.AddListener(action);
    }

    private bool IsAllowedTag(string tag)
    {
        // An empty allow list accepts every tag.
        if (allowedTags.Length == 0) return true;

        for (int t = 0; t < allowedTags.Length; t++)
            if (allowedTags[t] == tag) return true;

        return false;
    }

    private bool IsIgnoredTag(string tag)
    {
        if (ignoreTags.Length == 0) return false;

        for (int t = 0; t < ignoreTags.Length; t++)
            if (ignoreTags[t] == tag) return true;

        return false;
    }

    private void OnTriggerEnter(Collider other)
    {  
        // Filters run in this order: allowed tags, ignored tags, the scanner's own object, ignored
        // layer names, then duplicates. An object that enters through several colliders is listed
        // and announced only once.
        if (!IsAllowedTag(other.tag)) return;
        if (IsIgnoredTag(other.tag)) return;
        if (other.gameObject == gameObject) return;

        if (ignoreLayer.Count > 0)
        {
            string layerName = LayerMask.LayerToName(other.gameObject.layer);

            if (ignoreLayer.Contains(layerName)) return;
        }

        if (objects.Contains(other.gameObject)) return;

        objects.Add(other.gameObject);
        
        if (OnObjectEnter != null) OnObjectEnter.Invoke(other.gameObject);
    }

    private void OnTriggerExit(Collider other)
    {
        // Exit checks tags but not layers; Remove does nothing for an object that was never
        // listed.
        if (!IsAllowedTag(other.tag)) return;
        if (IsIgnoredTag(other.tag)) return;

        objects.Remove(other.gameObject); 
    }

    public void RemoveTarget(GameObject target)
    {
        objects.Remove(target);
    }

    internal void Clear()
    {
        objects.Clear();
    }
}
