using Game.Components;
using UnityEngine;
using Game;

public class CreatureActor : Creature
{

}
