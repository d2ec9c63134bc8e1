/*
 * Editor-created actor description that extends EntityInfo with an actor type, a range, and flags
 * for triggering, AI obstacles, difficulty and placement.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ActorInfo", menuName = "Wizordum/Actor Info", order = 1)]
public class ActorInfo : EntityInfo
{
    /// <summary>
    /// Only a triggerSwitch actor accepts a trigger, and only from a combination or reset actor.
    /// Every other pairing returns false.
    /// </summary>
    public bool CanBeTriggeredBy(ActorType triggeredBy) {
        if (type == ActorType.triggerSwitch) {
            if (triggeredBy == ActorType.combination || triggeredBy == ActorType.reset)
                return true;
        }
        return false;
    }

    [Header("Actor")]
    public ActorType type = ActorType.none;
    public int subtype;

    public float range = -1f;

    public bool canTriggerObjects;
    public bool canTriggerEnemies;
    public bool canTriggerPickups;
    public bool canBeTriggered;

    public bool aiObstacle;
    public bool canSetDifficulty;

    public bool stickToWall;
    public bool stickToFloor;
    public bool snapToTile;
    public bool ignoreGamePrefab;
}
