/*
 * Declares UnitEvent, a class with no fields or members.
 */
using UnityEngine;

public class UnitEvent
{
}
