/*
 * Runs a timed bomb that blinks as a warning and then explodes, or explodes earlier when a raycast
 * ahead of its moving body hits a non-player collider on the enemy layer. Explode spawns each
 * effect prefab and passes the stored damage factor to any AreaDamage on it. It also plays sound
 * and camera shake scaled by the distance to the first player, then destroys the bomb. While it
 * bounces, only its first contact can damage fragile destructables.
 */
using UnityEngine;
using UnityEngine.Events;

public class Bomb : MonoBehaviour
{
    [SerializeField] MeshAtlasAnimation animator;
    [SerializeField] string warningAnimation = "blink";
    [SerializeField] float delay = 3;
    [SerializeField] float warning = 2;
    [SerializeField] float offset = 0.25f;
    [SerializeField] ShakeInfo destroyShake;
    [SerializeField] int bumpDamage = 1;
    [SerializeField] Body3D body;
    [SerializeField] GameObject[] explodeFx;
    [SerializeField] AudioClip soundExplode;

    float timer;
    float damageFactor = 1;

    void Start()
    {
        body.RegisterOnBumpAction(OnBump);
    }

    void OnBump(GameObject obj, int bumps)
    {
        // Only the first contact (bump count zero) deals damage; later bounces are ignored.
        if (bumps > 0)
            return;

        if (obj == null)
            return;

        if(obj.tag == "Dest")
        {
            var dest = obj.GetComponent<Destructable>();
            if(dest && dest.Fragile)
                dest.Damage(bumpDamage);
        }
    }

    void Update()
    {
        var lastTimer = timer;
        timer += Time.deltaTime;
        // Checking that the timer crossed the threshold this frame makes the warning start once.
        // With warning 2, a frame that takes the timer from 1.98 to 2.01 triggers it, and later
        // frames do not.
        if (lastTimer < warning && timer >= warning)
        {
            animator.PlayAnimation(warningAnimation, null);
        }
        if (timer >= delay)
        {
            Explode();
        }
    }

    public void SetDamageFactor(float factor)
    {
        damageFactor = factor;
    }

    void FixedUpdate()
    {
        LayerMask mask = (int)Game.Defines.layers.enemy;
        // The ray length covers the body radius, a small margin and the distance moved this frame,
        // so a contact is caught before the body overlaps it.
        if (Physics.Raycast(transform.position, body.Direction, out var hit, body.Radius + 0.05f + body.Velocity.magnitude * Time.deltaTime, mask))
        {
            if(hit.collider.tag != "Player")
            {
                Explode();
            }
        }
    }

    void Explode()
    {
        foreach (var fxPrefab in explodeFx)
        {
            var aoe = Instantiate(fxPrefab, transform.position + Vector3.up * offset, Quaternion.identity);
            if (aoe.TryGetComponent<AreaDamage>(out var dmg))
            {
                dmg.SetDamageFactor(damageFactor);
            }
        }

        SoundPlayer.PlaySoundOnPosition(soundExplode, transform.position, 1.0f, 1, 20);
        CameraShake.Shake(destroyShake, GameUtil.GetShakeFactor(transform.position, Level.GetPlayer(0).transform.position));
        Destroy(gameObject);
    }

}
