/*
 * Moves a projectile each physics step by sphere-casting along its flight path against the object
 * layer, then walls, then creatures, and stops at the first layer that reports a hit. ProcessHit
 * applies damage, reflects off reflective shields and triggers shootable switches. Any hit other
 * than a reflection goes to OnHit, which deactivates the object and spawns area damage, camera
 * shake and the destroy effect. Update grows the visual scale and steers toward a followed target.
 * SaveObject_Dynamic and LoadObject_Dynamic round-trip team, damage and direction as an
 * "="-separated string.
 */
using System;
using UnityEngine;

public class Projectile : MonoBehaviour, IDynamicSaveable
{
    private enum HitResult
    {
        None,
        Wall,
        Object,
        Player,
        Creature,
        Reflected
    }


    public float speed = 20;
    public float radius = 0.1f;
    public float soundRange = -1;
    public float soundVolume = 1;
    public float targetFollowStrength = 1f; //Follow strength second stage
    public float followMaxRadians = 15f; //Max rad angle difference from target direction
    public float followRotateMagnitude = 1f;
    public float followDuration = 3;    //Targeting phase
    public ElementalEffect elementalEffect = ElementalEffect.none;
    public float elemenetalEffectFactor = 1;
    public float elementalEffectChance = 1; //Chance of applying elemental effect
    public float gravityValue = 1;
    public RangeFloat speedRandom;
    public RangeFloat startVerticalForce = new RangeFloat(0, 0.5f);

    public Rigidbody body;

    Vector3 flyDirection = Vector3.forward;
    int damage = 1;
    GameObject followingTarget = null;
    [SerializeField]
    private GameObject spawnOnDestroy;
    Team team;
    [SerializeField]
    private bool safetyDestroySpawnEffect;
    [SerializeField]
    private float safetyDestroyTimer = 4;
    float followTimer;
    float followStrength = 0.1f;
    public AudioClip soundHit;
    public AudioClip[] soundsHit;
    public MeshRenderer meshRenderer;
    public MeshAtlasAnimation meshAnimator;
    public Transform visualRoot;
    public string prefabName;
    public ShakeInfo shakeInfo;
    public bool scaleOnStart;
    public AoeDamageInfo aoeInfo;

    RaycastHit hit;

    public bool disableProjectileOnHit;
    [Header("Gravity")]

    public bool gravity;
    private float flySpeed;
    private WeaponInfo weaponInfo;

    /// <summary>
    /// Resets homing, the safety timer, the animation and the scale each time the object is
    /// enabled, so a reused projectile starts clean. flySpeed is drawn once here from speed plus
    /// the random range.
    /// </summary>
    private void OnEnable()
    {
        if(body == null)
        {
            body = GetComponent<Rigidbody>();
        }
        followTimer = 0;
        followStrength = 0.1f;
        followingTarget = null;
        if (soundRange < 0)
            soundRange = 10f;
        safetyDestroyTimer = 4f;

        if (meshAnimator)
        {
            meshAnimator.Reset();
        }
        SaveGame.RegisterDynamicSaveable(this);
        if(visualRoot != null && scaleOnStart)
        {
            visualRoot.localScale = Vector3.one * 0.25f;
        }

        flySpeed = speed + speedRandom.Random;
    }

    /// <summary>
    /// Unregisters from saving before deactivating, so an inactive projectile isn't written into a
    /// save.
    /// </summary>
    private void Disable()
    {
        SaveGame.UnregisterDynamicSaveable(this);
        gameObject.SetActive(false);
    }

    void Update()
    {
        // The scale grows by 4 per second from 0.25, so it reaches full size after about 0.19 s.
        if(visualRoot != null && visualRoot.localScale.x < 1 && scaleOnStart)
        {
            float s = visualRoot.localScale.x;
            s += Time.deltaTime * 4;
            if (s > 1)
                s = 1;
            visualRoot.localScale = Vector3.one * s;
        }
        // Homing runs only for followDuration seconds after FollowTarget. Its strength rises by 1
        // per second from 0.1 up to targetFollowStrength, and the direction is lerped toward a
        // point 0.5 units above the target.
        if (followingTarget != null && followTimer > 0)
        {
            followTimer -= Time.deltaTime;
            followStrength += Time.deltaTime * 1;
            if (followStrength > targetFollowStrength)
                followStrength = targetFollowStrength;
            var pos = followingTarget.transform.position;
            pos.y += 0.5f;
            flyDirection = Vector3.Lerp(flyDirection, (pos - transform.position), Time.deltaTime * followStrength);
            flyDirection.Normalize();
        }

    }

    private void FixedUpdate()
    {
        if (gravity)
        {
            // Gravity lowers the y component by gravityValue per second; the direction isn't
            // renormalized, so the path curves downward.
            flyDirection.y -= Time.deltaTime * gravityValue;
        }

        Vector3 stepDistance = flyDirection * flySpeed * Time.deltaTime;
        bool hitWall = false;
        bool hitCreature = false;
        float rad = radius;
        // The cast starts one radius behind the current position and runs one radius further, so
        // contacts already touching are caught. At speed 20, a 0.02 s step and radius 0.1, it
        // starts 0.1 back and covers 0.5.
        Vector3 start = transform.position - stepDistance.normalized * (rad);
        float distance = stepDistance.magnitude + rad;

        bool hitObject = Physics.SphereCast(start, radius, stepDistance.normalized, out hit, distance, Game.Defines.layers.objects.value);
        if (!hitObject)
        {
            
            hitWall = Physics.SphereCast(start, radius, stepDistance.normalized, out hit, distance, Game.Defines.layers.solidCollision.value);
            if (!hitWall)
            {
                hitCreature = Physics.SphereCast(start, radius, stepDistance.normalized, out hit, distance, Game.Defines.layers.creature.value);
            }
            else
            {
                // Breakable fence glass breaks where it is struck, but the wall still counts as a
                // hit and the projectile ends.
                var wall = hit.collider.GetComponentInChildren<GameWall>();
                if(wall != null)
                {
                    if(wall.FenceType && wall.Breakable)
                    {
                        wall.BreakGlass(hit.normal);
                    }
                }
            }
        }
        if (!hitObject && !hitWall && !hitCreature)  
        {
            body.MovePosition(transform.position + stepDistance);
        }
        else
        {
            HitResult res = ProcessHit(hit);
            // A reflected projectile skips OnHit and keeps flying in its new direction.
            if (res != HitResult.Reflected)
            {
                OnHit();
                if (soundsHit != null && soundsHit.Length > 1)
                {
                    // The hit sound plays only within soundRange plus 2 of player 0; several clips
                    // pick from soundsHit, otherwise the single soundHit is used.
                    if (GameUtil.GetDistanceToPlayer(0, transform.position) < soundRange + 2)
                        SoundPlayer.PlaySoundOnPosition(ref soundsHit, transform.position, soundVolume,
                            UnityEngine.Random.Range(0.9f, 1.1f), soundRange);
                }
                else
                {
                    if (GameUtil.GetDistanceToPlayer(0, transform.position) < soundRange + 2)
                        SoundPlayer.PlaySoundOnPosition(soundHit, transform.position, soundVolume,
                            UnityEngine.Random.Range(0.9f, 1.1f), soundRange);
                }

            }
        }
        // Ends any projectile 4 s after it is enabled, even without a hit.
        safetyDestroyTimer -= Time.deltaTime;
        if (safetyDestroyTimer < 0)
        {
            OnHit();
        }
    }

    public void ForceBreak()
    {
        OnHit();
    }

    private void OnHit()
    {
        // Guards against handling the same projectile twice, for example a hit followed by the
        // safety timeout or a collision callback in the same frame.
        if(!gameObject.activeSelf)
        {
            return;
        }

        Disable();

        // Weapon area damage takes precedence; the projectile's own aoeInfo is used only when no
        // weapon with area damage is set.
        if (weaponInfo && weaponInfo.doesAoe)
        {
            var aod = UnityEngine.Object.Instantiate(Game.Defines.areaOfDamagePrefab, transform.position, Quaternion.identity);
            aod.GetComponent<AreaDamage>().Setup(weaponInfo.baseAoeDamage, weaponInfo.maxRange);
        }
        else
        {
            if(aoeInfo.doesDamage)
            {
                var aod = UnityEngine.Object.Instantiate(Game.Defines.areaOfDamagePrefab, transform.position, Quaternion.identity);
                aod.GetComponent<AreaDamage>().Setup((int)aoeInfo.baseDamage, aoeInfo.range);
            }
        }


        CameraShake.Shake(shakeInfo, GameUtil.GetShakeFactor(transform.position, Level.GetPlayer(0).transform.position));
        if (spawnOnDestroy)
        {
            Vector3 pos = transform.position;
            // When the last cast found a collider, the effect spawns 0.05 units off the surface
            // along the normal; otherwise it spawns at the projectile.
            if(hit.collider)
            {
                pos = hit.point + hit.normal * 0.05f;
            }
            var obj = UnityEngine.Object.Instantiate(spawnOnDestroy, pos, Quaternion.identity);
        }

    }

    internal void SetWeaponInfo(WeaponInfo info)
    {
        weaponInfo = info;
        damage = weaponInfo.damage;
    }

    /// <summary>
    /// Damages any Destructable first, then handles a creature. A reflective shield switches the
    /// team to Any and mirrors the direction with slight random jitter, blinking the screen when
    /// the shield belongs to the player. Colliders tagged "ss" trigger their switch. Only the
    /// Reflected result changes what the caller does.
    /// </summary>
    private HitResult ProcessHit(in RaycastHit hit)
    {
        var dest = hit.collider.GetComponent<Destructable>();
        if (dest)
        {
            dest.Damage(damage);
        }

        var c = hit.collider.GetComponent<Creature>();
        if (c)
        {
            if (c.HasReflectiveShield)
            {
                team = Team.Any;
                Vector3 inDir = flyDirection;
                Vector3 refl = Vector3.Reflect(inDir, hit.normal);
                refl += GameUtil.RandomDirecton3D() * 0.1f;
                refl.Normalize();
                flyDirection = refl;
                if (c.IsPlayer)
                {
                    Level.Player1.fader.Blink(Color.white, false);
                    SoundPlayer.PlaySound(Game.Sounds.reflect, UnityEngine.Random.Range(0.9f, 1.1f), 0.7f);
                }
                return HitResult.Reflected;
            }

            c.Damage(damage, transform.position, elementalEffect, true, this);

            //Check for elemental effect (on monsters)
            if (elementalEffect == ElementalEffect.none && UnityEngine.Random.value <= elementalEffectChance)
            {
                c.ApplyBurning();
            }
        }

        if (hit.collider.tag == "ss")
        {
            var ss = hit.collider.GetComponent<ShootableSwitch>();
            if (ss)
                ss.Hit();
            return HitResult.Object;
        }

        return HitResult.None;
    }

    /// <summary>
    /// The vertical kick is added after normalizing, so a direction of (1,0,0) with a kick of 0.3
    /// becomes (1,0.3,0) and moves slightly faster than flySpeed.
    /// </summary>
    public void SetDirection(Vector3 dir)
    {
        dir.Normalize();
        flyDirection = dir;
        if (gravity)
            flyDirection.y += startVerticalForce.Random;
    }

    

    public void Setup(Team damageTeam, int damageValue, Vector3 startPosition)
    {
        damage = damageValue;
        team = damageTeam;
        if (body)
        {
            body.position = startPosition;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // The projectile ends on any physical collision; players also take its damage, while
        // colliders tagged Creature return without extra damage here.
        OnHit();
        if (collision.collider.tag == "Creature")
        {
            return;
        }
        else if (collision.collider.tag == "Player")
        {
            collision.collider.GetComponent<PlayerController>().Damage(damage, transform.position, elementalEffect);
        }
    }

    private void OnDrawGizmosSelected()
    {
        var col = Color.red;
        col.a = 0.5f;
        Gizmos.color = col;
        Gizmos.DrawSphere(transform.position, radius);
    }

    /// <summary>
    /// Projectiles whose prefab has no saveable ID drop out of saving and return an empty string.
    /// Otherwise the fields are type, prefab ID, position, team, damage and direction, so
    /// LoadObject_Dynamic reads team, damage and direction from indices 3, 4 and 5.
    /// </summary>
    public string SaveObject_Dynamic()
    {
        if(string.IsNullOrEmpty(Game.Defines.worldBank.GetSaveableID(prefabName)))
        {
            SaveGame.UnregisterDynamicSaveable(this);
            return "";
        }

        return ((int)SaveGame.DynamicType.projectile).ToString() + "=" +
            Game.Defines.worldBank.GetSaveableID(prefabName) + "=" +
            SaveGame.Vector3ToString(transform.position, "*") + "=" +
            ((int)team).ToString() + "=" +
            damage.ToString() + "=" +
            SaveGame.Vector3ToString(flyDirection, "*");
    }

    public void LoadObject_Dynamic(ref string[] val)
    {
        team = (Team)int.Parse(val[3]);
        damage = int.Parse(val[4]);
        flyDirection = SaveGame.StringToVector3(val[5], "*");
        SaveGame.RegisterDynamicSaveable(this);
    }


    public void FollowTarget(GameObject target)
    {
        followingTarget = target;
        followTimer = followDuration;
    }
}
