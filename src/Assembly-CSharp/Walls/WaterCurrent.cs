/*
 * Pushes creatures inside a trigger volume along the object's forward direction. Creatures are
 * tracked on enter and exit, and while the current is active each tracked creature is handed this
 * current every frame. Being targeted or deactivated by a power node switches the push off;
 * deactivation also clears it from every tracked creature, and activation turns it back on. A
 * separate static pool pairs creatures with currents, reusing cleared slots before growing.
 */
using Galaxy.Api;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;

public static class WaterCurrentSystem
{
    private class CurrentActor
    {
        public WaterCurrent source;
        public Creature target;

        public void Clear()
        {
            source = null;
            target = null;
        }
    }

    static List<CurrentActor> actors = new List<CurrentActor>();

    /// <summary>
    /// Preallocates 10 empty slots; each further call adds 10 more.
    /// </summary>
    public static void Initialize()
    {
        for (int i = 0; i < 10; i++)
        {
            actors.Add(new CurrentActor());
        }
    }

    /// <summary>
    /// Frees only the first slot holding the creature; the slot stays in the list for reuse.
    /// </summary>
    public static void RemoveActor(Creature target)
    {
        foreach (var item in actors)
        {
            if(item.target == target)
            {
                item.Clear();
                return;
            }
        }
    }

    public static void AddActor(WaterCurrent current, Creature target)
    {
        // A creature that is already paired keeps its first current, and a second current is
        // ignored.
        if (ContainsActor(target))
            return;

        CurrentActor a = GetFreeActor();

        a.target = target;
        a.source = current;
    }

    static bool ContainsActor(Creature target)
    {
        foreach (var actor in actors)
        {
            if (actor.target == target)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the first slot with no creature, adding a new slot when all are taken.
    /// </summary>
    static CurrentActor GetFreeActor()
    {
        foreach (CurrentActor actor in actors)
        {
            if (actor.target == null)
                return actor;
        }

        CurrentActor a = new CurrentActor();

        actors.Add(a);

        return a;
    }

}

public class WaterCurrent : PowerNode
{
    [SerializeField]
    float currentStrength = 5f;

    List<Creature> actors = new List<Creature>();

    public Vector3 Force
    {
        // Displacement per frame: strength 5 at 60 frames per second gives about 0.083 units along
        // forward.
        get { return transform.forward * currentStrength * Time.deltaTime; }
    }

    bool active = true;

    void Update()
    {
        if (!active)
            return;

        foreach (Creature actor in actors)
        {
            actor.SetWaterCurrent(this);
        }
    }

    #region Making Contact

    void OnTriggerEnter(Collider other)
    {
        Creature creature = other.transform.GetComponent<Creature>();

        if (creature == null)
            return;

        if(active)
            creature.SetWaterCurrent(this);

        if (!actors.Contains(creature))
            actors.Add(creature);
    }

    void OnTriggerExit(Collider other)
    {
        Creature creature = other.transform.GetComponent<Creature>();

        if (creature == null)
            return;

        // Leaving clears the current from the creature even while the current is inactive.
        creature.ClearWaterCurent(this);

        actors.Remove(creature);
    }

    #endregion
    #region Power Node
    internal override void OnTargeted(PowerNode pointer)
    {
        // Unlike deactivation, this does not clear the current already handed to creatures inside.
        active = false;

    }

    internal override void OnPowerNodeActivated()
    {
        active = true;
    }

    internal override void OnPowerNodeDeactivated()
    {
        active = false;

        foreach (Creature item in actors)
        {
            item.ClearWaterCurent(this);
        }
    }


    #endregion

}
