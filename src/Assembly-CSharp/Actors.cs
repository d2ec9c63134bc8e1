/*
 * Declares a creature type that adds nothing to its base class.
 */
using UnityEngine;

public class CreatureActor : Creature
{

}
