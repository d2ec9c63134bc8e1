/*
 * Accumulates frame time and has Ticks report true once the set interval has passed, keeping any
 * overshoot for the next interval.
 */
using UnityEngine;

public class IntervalTimer
{
    private float interval = 1f;
    private bool paused;
    private float time = 0f;

    public bool Paused { get => paused; private set => paused = value; }
    public float CurrentTime { get => time; private set => time = value; }

    public void Initialize(float timeInterval, float startTime = 0f)
    {
        interval = timeInterval;
        time = startTime;
    }

    public void SetInterval(float timeInterval)
    {
        interval = timeInterval;
    }

    public void SetTime(float value)
    {
        time = value;
    }

    public void SetCurrentTimePercent(float value)
    {
        // The fraction is clamped to 0..1; 0.5 with a 0.25 interval sets time to 0.125.
        value = Mathf.Clamp(value, 0f, 1f);
        time = interval * value;
    }

    public bool Ticks()
    {
        time += Time.deltaTime;
        if (time >= interval)
        {
            // Subtracting rather than zeroing keeps the remainder: interval 0.25 and time 0.27
            // leave 0.02. At most one tick is reported per call.
            time -= interval;

            return true;
        }

        return false;
    }

    public void Pause(bool setPause)
    {
        paused = setPause;
    }

    public void Restart()
    {
        time = 0f;
    }
}
