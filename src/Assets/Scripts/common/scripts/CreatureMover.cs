/*
 * Moves a creature in straight steps of up to 1.5 seconds, either toward a target creature or in
 * one of 16 random directions. It bounces off pathfinding-solid surfaces by negating one part of
 * its direction. When a step's timer runs out, the next step is chosen. After a step toward the
 * target, there is a 30 percent chance to wander instead.
 */
using System.Xml.Serialization;
using UnityEngine;

public class CreatureMover : MonoBehaviour
{
    public float moveSpeed = 5;
    float moveTimer = 0.0f;
    Vector3 direction = Vector3.zero;
    Creature target = null;
    bool movingToTarget = false;

    public Creature Target { get { return target; } }

    void Start()
    {

    }
    public void SetTarget(Creature newTarget)
    {
        target = newTarget;
        // Passing true gives the first step a random timer from 0 to 1.5 seconds instead of the
        // full 1.5.
        MoveTowardsTarget(true);
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 oldDir = transform.forward;
        float moveDist = moveSpeed * Time.deltaTime;

        moveTimer -= Time.deltaTime;
        if (moveTimer<0.0f)
        {
            if (target == null || (movingToTarget && UnityEngine.Random.value<0.3f))
            {
                MoveInRandomDirection();
            }
            else
            {
                MoveTowardsTarget();
            }
        }
        else
        {
            RaycastHit hit;
            // The ray reaches 0.2 past this frame's step, so a wall is found before the creature
            // enters it; on a hit, the creature does not move this frame.
            Physics.Raycast(transform.position, direction, out hit, moveDist + 0.2f, (int)Game.Defines.layers.pathfindingSolid);

            if (hit.collider != null)
            {
                if (Mathf.Abs(hit.normal.x) < Mathf.Abs(hit.normal.z))
                    direction.x *= -1.0f;
                else direction.z *= -1.0f;
            }
            else
                transform.position += moveDist * direction;

        }

    }

    public void MoveTowardsTarget(bool firstTarget=false)
    {
        direction = target.transform.position - transform.position;
        direction.Normalize();
        if (firstTarget)
            moveTimer = UnityEngine.Random.value * 1.5f;
        else moveTimer = 1.5f;
        movingToTarget = true;
    }
    public void MoveInRandomDirection()
    {
        float degree = UnityEngine.Random.Range(0,16) * 22.5f;
        transform.rotation = Quaternion.Euler(Vector3.up * degree);
        direction = transform.forward;
        // The rotation only serves to turn an angle that is a multiple of 22.5 degrees into a
        // direction, and it is reset to zero afterwards.
        transform.rotation = Quaternion.Euler(Vector3.zero);   
        moveTimer = 1.5f;
        movingToTarget = false;
    }
}
