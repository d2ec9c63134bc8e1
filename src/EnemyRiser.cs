/*
 * Gathers the creatures registered with it and forces all of them to rise when activated. IsId
 * matches creatures against target ids, which may be passed as strings or as ints turned into
 * strings. SetExclusive marks only creatures registered after it as rising by trigger, so it must
 * be called before RegisterCreature.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyRiser : PowerNode
{
    List<Creature> creatures = new List<Creature>();

    private bool exclusive = false;

    private List<string> targets = new List<string>();

    public void SetExclusive()
    {
        exclusive = true;
    }

    private void Start()
    {

    }

    internal override void OnPowerNodeActivated()
    {
        foreach (Creature creature in creatures)
        {
            creature.ForceRise();
        }
    }

    internal void SetTargets(List<string> tgs)
    {
        foreach (string tg in tgs)
        {
            targets.Add(tg);
        }
    }

    internal bool IsId(string uID)
    {
        return targets.Contains(uID);
    }

    internal void RegisterCreature(Creature creature)
    {
        creatures.Add(creature);
        if (exclusive)
        {
            creature.SetRiseByTrigger();
        }
    }

    internal void SetTargets(List<int> tgs)
    {
        foreach (var tg in tgs)
        {
            targets.Add(tg.ToString());
        }
    }
}
