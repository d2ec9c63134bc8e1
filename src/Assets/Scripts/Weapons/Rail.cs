/*
 * Fires an instant line shot and then flies a visual along it. Setup raycasts the solid-collision
 * layer to find where the line stops, collects the objects-layer hits up to that point, and sorts
 * them nearest first. It then damages creatures and destructables, triggers switches, and stops
 * once piereceEnemyAmount hits have counted. FixedUpdate then moves the transform from origin to
 * the stop point and disables the component on arrival. IgnoreDamage and SetMaxDistance only take
 * effect on a later Setup call.
 */
using UnityEngine;
using System.Collections.Generic;

public class Rail : MonoBehaviour
{
    [SerializeField] private float speed = 20;
    [SerializeField] private float maxDistance = 50;
    [SerializeField] private ParticleSystem particles;
    [SerializeField] private bool spawnHitFx;
    [SerializeField] private GameObject wallHitPrefab;
    /// <summary>
    /// Stop point of the line: the wall hit point, or origin plus direction times maxDistance when
    /// nothing solid is hit.
    /// </summary>
    private Vector3 target;
    private Vector3 direction;
    [SerializeField] private int piereceEnemyAmount;
    private bool ignoreDamage;

    public void IgnoreDamage()
    {
        ignoreDamage = true;
    }

    public void SetMaxDistance(float distance)
    {
        maxDistance = distance;
    }

    int damage = 10;

    /// <summary>
    /// Setup resets this to maxDistance, so the first FixedUpdate compares against the full line
    /// length.
    /// </summary>
    float distanceToTarget = 1000;

    public void Setup(Vector3 origin, Vector3 direction, int damage)
    {
        if (wallHitPrefab == null)
        {
            wallHitPrefab = Game.Defines.hitStoneObjectFx;
        }

        this.damage = damage;
        this.direction = direction;
        RaycastHit _hit;
        Physics.Raycast(origin, direction, out _hit, maxDistance, (int) Game.Defines.layers.solidCollision);
        if (_hit.collider)
        {
            target = _hit.point;
            // Shortening the range to the wall keeps the object raycast below from reaching past
            // it.
            maxDistance = (target - origin).magnitude;
        }
        else
        {
            target = origin + (direction * maxDistance);
        }

        distanceToTarget = maxDistance;
        transform.position = origin;
        particles.Clear();

        // With damage ignored, only the travel visual runs: there are no hits and no wall effect
        // at target.
        if (ignoreDamage)
            return;

        RaycastHit[] allHits = Physics.RaycastAll(origin, direction, maxDistance,(int)Game.Defines.layers.objects);

        List<RaycastHit> hitsByDistance = new List<RaycastHit>();
        // Insertion sort by hit distance, because RaycastAll returns hits in no set order.
        // Example: distances 5, 2 and 8 give [5]. Then 2 is inserted at index 0, giving [2, 5].
        // Then 8 reaches the last index and is appended, giving [2, 5, 8].
        foreach (var hit in allHits)
        {
            if(hitsByDistance.Count <= 0)
            {
                hitsByDistance.Add(hit);
            }
            else
            {
                for(int i = 0; i < hitsByDistance.Count; i++)
                {
                    //First sorted index by distance!
                    if(hit.distance < hitsByDistance[i].distance)
                    {
                        hitsByDistance.Insert(i, hit);
                        break;
                    }
                    //last index
                    else if(i == hitsByDistance.Count - 1)
                    {
                        hitsByDistance.Add(hit);
                        break;
                    }
                }
            }
        }

        //adding extra collider to ensure they are hitting the destructable :)
        if (_hit.collider && _hit.collider.tag == "Dest")
        {
            // Appending keeps the list in order, because maxDistance now equals the wall distance
            // and no object hit lies farther than that.
            hitsByDistance.Add(_hit);
        }

        int amountOfHits = 0;

        // Dead creatures and already destroyed destructables are skipped without counting.
        // Switches are triggered but don't count toward the pierce limit.
        for(int hitIndex = 0; hitIndex < hitsByDistance.Count; hitIndex++)
        {
            var hit = hitsByDistance[hitIndex];
            Creature creature = hit.collider.GetComponent<Creature>();
            if (creature)
            {
                if (!creature.Alive)
                    continue;

                creature.Damage(damage, transform.position, ElementalEffect.none, true, null, null);
                if(creature.info.fxHit)
                    Instantiate(creature.info.fxHit, hit.point - direction * 0.1f, Quaternion.identity);

                if(creature.CanBePushed)
                    PushManager.Push(creature.transform, .5f, 7f, direction, .3f);
                amountOfHits++;
            }

            if (creature == null)
            {
                Destructable destructable = hit.collider.GetComponent<Destructable>();
                if (destructable)
                {
                    if (destructable.IsDestroyed())
                        continue;

                    destructable.Damage(damage);
                    Instantiate(wallHitPrefab, hit.point - direction*0.1f, Quaternion.identity);
                    amountOfHits++;
                }
            }

            if (creature == null)
            {
                ShootableSwitch shootableSwitch = hit.collider.GetComponent<ShootableSwitch>();
                if (shootableSwitch)
                {
                    shootableSwitch.Hit();
                }
            }

            // Returning here skips the wall effect at target. With piereceEnemyAmount at 0, the
            // loop ends after the first entry, whether it counted or not.
            if (amountOfHits >= piereceEnemyAmount)
                return;

        }
        // Reached only when the pierce limit was never met.
        Instantiate(wallHitPrefab, target - direction * 0.1f, Quaternion.identity);
    }

    private float GetDistanceToTarget()
    {
        return Vector3.Distance(transform.position, target);
    }

    private void FixedUpdate()
    {
        float lastDistance = distanceToTarget;
        transform.position += direction * speed * Time.deltaTime;
        distanceToTarget = GetDistanceToTarget();
        // Distance stops shrinking once a step passes target. Example: speed 20 with a 0.02 step
        // moves 0.4 per tick. From 1.0 away the distances are 0.6, then 0.2, then 0.2 again past
        // target, which snaps the visual to target and ends travel.
        if (distanceToTarget >= lastDistance)
        {
            transform.position = target;
            particles.Stop();
            enabled = false;
        }
    }
}
