/*
 * Exposes a float and an int range and runs a timer that resets after each second.
 */
using UnityEngine;

public class Testor : MonoBehaviour
{
    public RangeFloat floatRange;

    public RangeInt intRange;

    float timer;

    void Start()
    {
    }

    void Update()
    {
        timer += Time.deltaTime;

        if(timer >= 1f)
        {
            timer = 0;
        }
    }
}
