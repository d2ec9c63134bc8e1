using UnityEngine;

/// <summary>
/// Deactivates its targets once at start by default; being targeted by another node defers this to
/// that activation.
/// </summary>
public class Deactivator : PowerNode, ISaveable
{
    //Set this to true for triggers that need to be set to un triggered on level start
    private bool triggerOnStart = true;
    private bool triggered = false;

    private Saveable saveable = new Saveable();

    private void Start()
    {
        // LoadObject sets triggered, so a saved deactivator does not fire again at start.
        if (!triggered && triggerOnStart)
        {
            OnPowerNodeActivated();
        }
    }

    internal override void OnPowerNodeActivated()
    {
        triggered = true;
        DeactivatePowerNodes();

        SaveGame.FlagSaveable(this);
    }

    internal override void OnTargeted(PowerNode pointer)
    {
        triggerOnStart = false;
    }

    public string SaveObject()
    {
        // Only the ID is saved; an entry in the save alone marks it as triggered.
        return $"{saveable.ID}";
    }

    public void LoadObject(ref string[] val)
    {
        triggered = true;
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }
}
