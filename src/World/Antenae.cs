/*
 * A destructible power node. While intact it fires a lightning effect with sound and a weather
 * blink at random intervals taken from lightningRange. When destroyed it freezes its animations,
 * stops its particles, powers its linked nodes and notifies CreatureBaron. OnLoad brings back the
 * destroyed look and power state for an antenna saved as destroyed, without notifying
 * CreatureBaron.
 */
using UnityEngine;

public class Antenae : PowerNode
{
    [SerializeField]
    private ParticleSystem particles;

    [SerializeField]
    private Destructable destructable;

    [SerializeField]
    private MeshAtlasAnimation meshAnimationPlayer;

    [SerializeField]
    private GameObject lightningFx;

    [SerializeField]
    private AudioClip soundLightning;

    [SerializeField]
    private RangeFloat lightningRange = new (1f, 6f);

    [SerializeField]
    private SpriteAnimationPlayer animationPlayer;

    [SerializeField]
    private LineRenderer lineRenderer;

    private float lightningTimer;

    public bool Destroyed => destructable.IsDestroyed();


    private static float LineOffset;

    private float bossBeamTimer = 0f;

    public static Creature boss;

    // Start is called before the first frame update
    void Start()
    {
        // Each antenna starts with its own random delay, so several antennas do not flash at the
        // same time.
        lightningTimer = lightningRange.Random;
        bossBeamTimer -= UnityEngine.Random.Range(0f, 10f);
    }

    // Update is called once per frame
    void Update()
    {
        if (destructable.IsDestroyed() == false)
        {
            lightningTimer -= Time.deltaTime;

            if (lightningTimer <= 0f)
            {
                lightningTimer = lightningRange.Random;
                // The effect object is only switched on here.
                lightningFx.gameObject.SetActive(true);
                SoundPlayer.PlaySoundOnPosition(soundLightning, transform.position, 1f, 1f, 10f);
                WeatherManager.Blink();
            }
        }
    }

    public void OnAtenaeDestroyed()
    {
        Common_OnDestroy();
        ActivatePowerNodes();
        CreatureBaron.OnAntenaeDestroyed();
    }

    void Common_OnDestroy()
    {
        animationPlayer.enabled = false;
        meshAnimationPlayer.Stop();
        meshAnimationPlayer.SetFrame(7);
        destructable.enabled = false;
        particles.Stop();
    }

    public void OnLoad()
    {
        if (destructable.IsDestroyed())
        {
            Common_OnDestroy();
            // Sets the power state directly, while the live destroy path goes through
            // ActivatePowerNodes and the CreatureBaron callback.
            SetActivationState(true);
        }
    }
}
