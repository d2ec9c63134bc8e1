/*
 * A base creature state with overridable enter and exit hooks, plus an idle state whose hooks do
 * nothing.
 */
using UnityEngine;

public class CreatureState
{
    protected virtual void OnEnter(Creature creature) { }

    protected virtual void OnExit(Creature creature) { }
}

public class CS_Idle : CreatureState
{
    protected override void OnEnter(Creature creature) { }

    protected override void OnExit(Creature creature) { }
}
