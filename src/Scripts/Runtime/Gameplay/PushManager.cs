/*
 * Moves transforms along a straight horizontal push, stops them short of walls and can damage a
 * creature that slams into one. The static Push methods raycast ahead and fill a pooled PushData
 * entry with the start, end and speed. They also lock the player's input if the target is tagged
 * Player. Update then advances every occupied entry each frame, applies wall damage when a push
 * ends and releases the entry by clearing its transform.
 */
using System.Collections.Generic;
using UnityEngine;

public class PushManager : MonoBehaviour
{
    public class PushData
    {
        public Transform transform;
        public float timer = 0;
        public float distance = 1f;
        public float speed = 2f;
        public float damage;

        public Vector3 direction;
        public Vector3 startPosition;
        public Vector3 endPosition;
        public bool hitWall = false;
        /// <summary>
        /// Fraction of the requested distance actually travelled before an obstacle, 1 when the
        /// path is clear; it selects the curve and scales the wall damage.
        /// </summary>
        public float pathToMakeFactor = 1f;
    }

    private List<PushData> pushData = new List<PushData>();

    public AnimationCurve pushCurve;
    public AnimationCurve pushCurveSmooth; 

    /// <summary>
    /// Set by the PushManager that ran Awake most recently; the static Push methods go through it.
    /// </summary>
    private static PushManager instance = null;

    /// <summary>
    /// Threshold on pathToMakeFactor: pushes covering more than 0.7 of their distance use the
    /// smooth curve, and only pushes covering less than 0.7 can deal wall damage.
    /// </summary>
    private static readonly float roughEdge = 0.7f;

    private void Awake()
    {
        instance = this;

        // Prewarms ten slots; GetFreePushData adds more when all are busy, and the list never
        // shrinks.
        for (int i = 0; i < 10; i++)
            pushData.Add(new PushData());
    }

    private void Update()
    {
        for(int i = 0; i < pushData.Count; i++)
        {
            PushData pd = pushData[i];

            // A null transform marks a free slot.
            if (pd.transform == null) continue;

            // Uses scaled time, so pushes freeze when timeScale is 0; the timer runs from 0 upward
            // and the curve input is clamped at 1.
            pd.timer += Time.deltaTime * pd.speed;

            Vector3 newPos = Vector3.zero;
            if (pd.pathToMakeFactor > roughEdge)
            {
                // smooth
                newPos =
                    pd.startPosition +
                    (pd.endPosition - pd.startPosition) *
                    pushCurveSmooth.Evaluate(Mathf.Min(1f, pd.timer));
            }
            else
            {
                // rough
                newPos =
                    pd.startPosition +
                    (pd.endPosition - pd.startPosition) *
                    pushCurve.Evaluate(Mathf.Min(1f, pd.timer));
            }

            // Height comes from the transform's current position, so the push only moves it
            // horizontally.
            newPos.y = pd.transform.position.y;

            pd.transform.position = newPos;

            if (pd.timer >= 1f)
            {
                // give damage on wall hit

                if (pd.hitWall && pd.damage > 0f && pd.pathToMakeFactor < roughEdge)
                {
                    // Damage grows the earlier the wall stops the push: pushDistance 4 stopped
                    // after 1 unit gives a factor of 0.25 and a ratio of 1 - 0.25/0.7 ≈ 0.64, so
                    // damage 10 becomes (int)6.4 = 6.
                    float damageRatio = 1f - pd.pathToMakeFactor / roughEdge;
                    int damage = Mathf.Clamp((int) (damageRatio * pd.damage), 0, (int) pd.damage);

                    if (damage > 0)
                    {
                        Creature c = pd.transform.GetComponent<Creature>();

                        if (c)
                        {
                            // The hit source passed is the position minus the push direction, the
                            // side the creature was pushed from.
                            c.Damage(damage, pd.transform.position - pd.direction, ElementalEffect.none, true);

                            SoundPlayer.PlaySoundOnPosition(
                                ref Game.Sounds.bodyHitWall,
                                c.transform.position,
                                1f,
                                Random.Range(0.9f, 1.1f),
                                5f);
                        }
                    }
                }

                // Unlocks the input that Push locked for the player.
                if (pd.transform.tag == "Player")
                {
                    Level.GetPlayer().LockInput(false);
                }

                // Frees the slot for GetFreePushData.
                pd.transform = null;
            }
        }
    }

    public static void PushWithDamageForce(
        Transform transform,
        float pushDistance,
        float pushSpeed,
        Vector3 pushDirection,
        float damage,
        float pushOffsetSaveMargin = 0.3f)
    {
        PushData pd = Push(transform, pushDistance, pushSpeed, pushDirection, pushOffsetSaveMargin);
        // Has to come after Push, which resets damage to 0.
        pd.damage = damage;
    }

    public static PushData Push(Transform transform, float pushDistance, float pushSpeed, Vector3 pushDirection, float pushOffsetSaveMargin = 0.3f)
    {
        PushData pd = instance.GetFreePushData();

        pd.transform = transform;
        pd.distance = pushDistance;
        pd.damage = 0f;

        RaycastHit hitWall;
        // Both rays start 0.1 above the transform and reach the full push distance. The first
        // checks the wall layer; the second checks the path-blocking layer, where only colliders
        // tagged Wall count.
        Physics.Raycast(transform.position + Vector3.up * 0.1f, pushDirection, out hitWall, pushDistance, (int) Game.Defines.layers.wall);

        RaycastHit hitPath;
        Physics.Raycast(transform.position + Vector3.up * 0.1f, pushDirection, out hitPath, pushDistance, (int) Game.Defines.layers.blockPlayerPath);

        bool isHittingWall = hitWall.collider;
        bool isHittingPath = hitPath.collider && hitPath.collider.tag == "Wall";
        
        pd.startPosition = transform.position;

        if (isHittingWall || isHittingPath)
        {
            Vector3 hitPoint = isHittingWall ? hitWall.point : hitPath.point;
            if(isHittingWall && isHittingPath)
            {
                // When both rays hit, the nearer hit decides the stop point and whether it counts
                // as a wall hit; a nearer path-blocker hit never causes damage.
                hitPoint = hitWall.distance < hitPath.distance ? hitWall.point : hitPath.point;
            }

            pd.hitWall = isHittingWall;
            if (isHittingWall && isHittingPath)
            {
                pd.hitWall = hitWall.distance < hitPath.distance;
            }

            // Stops short of the hit by the margin along the push direction so the transform does
            // not end inside the obstacle.
            pd.endPosition = hitPoint - pushDirection * pushOffsetSaveMargin;
            pd.endPosition.y = Mathf.Round(pd.endPosition.y);

            pd.distance = (pd.startPosition - pd.endPosition).magnitude;
            // Scaling speed this way keeps the same units per second as an unblocked push. At
            // distance 4 and speed 2 a push lasts 0.5 s; if blocked after 1 unit, the speed
            // becomes 8, so the 1 unit takes 0.125 s.
            pd.speed = pushDistance / pd.distance * pushSpeed;

            pd.pathToMakeFactor = pd.distance / pushDistance;
        }
        else
        {
            pd.hitWall = false;

            pd.endPosition = transform.position + (pushDistance * pushDirection);
            pd.speed = pushSpeed;
            pd.pathToMakeFactor = 1f;
        }

        pd.timer = 0f;

        if (transform.tag == "Player")
        {
            // The player cannot steer during a push; Update unlocks input when the push completes.
            Level.GetPlayer().LockInput(true);
        }

        return pd;
    }

    private PushData GetFreePushData()
    {
        foreach (var pd in pushData)
        {
            if (pd.transform == null)
                return pd;
        }

        PushData newData = new PushData();
        pushData.Add(newData);

        return newData;
    }
}
