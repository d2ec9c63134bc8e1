/*
 * Acts as a combination lock over switches. At Start it takes up to six Switch targets out of
 * targetPowerNodes and into its own list, so only the remaining targets are powered. Update polls
 * the switches every frame. It activates the targets when every switch's Used state matches the
 * pattern set by SetFromText, and deactivates them when the match is lost. Optionally it then
 * locks itself and the switches. Its state is saved as ID, activation, enabled and match flags.
 */
using System.Collections.Generic;

using UnityEngine;

public class Combination : PowerNode, ISaveable
{
    private bool correctCombination = false;
    private List<Switch> switches = new List<Switch>();

    /// <summary>
    /// This holds the required Used state for each switch position, and positions the text does not
    /// set stay false.
    /// </summary>
    bool[] values = new bool[10];

    Saveable saveable = new Saveable();

    bool disableOnActivate = false;

    void Start()
    {
        for(int i = 0; i < targetPowerNodes.Count; i++)
        {
            Switch s = targetPowerNodes[i] as Switch;
            if(s)
            {
                switches.Add(s);
                // Stepping the index back after removal keeps the next target from being skipped;
                // switches beyond the sixth stay ordinary targets.
                targetPowerNodes.RemoveAt(i);
                i--;
            }

            if(switches.Count >= 6)
                break;
        }

        if(switches.Count == 0)
        {
            // With no switches the component is disabled, so Update never runs.
            enabled = false;
        }
        
    }

    public void SetFromText(string value, bool disableOnMatch)
    {
        disableOnActivate = disableOnMatch;

        for(int i = 0; i < value.Length; i++)
        {
            // Each '1' means that switch must be used: "101" needs switches 0 and 2 used and
            // switch 1 unused.
            values[i] = value[i] == '1';
        }
    }

    bool IsCorrectCombination()
    {
        if (switches.Count == 0)
            return false;

        for(int i = 0; i < switches.Count; i++)
        {
            if(switches[i].Used != values[i])
            {
                
                return false;
            }
        }

        return true;
    }
    
    void Update()
    {
        bool combination = IsCorrectCombination();

        // Acting only when the result changes keeps the targets from being activated again every
        // frame.
        if (correctCombination != combination)
        {
            correctCombination = combination;
            

            if (correctCombination)
            {
                SaveGame.FlagSaveable(this);
                ActivatePowerNodes();

                if (disableOnActivate)
                {
                    Disable();
                }
            }
            else
            {
                SaveGame.FlagSaveable(this);
                DeactivatePowerNodes();
            }
        }
    }

    void Disable()
    {
        enabled = false;

        foreach(Switch s in switches)
        {
            s.Disable();
        }
    }

    public string SaveObject()
    {
        return saveable.ID + "=" + ActivatedString + "=" + (enabled ? "1" : "0") + "=" + (correctCombination ? "1" : "0");
    }

    public void LoadObject(ref string[] val)
    {
        SetActivationState(val[1] == "1");
        enabled = val[2] == "1";
        // Restoring the match flag keeps the first Update after loading from firing the targets
        // again for a combination that was already solved.
        correctCombination = val[3] == "1";
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }
}
