/*
 * Base class for nodes that pass an on/off power state to a list of target nodes.
 * ActivatePowerNodes and DeactivatePowerNodes set this node's state and call the matching hook on
 * each target. Subclasses override the empty hooks to react, and they decide whether to pass the
 * state on further.
 */
using System.Collections.Generic;
using UnityEngine;

public class PowerNode : MonoBehaviour
{
    [Header("Power Node")]
    protected bool _activated = false;

    public bool PowerNodeActivated
    {
        get { return _activated; }
        private set { ; }
    }

    public int PowerNodesCount
    {
        get { return targetPowerNodes.Count; }
        private set { ; }
    }

    protected List<PowerNode> targetPowerNodes = new List<PowerNode>();

    /// <summary>
    /// Gives subclasses the state as "1" or "0".
    /// </summary>
    protected string ActivatedString
    {
        get 
        {
            if(_activated)
            {
                return "1";
            }

            return "0";
        }
    }

    protected void SetActivationState ( bool activated )
    {
        _activated = activated;
    }

    public void ActivatePowerNodes ()
    {
        _ActivatePowerNodes(true);
    }

    public void DeactivatePowerNodes ()
    {
        _ActivatePowerNodes(false);
    }

    /// <summary>
    /// Skips null targets, including destroyed Unity objects, since those compare equal to null.
    /// Targets are only notified; their own state changes only if their overrides change it.
    /// </summary>
    private void _ActivatePowerNodes ( bool activate )
    {
        _activated = activate;

        if(targetPowerNodes != null)
        {
            foreach ( var target in targetPowerNodes )
            {
                if(target == null)
                {
                    continue;
                }

                if(activate)
                {
                    target.OnPowerNodeActivated();
                }
                else
                {
                    target.OnPowerNodeDeactivated();
                }
            }
        }
    }

    internal virtual void OnPowerNodeReset ()
    {
        
    }

    internal virtual void OnPowerNodeActivated()
    {
        
    }

    internal virtual void OnPowerNodeDeactivated()
    {
        
    }

    internal virtual void OnTargeted ( PowerNode pointer )
    {
        
    }

    internal virtual bool CanPowerNodeTargetBeAdded ( PowerNode target )
    {
        return true;
    }

    /// <summary>
    /// A subclass can refuse a target. Duplicates aren't filtered, and the target is told which
    /// node points at it.
    /// </summary>
    public void AddPowerNodeTarget ( PowerNode target )
    {
        if(!CanPowerNodeTargetBeAdded(target))
        {
            return;
        }

        targetPowerNodes.Add(target);
        target.OnTargeted(this);
    }

    /// <summary>
    /// Returns null for an index past the end instead of throwing.
    /// </summary>
    public PowerNode GetPowerNode ( int index )
    {
        if(targetPowerNodes.Count == 0)
        {
            return null;
        }

        if(index >= targetPowerNodes.Count)
        {
            return null;
        }

        return targetPowerNodes[index];
    }
}
