/*
 * Moves a small ballistic body by hand in FixedUpdate, applying gravity, horizontal deceleration
 * and raycast collisions against colliderLayers. Floor hits bounce the body and are counted, and
 * after maxBumps hits the body disables itself and reports Sleeping. Falling below y -20 also puts
 * it to sleep. Horizontal hits reflect the body off walls and notify OnBump listeners with the
 * object that was hit and the current bump count. AddForce adds straight to velocity, with no mass
 * involved.
 */
using UnityEngine;
using UnityEngine.Events;

public class Body3D : MonoBehaviour
{
    [SerializeField]
    private float radius;
    [SerializeField]
    private Vector2 bumpFactor = new Vector2(0.9f, 0.6f);
    [SerializeField]
    private int maxBumps = 3;
    [SerializeField]
    private float gravity = 10f;
    [SerializeField]
    private float decceleration = 10f;
    [SerializeField]
    private AudioClip soundBump;

    [SerializeField]
    private LayerMask colliderLayers;

    private Vector3 velocity = Vector3.zero;

    private int bumps = 0;
    public Vector3 Velocity { get => velocity; }

    public Vector3 Direction { get => velocity.normalized; }

    private bool sleeping = false;
    public bool Sleeping { get => sleeping; }

    private UnityEvent<GameObject, int> OnBump;

    public float Radius { get => radius; }

    public void RegisterOnBumpAction(UnityAction<GameObject, int> action)
    {
        // The event is created only when the first listener registers, so OnBump stays null for
        // bodies that no one listens to.
        OnBump ??= new UnityEvent<GameObject, int>();
        OnBump.AddListener(action);
    }

    public void AddForce(Vector3 force)
    {
        velocity += force;
    }

    private void FixedUpdate()
    {
        // APPLY GRAVITY
        velocity.y -= gravity * Time.deltaTime;

        // DECCELERATE TOWARDS 0
        Vector3 xzVel = velocity;
        xzVel.y = 0;
        float xzAmt = xzVel.magnitude;

        // The speed is clamped at zero, so deceleration never reverses the direction; a speed of 3
        // with deceleration 10 and a step of 0.02 becomes 2.8.
        xzAmt = Mathf.Max(xzAmt - decceleration * Time.deltaTime, 0f);
        xzVel = xzVel.normalized * xzAmt;

        velocity.x = xzVel.x;
        velocity.z = xzVel.z;

        RaycastHit hit;
        Vector3 position = transform.position;

        if(transform.position.y < -20f)
        {
            enabled = false;
            sleeping = true;
            return;
        }
        
        // VERTICAL COLLISION CHECKS
        if (Physics.Raycast(transform.position, Vector3.up * Mathf.Sign(velocity.y), out hit, radius + Mathf.Abs(velocity.y) * Time.deltaTime, colliderLayers))
        {
            if (hit.normal.y > 0) //floor
            {
                // The bounce flips and damps the vertical speed: -5 with a factor of 0.6 becomes
                // 3.
                velocity.y *= -bumpFactor.y;
                bumps++;
                // With maxBumps 3 the volume goes 0.8, 0.9, then 1.0 over the three bumps.
                SoundPlayer.PlaySoundOnPosition(soundBump, transform.position, 1f - (maxBumps - bumps) * 0.1f, 1f, 10f);
                
                if (bumps >= maxBumps)
                {
                    enabled = false;
                    velocity.y = 0f;
                    sleeping = true;
                }
            }
            else if (hit.normal.y < -0f) //ceiling
            {
                velocity.y *= -1f;   
            }
            if(hit.normal.y != 0)
            position.y = hit.point.y + hit.normal.y * radius;
        }

        //HORIZONTAL COLLISIONS
        if (Physics.Raycast(transform.position, xzVel.normalized, out hit, radius + xzVel.magnitude * Time.deltaTime, colliderLayers))
        {
            xzVel.x = velocity.x;
            xzVel.z = velocity.z;

            // Only the axes where the wall normal has a noticeable component are reflected and
            // damped by bumpFactor.x, so a diagonal wall reflects both x and z.
            if(Mathf.Abs(hit.normal.x) > 0.1f && hit.normal.x != 0)
            {
                velocity.x *= bumpFactor.x;
                velocity.x *= -1;
                position.x = hit.point.x + hit.normal.x * radius;
            }

            if (Mathf.Abs(hit.normal.z) > 0.1f && hit.normal.z != 0)
            {
                velocity.z *= bumpFactor.x;
                velocity.z *= -1;
                position.z = hit.point.z + hit.normal.z * radius;
            }

            // Listeners are notified on every horizontal ray hit, even when no axis was reflected.
            OnBump?.Invoke(hit.collider.gameObject, bumps);
        }

        position += velocity * Time.deltaTime;
        transform.position = position;
    }
}
