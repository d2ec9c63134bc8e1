/*
 * Runs a timed effect. Start marks it active, resets the timer and runs the start callback.
 * Update, called by the owner each frame, advances the timer and calls Stop once the timer reaches
 * the duration. Stop destroys every object in instancedObjects and runs the stop callback. A
 * separate smoothness factor moves toward 1 while the effect is active and toward 0 after it
 * stops, so visuals can fade in and out.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConsumableEffect
{
    public UnityEngine.Events.UnityAction actionStart;
    public UnityEngine.Events.UnityAction actionStop;

    float duration = 10f;
    float timer = 0f;
    public bool Active { get; private set; }

    public float Timer { get { return timer; } }

    public float Duration { get { return duration; } }

    public void SetTimes(float dur, float time)
    {
        this.duration = dur;
        this.timer = time;
    }

    float effectSmoothness;
    public float SmoothnessFactor { get { return effectSmoothness; } }

    public void Setup(float effectDuration, UnityEngine.Events.UnityAction startAction, UnityEngine.Events.UnityAction stopAction)
    {
        this.duration = effectDuration;
        this.timer = 0f;
        this.actionStart = startAction;
        this.actionStop = stopAction;
    }

    public void Start(float effectDuration)
    {
        this.duration = effectDuration;
        Start();
    }

    public void Start()
    {
        Active = true;
        timer = 0f;
        // Both callbacks are invoked directly, so Setup must have supplied them before Start or
        // Stop runs.
        actionStart();
    }

    public void Stop()
    {
        foreach (GameObject instance in instancedObjects)
            GameObject.Destroy(instance);

        instancedObjects.Clear();
        Active = false;
        actionStop();
    }

    public int GetEffectTimeRemaining()
    {
        // Rounds up, so with a duration of 10 and a timer of 0.8, the 9.2 seconds left report as
        // 10.
        return Mathf.CeilToInt(duration - timer);
    }

    public void Update()
    {
        timer += Time.deltaTime;
        if (timer >= duration)
        {
            Stop();
        }

        if (Active && effectSmoothness < 1f)
        {
            // Rises at 3 per second and reaches 1 in about a third of a second; after Stop it
            // falls at 4 per second, and either bound can be passed by one frame's step.
            effectSmoothness += Time.deltaTime * 3f;
        }
        else if (!Active && effectSmoothness > 0f)
        {
            effectSmoothness -= Time.deltaTime * 4f;
        }
    }

    public List<GameObject> instancedObjects = new List<GameObject>();
}
