/*
 * Counts the nodes that target it, as each OnTargeted call adds one. Each activation subtracts
 * one, and at zero its own targets fire; before that a "more to go" notice shows. With three
 * sources the notices read "2 more" and "1 more", then the third activation fires. A deactivation
 * adds one back and deactivates the targets, and having more than one outstanding marks it as a
 * sequence.
 */
using UnityEngine;

public class CountActivator : PowerNode, ISaveable
{
    private int counter;
    private bool sequence = false;

    private Saveable saveable = new Saveable();

    internal override void OnTargeted(PowerNode pointer)
    {
        counter++;
    }

    internal override void OnPowerNodeActivated()
    {
        SaveGame.FlagSaveable(this);
        counter--;

        if (counter == 0)
        {
            if(sequence)
            {
                Notification.Show("Sequence complete!", Notification.Type.warning, 2f);
            }
            
            ActivatePowerNodes();
        }
        else
        {
            Notification.Show(counter + " more to go!", Notification.Type.warning, 2f);
        }
    }

    internal override void OnPowerNodeDeactivated()
    {
        counter++;

        if(counter > 0)
        {
            DeactivatePowerNodes();
        }

        if(counter > 1)
        {
            sequence = true;
        }
    }

    public string SaveObject()
    {
        return saveable.ID + "=" + ActivatedString + "=" + counter + "=" + (sequence ? "1" : "0");
    }

    public void LoadObject(ref string[] val)
    {
        SetActivationState(val[1] == "1");

        counter = int.Parse(val[2]);
        sequence = val[3] == "1";
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }
}
