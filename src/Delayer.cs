/*
 * Forwards an activation after a delay. Activation starts the countdown, and when it reaches zero
 * the targets fire, ticking stops and the timer reloads the full duration for the next activation.
 * Being targeted by another node stops it, so it waits for an activation instead of counting down
 * from scene start.
 */
using UnityEngine;

public class Delayer : PowerNode, ISaveable
{
    private readonly float intervalStep = 0.25f;

    private float timer = 0;
    private float duration = 0;
    bool ticking = true;

    Saveable saveable = new Saveable();

    void Start()
    {

    }

    internal override void OnTargeted(PowerNode pointer)
    {
        ticking = false;
        enabled = false;
    }

    void Update()
    {
        if (!ticking)
            return;

        timer -= Time.deltaTime;
        if (timer <= 0f)
        {
            ActivatePowerNodes();
            enabled = false;
            ticking = false;
            timer = duration;
        }
    }

    public void Initialize(int steps)
    {
        if (steps < 0) steps = 0;
        // The duration is one step longer than requested, with negative input clamped: 0 steps
        // gives 0.25 s and 3 steps gives 1.0 s.
        duration = (steps + 1) * intervalStep;
        timer = duration;
    }

    internal override void OnPowerNodeActivated()
    {
        ticking = true;
        enabled = true;
        SaveGame.FlagSaveable(this);
    }

    public string SaveObject()
    {
        // The remaining time is stored in truncated hundredths, so 0.737 s saves as 73.
        return $"{saveable.ID}={ActivatedString}={(enabled ? "1" : "0")}={((int)(timer * 100))}";
    }

    public void LoadObject(ref string[] val)
    {
        SetActivationState(val[1] == "1");
        enabled = val[2] == "1";
        ticking = enabled;
        // The timer field is optional, so an entry with only three fields keeps the current timer.
        if (val.Length >= 4)
        {
            int v = 0;
            if (int.TryParse(val[3], out v))
            {
                timer = v / 100f;
            }
        }
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }
}
