/*
 * Damages creatures and destructables inside a sphere trigger, either once after a short delay or
 * repeatedly on an interval. OnTriggerEnter and OnTriggerExit keep a list of overlapping objects
 * with allowed tags, and Update decides when DamageEveryone runs over that list. DamageEveryone
 * drops dead, destroyed or null entries, skips targets behind a wall, scales damage and push by a
 * distance curve, and plays the hurt sound once if anything was hit. Setup, SetDamage and
 * SetDamageFactor change damage and radius, so they only affect ticks that come after they are
 * called.
 */
using System.Collections.Generic;

using UnityEngine;

public class AreaDamage : MonoBehaviour
{
    public enum Type
    {
        once,
        interval
    }

    [SerializeField]
    private Type type;

    [SerializeField]
    private int damage = 20;

    [SerializeField]
    private float pushForce = 1f;

    [SerializeField]
    private float pushDistance = 0.5f;

    [SerializeField]
    private float interval = 0.5f;

    [SerializeField]
    private int amountOfIntervals = 5;

    [SerializeField]
    private SphereCollider detector;

    [SerializeField]
    private LayerMask hitMask;

    [SerializeField]
    private AudioClip hurtSound;

    [SerializeField]
    private string[] allowedTags;

    /// <summary>
    /// In once mode this short wait gives the trigger callbacks time to fill the list before the
    /// single hit lands.
    /// </summary>
    private float delay = 0.05f;
    private float timer = 0f;
    private int counter = 0;

    private List<GameObject> objects = new List<GameObject>();

    private bool ignoreDamageDistribution = false;

    private void Update()
    {
        if (type == Type.once)
        {
            delay -= Time.deltaTime;
            if (delay < 0f)
            {
                // The detector is switched off before damaging, so no further enter or exit events
                // change the list during the final hit.
                detector.enabled = false;
                DamageEveryone();
                Destroy(gameObject);
            }
        }
        else
        {
            timer += Time.deltaTime;
            if (timer >= interval)
            {
                DamageEveryone();
                // The timer is reset to zero rather than reduced by the interval, so any overshoot
                // from a long frame is dropped.
                timer = 0f;

                // A negative amountOfIntervals means the area never removes itself; with 5
                // intervals of 0.5 s it is destroyed after the fifth tick, about 2.5 s in.
                if (amountOfIntervals >= 0)
                {
                    counter++;
                    if (counter >= amountOfIntervals)
                    {
                        Destroy(gameObject);
                    }
                }
            }
        }
    }

    public void IgnoreDamageDistribution()
    {
        ignoreDamageDistribution = true;
    }

    private void DamageEveryone()
    {
        //check for null / destroyed creatures
        if(objects.Count == 0)
            return;

        for(int i = 0; i < objects.Count; i++)
        {
            if (objects[i] == null)
            {
                objects.RemoveAt(i);
                // Stepping the index back after RemoveAt keeps the element that moved into this
                // slot from being skipped.
                i--;
                continue;
            }

            Creature creature = objects[i].GetComponent<Creature>();
            if (creature && !creature.Alive)
            {
                objects.RemoveAt(i);
                i--;
                continue;
            }

            Destructable destructable = objects[i].GetComponent<Destructable>();
            if(destructable && destructable.IsDestroyed())
            {
                objects.RemoveAt(i);
                i--;
                continue;
            }
        }
        
        bool hit = false;

        foreach (var gameObj in objects)
        {
            if (gameObj == null)
                continue;

            Vector3 dir = gameObj.transform.position - transform.position;
            float distanceToTarget = dir.magnitude;
            dir.Normalize();

            RaycastHit hitTest;
            // The ray starts 0.1 above the centre, and only a hit on the layer named "Default"
            // counts as a wall, so other layers in hitMask do not shield a target.
            Physics.Raycast(transform.position + Vector3.up * 0.1f, dir, out hitTest, distanceToTarget, hitMask);
            if (hitTest.collider && LayerMask.NameToLayer("Default") == hitTest.collider.gameObject.layer)
            {
                //hit a wall
            }
            else
            {

                Creature trg = gameObj.GetComponent<Creature>();
                if (trg)
                {
                    if (!trg)
                        continue;

                    // The curve is sampled at distance over radius: with radius 4 and a target 2
                    // away it is read at 0.5, and if it returns 0.5 then 20 damage becomes 10.
                    float damageFactor = ignoreDamageDistribution ? 1f : Game.Defines.animationCurves.aoeDamageDistribution.Evaluate(distanceToTarget / detector.radius);
                    int value = (int)(damageFactor * damage);
                    // If the truncated damage is zero or less, the target gets neither damage nor
                    // push.
                    if (value <= 0)
                        continue;

                    trg.Damage(value, transform.position, ElementalEffect.none, true, null, null);
                    if (damageFactor > 0 && pushDistance > 0f && pushForce > 0f && trg.CanBePushed)
                        PushManager.Push(gameObj.transform, pushDistance * damageFactor, pushForce *damageFactor, dir, 0.3f);
                    hit = true;
                }
                else
                {
                    Destructable dest = gameObj.GetComponent<Destructable>();
                    if (dest)
                    {
                        float damageFactor = ignoreDamageDistribution ? 1f : Game.Defines.animationCurves.aoeDamageDistribution.Evaluate(distanceToTarget / detector.radius);

                        // For destructables the curve only decides whether they are hit and how
                        // hard they are pushed, because Damage receives the full damage value.
                        if ((int)(damageFactor * damage) <= 0) continue;

                        dest.Damage(damage);
                        if (damageFactor > 0 && pushDistance > 0f && pushForce > 0f && dest.canBePushed)
                            PushManager.Push(gameObj.transform, 1.5f * damageFactor, pushForce * damageFactor, dir, 0.3f);
                        hit = true;
                    }
                }
            }
        }

        if (hit)
        {
            SoundPlayer.PlaySoundOnPosition(hurtSound, transform.position, 1f, 1f, 15f);
        }
    }

    internal void SetDamageFactor(float damageFactor)
    {
        // The result is truncated to an int and compounds on repeated calls, so 20 scaled by 0.75
        // gives 15, and scaling again by 0.75 gives 11.
        damage = (int)(damage * damageFactor);
    }

    private bool IsAllowedTag(string tag)
    {
        // An empty tag list lets every tag through.
        if(allowedTags.Length == 0)
        {
            return true;
        }

        for(int i = 0; i < allowedTags.Length; i++)
        {
            if(allowedTags[i] == tag)
            {
                return true;
            }
        }

        return false;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!IsAllowedTag(other.tag))
        {
            return;
        }

        if(other.gameObject == gameObject)
        {
            return;
        }

        // An object with several colliders is added once for each collider that enters, and it is
        // then processed once for each entry.
        objects.Add(other.gameObject);
    }

    private void OnTriggerExit(Collider other)
    {
        if (!IsAllowedTag(other.tag))
        {
            return;
        }

        if (other.gameObject == gameObject)
        {
            return;
        }

        objects.Remove(other.gameObject);
    }

    internal void Setup(int explodeDamage, float attackRangeRanged, float aoePushForce = -1)
    {
        detector.radius = attackRangeRanged;
        damage = explodeDamage;

        // The default of -1, or any value that is not positive, keeps the push force set in the
        // inspector.
        if(aoePushForce > 0f)
        {
            pushForce = aoePushForce;
        }
    }

    public void SetDamage(int value)
    {
        damage = value;
    }
}
