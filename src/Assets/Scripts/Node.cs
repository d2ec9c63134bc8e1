/*
 * Power node with no behaviour of its own beyond its base class.
 */
using UnityEngine;
using UnityEngine.Events;

public class Node : PowerNode
{

}
