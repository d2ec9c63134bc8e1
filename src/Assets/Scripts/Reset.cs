/*
 * When powered, calls OnPowerNodeReset on every target node.
 */
using UnityEngine;

public class Reset : PowerNode
{
    internal override void OnPowerNodeActivated()
    {
        foreach (PowerNode powerNode in targetPowerNodes)
            powerNode.OnPowerNodeReset();
    }
}
