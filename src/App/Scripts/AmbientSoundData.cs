/*
 * Serializable record pairing an ambient audio clip with a name and id.
 */
using UnityEngine;

[System.Serializable]
public struct AmbientSoundData
{
	public string displayName;
	public AudioClip clip;
	public int id;
}
