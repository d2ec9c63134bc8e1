/*
 * Serializable integer interval whose Random includes both ends.
 */
using UnityEngine;

[System.Serializable]
public class RangeInt
{
    public int min;

    public int max = 1;

    /// <summary>
    /// Adding 1 makes max inclusive, so 1 to 3 yields 1, 2 or 3.
    /// </summary>
    public int Random => UnityEngine.Random.Range(min, max + 1);

    public RangeInt(int minValue, int maxValue)
    {
        this.min = minValue;
        this.max = maxValue;
    }
}
