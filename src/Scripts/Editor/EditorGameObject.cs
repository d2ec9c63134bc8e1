/*
 * Base behaviour for objects placed in the level editor. Place clears a template flag and then
 * calls the OnPlace hook. The object records mouse hover only when LevelEditor allows its type to
 * be selected. A rotation step wraps at its ends and is turned into a yaw of 45 or 90 degrees per
 * step. Subclasses override Type, the three parameter values, the parameter setters and the
 * selector size to expose their own data.
 */
using UnityEngine;

public class EditorGameObject : MonoBehaviour
{
    /// <summary>
    /// An empty id makes ValidID false.
    /// </summary>
    private string uid = "";

    /// <summary>
    /// The number of distinct orientations. A value of 1 or less turns rotation off, and values
    /// above 4 switch from 90-degree to 45-degree steps.
    /// </summary>
    public int maxRotationSteps = 1;
    private bool template;

    private bool mouseOver;

    protected int rotationStep;

    public virtual int EditorParam1 { get { return 0; } }
    public virtual int EditorParam2 { get { return 0; } }
    public virtual int EditorParam3 { get { return 0; } }

    public int RotationStep { get { return rotationStep; } private set { } }

    public virtual LevelEditorDefines.EditorGameObjectType Type { get { return LevelEditorDefines.EditorGameObjectType.none; } private set { } }

    public string UniqueId { get { return uid; } }

    public bool ValidID { get { return !string.IsNullOrEmpty(uid); } }

    /// <summary>
    /// The flag is cleared before OnPlace runs, so overrides already see the object as placed.
    /// </summary>
    public void Place()
    {
        template = false;

        OnPlace();
    }

    internal virtual void OnPlace()
    {

    }

    private void OnMouseEnter()
    {
        // Hover is not recorded for types the editor does not currently allow to be selected.
        if (!LevelEditor.CanSelectType(Type)) return;

        mouseOver = true;
    }

    private void OnMouseExit()
    {
        mouseOver = false;
    }

    internal virtual float GetSelectorSize()
    {
        return 0.5f;
    }

    private void OnDrawGizmos()
    {
        if (!mouseOver || template)
        {
            return;
        }

        Color markerColor = Color.red;
        markerColor.a = 0.5f;

        Gizmos.color = markerColor;
        Gizmos.color = Color.red;
    }

    /// <summary>
    /// Relative rotation. For example, at step 3 with 4 steps, Rotate(1) asks for 4, which wraps to
    /// 0.
    /// </summary>
    public void Rotate(int steps)
    {
        SetRotation(rotationStep + steps);
    }

    public void SetRotation(int step)
    {
        if (maxRotationSteps <= 1)
            return;

        // Out-of-range steps jump to the opposite end instead of wrapping by modulo. Any negative
        // step becomes the last step, and any step past the end becomes 0. For example, with 4
        // steps, Rotate(-2) from 0 gives 3, not 2.
        if (step < 0)
        {
            rotationStep = maxRotationSteps - 1;
        }
        else if (step > maxRotationSteps - 1)
        {
            rotationStep = 0;
        }
        else
        {
            rotationStep = step;
        }

        // For example, step 3 with 8 steps gives a yaw of 135 degrees, and step 3 with 4 steps
        // gives 270 degrees.
        if (maxRotationSteps > 4)
        {
            transform.localRotation = Quaternion.Euler(Vector3.up * rotationStep * 45);
        }
        else
        {
            transform.localRotation = Quaternion.Euler(Vector3.up * rotationStep * 90);
        }

    }

    public void SetUniqueId(string uniqueId)
    {
        uid = uniqueId;
    }

    #region EDITOR PARAMETERS

    public virtual void SetEditorParameter(int paramId, int param)
    {

    }

    public virtual void ToggleEditorParameter(int paramId)
    {

    }

    #endregion
}
