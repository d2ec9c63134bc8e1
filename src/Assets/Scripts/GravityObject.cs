/*
 * Drops an object under gravity with a random horizontal drift until a downward ray from origin
 * meets the wall layer. It then snaps onto the hit point, disables itself, fires OnGroundHit and,
 * if set, damages creatures underneath. Speed exposes the current vertical speed.
 */
using UnityEngine;

public class GravityObject : MonoBehaviour
{
    [SerializeField] private float gravityFactor = 1f;
    [SerializeField] private float reachSpeedSpeed = 2f;
    [SerializeField] private RangeFloat startSpeed;
    [SerializeField] private float startPositionOffset;
    [SerializeField] private float horizontalSpeed = 2f;
    [SerializeField] private Transform origin;
    [SerializeField] private bool damageCreatures;
    [SerializeField] private int damage = 30;
    [SerializeField] private string achievementToTrigger = "";

    private float speed;
    private Vector3 sideMovement;

    [SerializeField] private UnityEngine.Events.UnityEvent OnGroundHit;

    public float Speed { get { return speed; } }


    private void Start()
    {
        speed = startSpeed.Random;
        sideMovement.x = Random.Range(-1f, 1f);
        sideMovement.z = Random.Range(-1f, 1f);

        // If both random components come out zero, the drift falls back to the x axis.
        if (sideMovement.magnitude == 0f)
            sideMovement.x = 1f;

        if (startPositionOffset > 0f)
            transform.position = GameUtil.RandomPositionInRange(transform.position, startPositionOffset, startPositionOffset);

        // Without an assigned origin, the ray starts at the object itself.
        if (origin == null)
            origin = transform;
    }

    /// <summary>
    /// Distance from origin to the object, used on landing so the object keeps that same offset
    /// from the hit point.
    /// </summary>
    private Vector3 offset { get { return transform.position - origin.position; } }

    private void FixedUpdate()
    {
        // Speed falls each step until it passes -gravityFactor, which caps the fall speed; with
        // gravityFactor 1, reachSpeedSpeed 2 and a 0.02 s step it drops 0.04 per step.
        if (speed > -gravityFactor)
            speed -= Time.deltaTime * gravityFactor * reachSpeedSpeed;

        Vector3 offset = Vector3.up * speed * Time.deltaTime;
        offset += sideMovement * horizontalSpeed * Time.deltaTime;

        RaycastHit hit;
        // Ground is tested only while falling, and the ray length covers the whole step, including
        // the sideways part.
        if (speed < 0f && Physics.Raycast(origin.position, Vector3.down, out hit, offset.magnitude, (int)Game.Defines.layers.wall))
        {
            transform.position = hit.point + this.offset;
            // Disabling the component stops FixedUpdate, so the landing is handled once.
            enabled = false;
            OnGroundHit.Invoke();

            if (damageCreatures)
            {
                // Creatures hit by a 0.3-radius sphere swept one unit down from one unit above the
                // landing spot take the damage, with origin passed along.
                foreach (RaycastHit hitCreature in Physics.SphereCastAll(transform.position + Vector3.up, 0.3f, Vector3.down, 1, (int)Game.Defines.layers.creature))
                {
                    Creature creature = hitCreature.collider.GetComponent<Creature>();
                    if (creature)
                        creature.Damage(damage, origin);
                }
            }
        }
        else
        {
            transform.position += offset;
        }
    }

    internal void SetSpeed(float val)
    {
        speed = val;
    }
}
