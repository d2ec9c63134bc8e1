using UnityEngine;

public class Buff 
{
    /// <summary>
    /// How long it will last before removed
    /// </summary>
    public float timer;
    /// <summary>
    /// The buff info data
    /// </summary>
    public BuffData data;
    /// <summary>
    /// Who is afflicted by the buff effect(not a caster)
    /// </summary>
    public GameObject buffOwner;
    /// <summary>
    /// The particle instance that may be used as a mean of highliting the buff effect
    /// If null, no particles will be played
    /// </summary>
    public GameObject particlesInstance;

    /// <summary>
    /// particlesInstance starts null, so no particles play until one is assigned; owner may be left
    /// null.
    /// </summary>
    public Buff(BuffData buffData, float buffDuration, GameObject owner = null) {
        data     = buffData;
        timer    = buffDuration;
        buffOwner = owner;
    }
}
