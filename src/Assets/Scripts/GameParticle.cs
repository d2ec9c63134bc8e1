/*
 * Moves a small projectile particle. Setup rolls a velocity from the ParticleInfo ranges, restores
 * the lifetime and activates the object, and FixedUpdate then applies gravity, moves it and
 * raycasts along each step. A hit on a collider tagged Wall, Floor or Water that has no
 * Destructable leaves a decal through DecalManager, plays the hit sound, spawns a pooled effect
 * and deactivates the particle. Falling below -10 or running out of lifetime also deactivates it,
 * so Setup can reuse the instance. SetNormal reads info, so it must follow Setup.
 */
using UnityEngine;

public class GameParticle : MonoBehaviour
{
    public Transform meshNode;
    public MeshTextureAtlas meshAtlas;

    public float destroyOverTime = -1f;
    private Vector3 velocity = Vector3.one;
    private ParticleInfo info;
    private RaycastHit hit;
    private float lifetime;
    private bool lifetimeStored;

    public void Setup(ParticleInfo particleInfo)
    {
        info = particleInfo;

        velocity.x = Random.Range(info.minVelocity.x, info.maxVelocity.x);
        velocity.y = Random.Range(info.minVelocity.y, info.maxVelocity.y);
        velocity.z = Random.Range(info.minVelocity.z, info.maxVelocity.z);

        // Only the first Setup reads the inspector value, because later calls find destroyOverTime
        // already counted down; -1 becomes 5, and every reuse restarts at 5.
        if (!lifetimeStored)
        {
            lifetime = destroyOverTime < 0 ? 5f : destroyOverTime;
            lifetimeStored = true;
        }
        destroyOverTime = lifetime;

        gameObject.SetActive(true);

        if (meshAtlas)
        {
            meshAtlas.Initialize();
            meshAtlas.SetTextureFrame(info.MeshFrame);
        }
    }

    private void FixedUpdate()
    {
        velocity.y -= info.gravityFactor * Time.deltaTime;

        Vector3 velocityThisFrame = velocity * Time.deltaTime;

        transform.position += velocityThisFrame;

        // The ray starts at the already-moved position, points along the travel direction and is
        // as long as this step's distance.
        Physics.Raycast(transform.position, velocity.normalized, out hit, velocityThisFrame.magnitude, (int)Game.Defines.layers.decals);
        if (hit.collider)
        {
            if (hit.collider.tag == "Wall" || hit.collider.tag == "Floor" || hit.collider.tag == "Water")
            {
                // A destructable surface returns at once, so the particle keeps flying and this
                // step's lifetime countdown is skipped.
                if (hit.collider.GetComponent<Destructable>())
                    return;

                // Floor decals need an upward-facing normal and a falling particle; wall decals
                // need an exactly horizontal normal.
                if (hit.normal.y > 0 && info.decalOnFloor != null && velocity.y < 0)
                {
                    GameObject obj = Instantiate(DecalManager.GetDecalPrefab(info.decalType, DecalSurface.floor), hit.point, Quaternion.identity);
                    obj.transform.forward = hit.normal;
                    // The decal is pushed a tiny random distance off the surface along the normal,
                    // so it does not sit exactly on the surface plane.
                    obj.transform.position += hit.normal * Random.Range(0.0008f, 0.002f);
                    DecalManager.RegisterDecal(info.decalType, DecalSurface.floor, obj);
                }
                else if (hit.normal.y == 0 && info.decalOnWall != null)
                {
                    // wall
                    GameObject obj = Instantiate(DecalManager.GetDecalPrefab(info.decalType, DecalSurface.wall), hit.point, Quaternion.identity);
                    obj.transform.forward = hit.normal;
                    obj.transform.position += hit.normal * Random.Range(0.0008f, 0.002f);
                    DecalManager.RegisterDecal(info.decalType, DecalSurface.wall, obj);
                }

                if (info.soundHit != null && info.soundHit.Length > 0)
                    SoundPlayer.PlaySoundOnPosition(ref info.soundHit, transform.position, info.soundVolume, Random.Range(0.9f, 1.1f));

                if (info.pooledPrefabFx)
                    ObjectsPool.GetPooledObject(info.pooledPrefabFx, hit.point + Vector3.up * 0.1f);

                gameObject.SetActive(false);
            }
        }

        if (transform.position.y < -10f)
            gameObject.SetActive(false);

        destroyOverTime -= Time.deltaTime;
        if (destroyOverTime < 0)
            gameObject.SetActive(false);
    }

    internal void SetNormal(Vector3 normal, float extraSpeedFactor = 0f)
    {
        Vector3 rightVector = GameUtil.RightVector(normal);
        velocity = rightVector;
        // Speed along the normal is a random z-range value + 1 + extraSpeedFactor, so a pick of 1
        // with extra 0 gives 2. The sideways part uses the x range the same way, and half a random
        // y-range value is added upward.
        velocity = normal * (Random.Range(info.minVelocity.z, info.maxVelocity.z) + 1 + extraSpeedFactor);
        velocity += rightVector * (Random.Range(info.minVelocity.x, info.maxVelocity.x) + 1 + extraSpeedFactor);
        velocity += Vector3.up * Random.Range(info.minVelocity.y, info.maxVelocity.y) * 0.5f;
    }
}
