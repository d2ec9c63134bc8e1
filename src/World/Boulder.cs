/*
 * A hazard that falls and then rolls. FixedUpdate drops it at fallSpeed until ground rays hit,
 * snaps it to a whole-unit height, then rolls it along its stored direction. Update plays a short
 * hop from jumpCurve after each landing and keeps the shadow on the ground below. Rolling off an
 * edge starts a new fall. Hitting a solid wall, or entering any trigger, breaks it. It registers
 * itself for saving, and its state round-trips through SaveObject_Dynamic and LoadObject_Dynamic.
 */
using UnityEngine;

public class Boulder : MonoBehaviour, IDynamicSaveable
{
    [SerializeField]
    private Transform shadow;

    [SerializeField]
    private float fallSpeed = 3f;

    [SerializeField]
    private float rollSpeed = 2f;

    [SerializeField]
    private int particlesAmount = 6;

    [SerializeField]
    private ParticleInfo destroyParticles;

    [SerializeField]
    private AudioClip soundHitGround;

    [SerializeField]
    private AudioClip soundDestroy;

    [SerializeField]
    private AnimationCurve jumpCurve;

    [SerializeField]
    private int damage = 30;

    [SerializeField]
    private float pushForce = 0f;

    /// <summary>
    /// Taken from the spawn facing in Start, after which the transform is turned to world forward.
    /// </summary>
    private Vector3 direction;

    private float jumpTimer;
    private bool hitGround;
    private bool jumped;
    /// <summary>
    /// Set by LoadObject_Dynamic, which already restores direction and registers the boulder. It
    /// must run before Start so that Start skips its own setup.
    /// </summary>
    private bool loaded = false;
    private float groundY = 0f;
    private float shadowY = 0f;

    // Start is called before the first frame update
    void Start()
    {
        if (!loaded)
        {
            direction = transform.forward;
            transform.forward = Vector3.forward;
            SaveGame.RegisterDynamicSaveable(this);
        }
    }

    private void UpdateShadowY()
    {
        // Only looks 7 units down. With no hit, shadowY keeps its last value, which starts at 0.
        if (Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit, 7f, (int)Game.Defines.layers.wall))
            shadowY = hit.point.y;
    }

    // Update is called once per frame
    void Update()
    {
        if (hitGround && !jumped)
        {
            // The hop lasts about a third of a second and rises at most 0.2 units above groundY.
            jumpTimer += Time.deltaTime * 3f;

            if (jumpTimer > 1d)
                jumped = true;

            Vector3 p = transform.position;
            // Clamping to 1 makes the last frame use the curve's end value.
            p.y = groundY + jumpCurve.Evaluate(Mathf.Min(jumpTimer, 1f)) * 0.2f;

            transform.position = p;
        }

        Vector3 pShadow = shadow.position;
        pShadow.y = shadowY;
        shadow.position = pShadow;
    }

    private bool IsGround(float offset = 0f)
    {
        // Rays start 0.1 above the pivot, 0.4 ahead and 0.4 behind, so the boulder counts as
        // grounded while either end has ground under it.
        Vector3 rayPos = transform.position + (direction * 0.4f) + (Vector3.up * 0.1f);
        Vector3 rayPos2 = transform.position - (direction * 0.4f) + (Vector3.up * 0.1f);

        if (Physics.Raycast(rayPos, Vector3.down, 0.5f + offset, (int)Game.Defines.layers.wall))
            return true;

        if (Physics.Raycast(rayPos2, Vector3.down, 0.5f + offset, (int)Game.Defines.layers.wall))
            return true;

        return false;
    }

    private void FixedUpdate()
    {
        if (hitGround == false)
        {
            Vector3 pos = transform.position;
            pos += Vector3.down * Time.deltaTime * fallSpeed;

            // With offset -0.3 the rays are 0.2 long, so landing happens once ground is within 0.1
            // below the pivot. While rolling, the default reach is 0.4 below.
            if (IsGround(-0.3f))
            {
                // Example: 2.07 becomes 2, and the hop is measured from that height.
                pos.y = Mathf.Round(pos.y);
                groundY = pos.y;
                SoundPlayer.PlaySoundOnPosition(soundHitGround, transform.position, 1f, 1f, -1);
                hitGround = true;

                // The shake only depends on distance to player 0.
                if (Vector3.Distance(transform.position, Level.GetPlayer(0).transform.position) < 6f)
                {
                    CameraShake.Shake(0.02f, 0.05f, 0.2f);
                }
            }

            transform.position = pos;
            UpdateShadowY();
        }

        if (hitGround)
        {
            // Rolling starts on the same step as landing, because this block runs after hitGround
            // is set.
            transform.position += direction * Time.deltaTime * rollSpeed;

            if (Physics.Raycast(transform.position + Vector3.up * 0.1f, direction, 0.4f, (int)Game.Defines.layers.solidCollision))
            {
                Break();
                return;
            }

            if (IsGround() == false)
            {
                // Clearing the hop state makes the next landing hop again.
                hitGround = false;
                jumpTimer = 0f;
                jumped = false;
            }
        }
    }

    private void Break()
    {
        SoundPlayer.PlaySoundOnPosition(soundDestroy, transform.position, 1f, 1f, -1);

        for (int i = 0; i < particlesAmount; i++)
            ObjectsPool.Spawn_ParticleSmall(destroyParticles, GameUtil.RandomPositionInRange(transform.position + Vector3.up * 0.3f, 0.1f, 0.1f, 0.1f));

        SaveGame.UnregisterDynamicSaveable(this);
        Destroy(gameObject);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            // Unity's Destroy waits until the end of the frame, so the damage call after Break
            // still runs. Returning skips the creature path.
            PushManager.Push(Level.GetPlayer(0).transform, 1f, pushForce, (Level.GetPlayer(0).transform.position - transform.position).normalized, 0.3f);
            Break();

            Level.GetPlayer(0).Damage(damage, transform.position);
            return;
        }

        var creature = other.gameObject.GetComponent<Creature>();

        // Creatures take a flat 100 instead of damage.
        if (creature)
            creature.Damage(100, transform.position);

        // Any other accepted overlap breaks the boulder as well.
        Break();
    }

    public string SaveObject_Dynamic()
    {
        string id = Game.Defines.worldBank.GetSaveableID("Boulder");

        // Without a bank id, the boulder stops being saved and gives an empty record.
        if (string.IsNullOrEmpty(id))
        {
            SaveGame.UnregisterDynamicSaveable(this);
            return "";
        }

        const int FORMAT_IDENTIFIER = 4;

        // Fields split on '=' by index: 0 format, 1 id, 2 jumpTimer in hundredths, 3 and 4 flags,
        // 5 position, 6 direction. A jumpTimer of 0.337 is stored as 33.
        return FORMAT_IDENTIFIER.ToString()
            + "="
            + id
            + "="
            + ((int)(jumpTimer * 100f)).ToString()
            + "="
            + (hitGround ? "1" : "0")
            + "="
            + (jumped ? "1" : "0")
            + "="
            + SaveGame.Vector3ToString(transform.position, "*")
            + "="
            + SaveGame.Vector3ToString(direction, "*");
    }

    public void LoadObject_Dynamic(ref string[] val)
    {
        // Stored 33 becomes 0.33, because the hundredths were cut off when saving.
        jumpTimer = (int.Parse(val[2]) / 100f);
        hitGround = val[3] == "1";
        jumped = val[4] == "1";
        transform.position = SaveGame.StringToVector3(val[5], "*");
        direction = SaveGame.StringToVector3(val[6], "*");
        // Registers here because Start skips registration for loaded boulders.
        SaveGame.RegisterDynamicSaveable(this);

        loaded = true;
    }
}
