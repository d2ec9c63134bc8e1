/*
 * Jitters this transform's local position with random offsets for a set duration; several
 * requested shakes can overlap, but only one drives the motion. Shake moves a pooled ShakeData
 * from freeShakes to activeShakes and reselects currentShake by the priorityShake rule. Update
 * ticks only that current shake and picks a new offset every interval. When the shake's duration
 * runs out, Update returns it to the pool and reselects, stopping everything once none remain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TransformShake : MonoBehaviour
{
    public int initialDataBuffer = 3;

    public enum PriorityShake
    {
        strongest,
        fastest,
        longest
    }

    private class ShakeData
    {
        public float strength = 0.25f;
        public float duration = 1f;
        public float interval = 0.1f;
        public float timerDuration = 0;
        public float timerInterval = 0;

        public void Setup(float shakeDuration, float shakeStrength, float shakeInterval)
        {
            timerDuration = 0f;
            timerInterval = 0f;

            strength = shakeStrength;
            duration = shakeDuration;
            interval = shakeInterval;
        }
    }

    /// <summary>
    /// Each ShakeData sits in one of these two lists; Shake, Update and StopAll move entries
    /// between them.
    /// </summary>
    private List<ShakeData> freeShakes = new List<ShakeData>();
    private List<ShakeData> activeShakes = new List<ShakeData>();

    private ShakeData currentShake;
    public PriorityShake priorityShake;

    private Vector2 shakeValue = Vector2.zero;
    private bool paused = false;

    private void Start()
    {
        for (int i = 0; i < initialDataBuffer; i++)
        {
            ShakeData sd = new ShakeData();
            freeShakes.Add(sd);
        }
    }

    private void Update()
    {
        if (paused) return;
        if (currentShake == null) return;

        // Only the current shake's timers advance, so a lower-priority shake keeps its full
        // duration until it becomes current; time here is scaled.
        currentShake.timerDuration += Time.deltaTime;
        if (currentShake.timerDuration > currentShake.duration)
        {
            activeShakes.Remove(currentShake);
            freeShakes.Add(currentShake);

            UpdatePriorityShake();

            if (currentShake == null)
            {
                StopAll();
                return;
            }
        }

        currentShake.timerInterval += Time.deltaTime;
        if (currentShake.timerInterval > currentShake.interval)
        {
            currentShake.timerInterval = 0f;

            // Each axis gets its own offset in [-strength, strength]; for example, strength 0.25
            // moves up to a quarter unit either way.
            shakeValue.x = UnityEngine.Random.Range(-currentShake.strength, currentShake.strength);
            shakeValue.y = UnityEngine.Random.Range(-currentShake.strength, currentShake.strength);

            SetShakeValue(shakeValue);
        }
    }

    private ShakeData GetFreeShakeData()
    {
        ShakeData sd = null;

        if (freeShakes.Count >= 1)
        {
            // Takes the first free entry without removing it; Shake removes it from freeShakes
            // itself.
            sd = freeShakes[0];
        }


        if (freeShakes.Count == 0)
        {
            ShakeData newData = new ShakeData();
            freeShakes.Add(newData);
            sd = newData;
        }

        return sd;
    }

    private void UpdatePriorityShake()
    {
        if (activeShakes.Count == 0)
        {
            currentShake = null;
            return;
        }

        // Starts from the oldest active shake and switches only on a strictly better value, so
        // ties keep the earlier shake.
        currentShake = activeShakes[0];

        if (activeShakes.Count == 1) return;

        for(int i = 1; i < activeShakes.Count; i++)
        {
            ShakeData sd = activeShakes[i];

            switch(priorityShake)
            {
                case PriorityShake.longest:
                    if (sd.duration > currentShake.duration)
                    {
                        currentShake = sd;
                    }
                    break;

                case PriorityShake.strongest:
                    if(sd.strength > currentShake.strength)
                    {
                        currentShake = sd;
                    }
                    break;

                case PriorityShake.fastest:
                    if (sd.interval < currentShake.interval)
                    {
                        currentShake = sd;
                    }
                    break;
            }
        }
    }

    private void SetShakeValue(Vector2 shakeValue)
    {
        // Writing a Vector2 sets local z to 0 and treats the local origin as the rest position,
        // which StopAll restores.
        transform.localPosition = shakeValue;
    }

    public void Shake(float duration, float strength, float interval)
    {
        ShakeData sd = GetFreeShakeData();

        freeShakes.Remove(sd);
        activeShakes.Add(sd);

        sd.Setup(duration, strength, interval);

        UpdatePriorityShake();
    }

    public void StopAll()
    {
        SetShakeValue(Vector2.zero);

        foreach(var animData in activeShakes)
        {
            freeShakes.Add(animData);
        }

        activeShakes.Clear();
        currentShake = null;
    }

    public void Pause(bool pause)
    {
        // Pausing freezes the timers and leaves the last offset in place.
        paused = pause;
    }
}
