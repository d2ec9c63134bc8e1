/*
 * Drives a one-shot forward blast. Fire activates the object, hides the weapon and restarts the
 * "shot" animation. OnShot does the sphere sweep that damages destructables and creatures, and
 * OnHidden and OnReallyHidden show the weapon again and deactivate the object. Start sets the
 * static Instance, after which the object deactivates itself until fired. While active, Update
 * tints each visual by the first player's ground shade.
 */
using UnityEngine;
using UI = UnityEngine.UI;

public class DivineBlast : MonoBehaviour
{
    //===============================
    // PUBLIC MEMBERS
    //===============================
    public Animator weaponsAnimator;
    public Animator animator;
    public Transform ownerTransform;
    public Transform directionTransform;
    public Color blinkColor;
    public AudioClip sound;
    public UI.Image[] visuals;
    public UltimateAbilityInfo info;

    /// <summary>
    /// Assigned once Start has run; before that it is null.
    /// </summary>
    public static DivineBlast Instance { get; internal set; }

    //===============================
    // STANDARD METHODS
    //===============================
    void Start()
    {
        Instance = this;
        gameObject.SetActive(false);
    }


    //===============================
    // PUBLIC METHODS
    //===============================
    public void Fire()
    {
        gameObject.SetActive(true);
        weaponsAnimator.Play("weapon-hide");
        animator.Play("shot", -1, 0);
    }

    public void Update()
    {
        // Multiplying Color.white also scales alpha, so the loop sets alpha back to 1 before
        // applying the colour.
        var color = Color.white * Level.GetPlayer(0).GroundShadeValue;
        foreach(var t in visuals)
        {
            color.a = 1;
            t.color = color;
        }
    }

    /// <summary>
    /// Doubled while the player's weapon power is active; for example, info.damage 10 gives 20.
    /// </summary>
    int Damage => info.damage * (Level.Player1.consumableInterface.WeaponPower ? 2 : 1);

    public void OnShot()
    {
        SoundPlayer.PlaySound(sound, 1.0f);
        CameraShake.Shake(0.03f, 0.04f, 0.25f);
        Level.GetPlayer(0).fader.Blink(blinkColor, false);

        LayerMask mask = (int)Game.Defines.layers.objects;

        var position =  ownerTransform.position + Vector3.up * 0.5f;
        float radius = 0.5f;
        // Starting the sweep one radius ahead keeps the sphere from beginning around the owner. It
        // then travels info.range along the direction transform's forward on the objects layer.
        var hits = Physics.SphereCastAll(position + directionTransform.forward * radius, radius, directionTransform.forward, info.range, mask);
        foreach(var hit in hits)
        {
            // Anything tagged Player is skipped. A collider that has both a Destructable and a
            // Creature is damaged by both branches.
            if(hit.transform.tag != "Player")
            {
                var dest = hit.collider.GetComponent<Destructable>();
                if (dest)
                {
                    dest.Damage(Damage);
                    var destroyed = dest.IsDestroyed();
                    // The stronger shake is used only when the hit destroyed the target and the
                    // target opts into the default destroy shake.
                    if (destroyed && dest.useDefaultShakeOnDestroy)
                    {
                        CameraShake.Shake(0.02f, 0.05f, 0.2f);
                    }
                    else
                    {
                        CameraShake.Shake(0.015f, 0.04f, 0.1f);
                    }
                }

                if(hit.collider.TryGetComponent<Creature>(out var creature))
                {
                    var a = hit.point - directionTransform.forward;
                    var d = new Vector3(a.z, a.y + Random.Range(-0.1f, 0.1f), a.x).normalized;
                    creature.Damage(Damage, position + Vector3.up * 0.8f, ElementalEffect.none);
                    PushManager.Push(creature.transform, 2, 2.5f, ownerTransform.forward, 0.3f);
                    // The player heals 7 for every creature the sweep hits, so hitting three
                    // creatures heals 21.
                    Level.Player1.Heal(7, true);
                    if(!creature.Alive)
                    {
                        CameraShake.Shake(0.03f, 0.05f, 0.2f);
                    }
                    else
                    {
                        CameraShake.Shake(0.015f, 0.04f, 0.1f);
                    }
                }
            }
        }
    }

    public void OnHidden()
    {
        weaponsAnimator.Play("weapon-show");
    }

    public void OnReallyHidden()
    {
        gameObject.SetActive(false);
    }
}
