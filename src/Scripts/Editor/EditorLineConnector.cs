/*
 * Draws an arrowed line between two transforms, both lifted by heightOffset, and follows them
 * every frame. Setup, SetOrigin and SetTarget set the ends. Update does nothing until both ends
 * exist; then it pulls each end 0.25 units toward the other and places the arrow head at the
 * target end, facing the target.
 */
using UnityEngine;

public class EditorLineConnector : MonoBehaviour
{
    public float heightOffset = 0.5f;

    public LineRenderer line;


    private Transform t1;
    private Transform t2;

    public Transform arrow;

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(t1 == null || t2 == null)
        {
            return;
        }

        Vector3 p1 = t1.position + Vector3.up * heightOffset;
        Vector3 p2 = t2.position + Vector3.up * heightOffset;
        Vector3 dir = (p2 - p1).normalized;


        line.SetPosition(0, p1 + dir * 0.25f);
        line.SetPosition(1, p2 - dir * 0.25f);
        arrow.position = p2 - dir * 0.25f;

        arrow.LookAt(p2);

        // The line appears on the first frame in which both ends are set.
        if (!line.enabled)
            line.enabled = true;
    }

    public void Setup(Transform origin, Transform target)
    {
        this.t1 = origin;
        this.t2 = target;
    }

    public void SetTarget(Transform target)
    {
        t2 = target;
    }

    public void SetOrigin(Transform origin)
    {
        t1 = origin;

        arrow.LookAt(t2);
    }

    public bool IsTarget(Transform target)
    {
        return t2 == target;
    }
}
