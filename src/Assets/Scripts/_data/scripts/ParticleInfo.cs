/*
 * Configures a debris or gore particle: what it drops, its floor and wall decals, its launch
 * velocity range, gravity, hit sounds and mesh frame.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "Particle Info", menuName = "Wizordum/Particle Info", order = 1)]
public class ParticleInfo : ScriptableObject
{
    public GameObject dropOnDestroy;
    public GameObject decalOnFloor;
    public GameObject decalOnWall;
    public DecalType decalType;
    public int MeshFrame { 
        get 
        {
            // Each read picks a random entry from meshFrame; the integer Random.Range excludes its
            // upper bound, so every index can come up. An empty array gives 0.
            if (meshFrame.Length > 0)
                return meshFrame[Random.Range(0, meshFrame.Length)];
            return 0;
        }
        private set { } }
    public float gravityFactor = 1.0f;
    public Vector3 minVelocity = Vector3.up;
    public Vector3 maxVelocity = Vector3.up;
    public AudioClip[] soundHit;
    public float soundVolume = 1.0f;
    public float destroyOverTime = -1.0f;
    public int[] meshFrame = new int[1];
    public GameObject pooledPrefabFx;

}
