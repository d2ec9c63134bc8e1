/*
 * Spins the object about its local up axis at _speed degrees per second and, when a follow
 * transform is set, copies that transform's position every frame.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
    [SerializeField] private float speed = 40;
    [SerializeField] Transform followTransform;

    /// <summary>
    /// Returns the inspector value; SetSpeed changes only the runtime copy in _speed.
    /// </summary>
    public float StartSpeed
    {
        get { return speed; }
    }

    float _speed;
    private void Start()
    {
        _speed = speed;
    }

    private void Update()
    {      
        transform.Rotate(Vector3.up * Time.deltaTime * _speed, Space.Self);
        if(followTransform)transform.position = followTransform.transform.position;
    }

    public void SetFollowTransform(Transform target)
    {
        followTransform = target;
    }

    public void SetSpeed(float newSpeed)
    {
        _speed = newSpeed;
    }
}
