/*
 * Counts down a mushroom hat that switches to a fast animation as a warning and then explodes, or
 * explodes at once when Explode is called. The explosion plays sound and spawns an area-damage
 * instance set up with damage and range. It also spawns a splash effect and three splash
 * projectiles, then removes the object. Spawn gives it an upward push on its Body3D.
 */
using UnityEngine;

public class MushroomHat : MonoBehaviour
{
    //===============================
    // PUBLIC MEMBERS
    //===============================
    public float startForce = 2;
    public float timeToTrigger = 4;
    public float triggerWarning = 2.5f;
    public GameObject fxSplash;
    public AudioClip explodeSound;
    public float damage = 30;
    public float range = 2;

    [SerializeField] GameObject projectileSplash;
    public MeshAtlasAnimation meshAnimator;

    //===============================
    // PRIVATE MEMBERS
    //===============================
    float timer;

    //===============================
    // STANDARD METHODS
    //===============================
    void Start()
    {
    }

    //===============================
    // UPDATE METHODS
    //===============================
    void Update()
    {
        var lastTimer = timer;
        timer += Time.deltaTime;
        // Fires once, when the timer crosses triggerWarning (2.5 by default); the explosion
        // follows at timeToTrigger (4).
        if (lastTimer < triggerWarning && timer >= triggerWarning)
        {
            meshAnimator.PlayAnimation("fast", null);
        }
        if (timer >= timeToTrigger)
        {
            Explode();
        }
    }

    //===============================
    // PUBLIC METHODS
    //===============================
    public void Explode()
    {
        SoundPlayer.PlaySoundOnPosition(explodeSound, transform.position, 1.0f, 1, 4 * 2);
        // Damage is truncated to an int here, so 30.9 becomes 30.
        Instantiate(Game.Defines.areaOfDamagePrefab, transform.position, Quaternion.identity).GetComponent<AreaDamage>().Setup((int)damage, range);
        var position = transform.position + Vector3.up * 0.1f;
        Instantiate(fxSplash, position, Quaternion.identity);
        for (int i = 0; i < 3; i++)
        {
            // A random angle around the vertical axis turns the player's forward into a random
            // horizontal direction. Each projectile starts 0.15 out along it and slightly raised.
            var direction = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.up) * Level.GetPlayer(0).transform.forward;
            GameUtil.SpawnProjectile(projectileSplash, position + Vector3.up * 0.08f + direction * 0.15f, direction, Team.Any, 15);
        }
        // Destroy takes effect at the end of the frame, so deactivating first hides the object and
        // stops it updating in the meantime.
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    //===============================
    // PUBLIC METHODS
    //===============================
    public void Spawn()
    {
        GetComponent<Body3D>().AddForce(Vector3.up * startForce);
    }
}
