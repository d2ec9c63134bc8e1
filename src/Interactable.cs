/*
 * Base class for usable objects built on PowerNode: the three-argument Use fans out to every
 * virtual overload, each returning false unless overridden, and power activation calls the
 * parameterless Use.
 */
using UnityEngine;

public class Interactable : PowerNode
{
    [Header("Interactable")] public string interactKeyword = "Use";

    /// <summary>
    /// Calls every overload in a fixed order and discards their results, so a subclass overrides
    /// whichever one suits it.
    /// </summary>
    public void Use(Creature creature, Inventory inventory, Vector3 direction) {
        Use(creature, inventory);   
        Use(inventory);
        Use(direction);
        Use(creature);
        Use();
    }


    public virtual bool Use(Creature creature, Inventory inventory) {
        return false;
    }

    public virtual bool Use(Inventory inventory) {
        return false;
    }

    public virtual bool Use(Vector3 direction) {
        return false;
    }

    public virtual bool Use() {
        return false;
    }

    public virtual bool Use(Creature creature) {
        return false;
    }

    internal override void OnPowerNodeActivated() {
        Use();
    }

    internal virtual bool CanShowActionLabel() {
        return true;
    }
}
