/*
 * Inspector settings for a shake: strength, frequency, duration and an on/off flag.
 */
using UnityEngine;

[System.Serializable]
public class ShakeInfo
{
    public float strength = 0.1f;

    public float frequency = 0.05f;

    public float duration = 1f;

    public bool doShake = true;
}
