using UnityEngine;

[System.Serializable]
public class ParticleSpawnInfo
{
    public ParticleInfo[] particles;

    public RangeInt amount = new RangeInt(1, 1);

    [Range(0, 1)]
    public float chance = 1.0f;

    /// <summary>
    /// Returns a random particle out of all available particles. Null if there are no particles.
    /// </summary>
    public ParticleInfo Particle
    {
        get
        {
            // particles must be assigned. An empty array yields null.
            if(particles.Length == 0)
                return null;

            // Integer Random.Range excludes the upper bound, so the index stays in range.
            return particles[Random.Range(0, particles.Length)];
        }
    }

    /// <summary>
    /// Inclusive compare: a chance of 1 always passes.
    /// </summary>
    public bool Roll => Random.value <= chance;
}
