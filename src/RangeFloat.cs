/*
 * Serializable float interval with a random pick, a width and an inclusive containment test.
 */
using UnityEngine;

[System.Serializable]
public class RangeFloat
{
    public float min;

    public float max = 1f;

    /// <summary>
    /// The float overload of Random.Range can return both min and max.
    /// </summary>
    public float Random => UnityEngine.Random.Range(min, max);

    public float Range => max - min;

    public RangeFloat(float minValue, float maxValue)
    {
        min = minValue;
        max = maxValue;
    }

    public bool InRange(float value)
    {
        return value >= min && value <= max;
    }
}
