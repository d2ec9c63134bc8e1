/*
 * Draws a beam with a LineRenderer. While activated, the beam's first point rises at beamSpeed up
 * to targetHeight; otherwise it sinks back to -0.5. TargetHeightReached and HeightPercent report
 * that progress. Power-node activation, or loading a saved 1, turns the beam on, starts the yellow
 * or blue particle set and flags a save. Disable only clears the activated flag, so the beam
 * retracts.
 */
using UnityEngine;

public class LightBeam : PowerNode, ISaveable
{
    private enum Type
    {
        yellow,
        blue
    }

    [SerializeField] private LineRenderer line;
    [SerializeField] private Material materialBlue;
    [SerializeField] private Transform beamParticlesYellow;
    [SerializeField] private Transform beamParticlesBlue;
    [SerializeField] private float targetHeight = 20f;
    [SerializeField] private float beamSpeed = 10f;
    [SerializeField] private bool showBeamParticles = true;

    public bool TargetHeightReached { get { return line.GetPosition(0).y >= targetHeight; } }
    public float HeightPercent { get { return line.GetPosition(0).y / targetHeight; } }
    
    private bool activated;
    private Type type;
    private Saveable saveable = new Saveable();

    public void SetParameter(int param)
    {
        // Only positive values swap the material, while any nonzero value selects blue.
        if(param > 0)
        {
            line.material = materialBlue;
        }
        type = param == 0 ? Type.yellow : Type.blue;
    }

    private void Update()
    {
        if (activated)
        {
            Vector3 pos = line.GetPosition(0);
            if(pos.y < targetHeight)
            {
                // Can overshoot targetHeight by one step; for example, a speed of 10 at 60 fps
                // adds about 0.17 per frame.
                pos.y += beamSpeed * Time.deltaTime;
                line.SetPosition(0, pos);
            }
        }
        else if(!activated && line.GetPosition(0).y > -0.5f)
        {
            Vector3 pos = line.GetPosition(0);
            pos.y -= beamSpeed * Time.deltaTime;
            if(pos.y < -0.5f)
            {
                // Clamped so the lowered point rests exactly at -0.5 and the lowering branch stops
                // running.
                pos.y = -0.5f;
            }
            line.SetPosition(0, pos);
        }
    }

    internal override void OnPowerNodeActivated()
    {
        EnableWithoutSaving();
        SaveGame.FlagSaveable(this);
    }

    public void EnableWithoutSaving()
    {
        line.enabled = true;
        activated = true;
        if(type == Type.blue)
        {
            EnableParticles(beamParticlesBlue);
        }
        else
        {
            EnableParticles(beamParticlesYellow);
        }
    }

    private void EnableParticles(Transform root)
    {
        if (!showBeamParticles)
        {
            return;
        }

        root.gameObject.SetActive(true);
        ParticleSystem[] particleSystems = root.GetComponentsInChildren<ParticleSystem>();
        for (int i = particleSystems.Length - 1; i >= 0; --i)
        {
            particleSystems[i].Play();
        }
    }

    public string SaveObject()
    {
        return saveable.ID + "=" + (activated ? "1" : "0");
    }

    public void LoadObject(ref string[] val)
    {
        // A saved 1 goes through OnPowerNodeActivated, which flags this object for saving again.
        activated = val[1] == "1";
        if (activated)
            OnPowerNodeActivated();
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }

    internal void Disable()
    {
        // The line and particles stay enabled; only the beam height goes back down.
        activated = false;
    }
}
