/*
 * Passes power changes on to its target nodes. In once mode it ignores activation after it has
 * been marked activated, and it saves that state.
 */
using UnityEngine;
using UnityEngine.Events;

public class Relay : PowerNode, ISaveable
{
    private bool once = false;
    private Saveable saveable = new Saveable();

    public void SetOnce(bool set)
    {
        once = set;
    }

    internal override void OnPowerNodeActivated()
    {
        // In once mode a saved relay is already marked activated by LoadObject, so it never fires
        // again.
        if (once && _activated) return;

        if (once && !saveable.Flagged)
        {
            SaveGame.FlagSaveable(this);
        }

        

        ActivatePowerNodes();
    }


    internal override void OnPowerNodeDeactivated()
    {
        DeactivatePowerNodes();
    }

    public string SaveObject()
    {
        // Only the ID is saved; LoadObject marks the relay activated whenever it is called, so the
        // saved entry itself carries the state.
        return saveable.ID.ToString();
    }

    public void LoadObject(ref string[] val)
    {
        _activated = true;
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }
}
