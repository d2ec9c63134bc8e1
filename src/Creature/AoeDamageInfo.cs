/*
 * Serializable area-damage settings: base amount, reach, and an on/off flag.
 */
using UnityEngine;

[System.Serializable]
public struct AoeDamageInfo 
{
	public float baseDamage;
	public float range;
	public bool doesDamage;
}
