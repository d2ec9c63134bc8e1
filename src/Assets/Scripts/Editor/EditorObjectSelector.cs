using UnityEngine;

public class EditorObjectSelector : MonoBehaviour
{
    [SerializeField] MeshRenderer meshRenderer;

    // The currently selected editor object
    private EditorGameObject target;

    /// <summary>
    /// The setter is empty, so assignments to Target have no effect.
    /// </summary>
    public EditorGameObject Target {get => target; private set{}}

    /// <summary>
    /// Clear current selection.
    /// </summary>
    public void DeselectObject()
    {
        target = null;
        ShowMesh(false);
    }

    /// <summary>
    /// Selects the given object.
    /// </summary>
    /// <param name="targetObject"></param>
    /// <returns>
    /// False, if the specified object is the same that is
    /// currently selected. True, for new selections.
    /// </returns>
    public bool SelectObject(GameObject targetObject)
    {
        // ignore sameselections
        if (target != null && target.gameObject == targetObject) {return false;}

        // If there is no EditorGameObject component, this falls back to an EditorDecor component.
        target = targetObject.GetComponent<EditorGameObject>();

        if (target == null)
        {
            target = targetObject.GetComponent<EditorDecor>();
        }


        if (target == null)
        {
            ShowMesh(false);
            return false;
        }

        // Types the editor refuses leave nothing selected and hide the marker.
        if (!LevelEditor.CanSelectType(target.Type))
        {
            target = null;
            ShowMesh(false);
            return false;
        }

        // The marker is scaled on X and Z by the object's selector size. Y stays at 1.
        transform.localScale = 
            new Vector3(target.GetSelectorSize(), 1, target.GetSelectorSize());
        ShowMesh(true);

        return true;
    }

    /// <summary>
    /// Show or hide the selection marker
    /// </summary>
    /// <param name="show"></param>
    public void ShowMesh(bool show)
    {
        if (meshRenderer)
        {
            meshRenderer.enabled = show;
        }
    }
}
