/*
 * Every LateUpdate moves this object to the target's position flattened to height zero; SetTarget
 * changes which transform is followed.
 */
using UnityEngine;

public class FollowTransform : MonoBehaviour
{
    [SerializeField] private Transform target;
    [SerializeField] private bool lockY = true;

    void LateUpdate()
    {
        Vector3 position = target.transform.position;
        position.y = 0;
        transform.position = position;
    }

    public void SetTarget(Transform t)
    {
        target = t;
    }
}
