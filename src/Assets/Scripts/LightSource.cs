/*
 * Power node that turns a RetroLight on or off and saves whether it is lit. Powering on or off
 * flags the node for saving before toggling the light. Loading restores both the node's activated
 * flag and the light.
 */
using UnityEngine;

public class LightSource : PowerNode, ISaveable
{
    [SerializeField] private RetroLight source;
    private Saveable saveable = new Saveable();

    /// <summary>
    /// param indexes Game.Defines.lightTextures; a param2 of 1 or more makes the light flicker (see
    /// RetroLight.SetTexture).
    /// </summary>
    public void Setup(int param, int param2)
    {
        source.SetTexture(Game.Defines.lightTextures[param], param2);
        source.enabled = true;
    }

    public void SetOff()
    {
        source.Disable();
    }

    internal override void OnPowerNodeActivated()
    {
        SaveGame.FlagSaveable(this);
        source.Enable();
    }

    internal override void OnPowerNodeDeactivated()
    {
        SaveGame.FlagSaveable(this);
        source.Disable();
    }

    public string SaveObject()
    {
        // Saved as ID=1 when lit and ID=0 otherwise; LoadObject reads the flag back from the
        // second field.
        return saveable.ID + "=" + (source.Lit ? "1" : "0");
    }

    public void LoadObject(ref string[] val)
    {
        _activated = val[1] == "1" ? true : false;
        if (val[1] == "1") source.Enable();
        else source.Disable();
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }
}
