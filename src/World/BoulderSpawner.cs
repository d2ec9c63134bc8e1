/*
 * A power node that spawns boulders. While powered it creates prefab one unit above itself, facing
 * the same way, each time spawnTimer passes spawnInterval.
 */
using UnityEngine;

public class BoulderSpawner : PowerNode
{
    [SerializeField]
    private float spawnSpeed = 3f;

    [SerializeField]
    private GameObject prefab;

    private float spawnTimer = 0f;
    private float spawnInterval = 4f;
    
    /// <summary>
    /// Starts true, so spawning begins without any power event.
    /// </summary>
    private bool powered = true;

    void Start()
    {
    }

    public void SetParameters(int parameter1, int parameter2)
    {
        // parameter2 of 1 uses the full spawnSpeed interval, and anything else uses half.
        // parameter1 brings the first spawn forward. With spawnSpeed 3, parameter2 1 and
        // parameter1 2, the timer starts at 2, so the first boulder comes after about 1 second and
        // then every 3.
        spawnInterval = parameter2 == 1 ? spawnSpeed : spawnSpeed * 0.5f;

        spawnTimer = spawnInterval - (parameter1 * 0.5f);
    }

    internal override void OnPowerNodeActivated()
    {
        powered = true;
    }

    internal override void OnPowerNodeDeactivated()
    {
        powered = false;
    }

    void Update()
    {
        if (powered == false)
            return;

        spawnTimer += Time.deltaTime;

        if (spawnTimer > spawnInterval)
        {
            var boulder = Instantiate(prefab, transform.position + Vector3.up, Quaternion.identity);
            // Boulder reads its forward in Start, which runs after this, so the facing set here
            // becomes its rolling direction.
            boulder.transform.forward = transform.forward;
            spawnTimer = 0f;
        }
    }
}
