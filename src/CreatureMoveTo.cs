/*
 * When activated, it orders every living, active creature in targets to move to its first power
 * node target, or to its own position if it has none. targetIds holds ids for IsId matching, and
 * SetTargets appends to it, keeping any duplicates.
 */
using System.Collections.Generic;

using UnityEngine;

public class CreatureMoveTo : PowerNode
{
    public List<Creature> targets = new List<Creature>();
    public List<string> targetIds = new List<string>();

    public void AddTarget (Creature target)
    {
        targets.Add (target);
    }

    internal override void OnPowerNodeActivated()
    {
        foreach (var target in targets)
        {
            if (!target.Alive || !target.gameObject.activeSelf)
                continue;

            if (PowerNodesCount == 0)
            {
                target.Command_MoveToPosition(transform.position);
            }
            else
            {
                target.Command_MoveToPosition(targetPowerNodes[0].transform.position);
            }
        }
    }

    internal void SetTargets(List<string> tgs)
    {
        foreach (string tg in tgs)
        {
            targetIds.Add(tg);
        }
    }

    internal bool IsId(string uID)
    {
        return targetIds.Contains(uID);
    }
}
