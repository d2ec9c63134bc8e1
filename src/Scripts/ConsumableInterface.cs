/*
 * Runs the player's consumable items and the timed buffs they grant. Consume looks up the item's
 * data and plays its feedback. It then either applies an instant effect (healing, projectile ring,
 * frost, push, nova, blink) or starts one of eight ConsumableEffect timers. Start builds those
 * timers through SetupFx, each with a duration and a pair of callbacks that switch shader
 * keywords, global shader values and HUD icons. Update ticks each active timer and sends its
 * rounded remaining seconds to the HUD, while Save and Load turn the active timers into a compact
 * string and back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ConsumableInterface : MonoBehaviour
{
    public static readonly float SpellHastenValue = 1.5f;

    public PlayerController player;
    public Material weaponsMaterial;
    public HudActiveEffects hudEffects;

    [Header("Repulsion")]
    public GameObject repulseEnemyFx;

    [Header("Fire Shield")]
    public GameObject fireShieldFxPrefab;

    [Header("Frostbreath")]
    public GameObject frostBreathFxPrefab;
    public AudioClip soundFrostBreath;

    [Header("Holy Blast")]
    public GameObject smiteFxPrefab;
    public GameObject holyNovaFxPrefab;
    public AudioClip soundSmite;

    [Header("Arcane Shield")]
    public GameObject arcaneShieldFxPrefab;

    /// <summary>
    /// Holds every effect built by SetupFx, in setup order. Update walks this list and skips
    /// inactive entries.
    /// </summary>
    private List<ConsumableEffect> effects = new List<ConsumableEffect>();
    /// <summary>
    /// Each named effect below is created by SetupFx during Start and is also in the effects list,
    /// so Update tells them apart by reference. Save, Load and the state properties expect Start to
    /// have run first.
    /// </summary>
    private ConsumableEffect invisibleFx;
    private ConsumableEffect divineFx;
    private ConsumableEffect runeFx;
    private ConsumableEffect torchFx;
    private ConsumableEffect fireShieldFx;
    private ConsumableEffect hasteFx;
    private ConsumableEffect spellHasteFx;
    private ConsumableEffect arcaneShieldFx;

    [Header("Prefabs")]
    public GameObject prefScrollRingOfFireProjectile;

    [Header("Sounds")]
    public AudioClip soundBlink;

    /// <summary>
    /// Each state property reads the Active flag of its effect and assumes Start has already
    /// created that effect.
    /// </summary>
    public bool Invisible
    {
        get { return invisibleFx.Active; }
    }

    public bool Divine
    {
        get { return divineFx.Active; }
    }

    public bool WeaponPower
    {
        get { return runeFx.Active; }
    }

    public bool Torch
    {
        get { return torchFx.Active; }
    }

    public bool FireShield
    {
        get { return fireShieldFx.Active; }
    }

    public bool Hasten
    {
        get { return hasteFx.Active; }
    }

    public bool Spellhasten
    {
        get { return spellHasteFx.Active; }
    }

    public bool ArcaneShield
    {
        get { return arcaneShieldFx.Active; }
    }

    /// <summary>
    /// _DivineEnabled is a global shader value, so it is cleared here or it would stay set for
    /// every shader after this object is gone.
    /// </summary>
    private void OnDestroy()
    {
        Shader.SetGlobalInt("_DivineEnabled", 0);
    }

    /// <summary>
    /// Writes one entry per active effect as tag:timer:duration, with both times in whole
    /// milliseconds and each entry ended by '='. Example: invisibility with Timer 3.2567 and
    /// Duration 15 gives "inv:3256:15000=". The int cast truncates, dropping anything under a
    /// millisecond. Inactive effects write nothing, so with no buffs running the result is empty.
    /// </summary>
    public string Save()
    {
        string content = "";

        if (Invisible)
        {
            content += "inv:" + ((int)(invisibleFx.Timer * 1000)).ToString() + ":" + ((int)(invisibleFx.Duration * 1000)).ToString() + "=";
        }

        if (Divine)
        {
            content += "div:" + ((int)(divineFx.Timer * 1000)).ToString() + ":" + ((int)(divineFx.Duration * 1000)).ToString() + "=";
        }

        if (WeaponPower)
        {
            content += "pow:" + ((int)(runeFx.Timer * 1000)).ToString() + ":" + ((int)(runeFx.Duration * 1000)).ToString() + "=";
        }

        if (Torch)
        {
            content += "tor:" + ((int)(torchFx.Timer * 1000)).ToString() + ":" + ((int)(torchFx.Duration * 1000)).ToString() + "=";
        }

        if (FireShield)
        {
            content += "fsh:" + ((int)(fireShieldFx.Timer * 1000)).ToString() + ":" + ((int)(fireShieldFx.Duration * 1000)).ToString() + "=";
        }


        if (Hasten)
        {
            content += "hst:" + ((int)(hasteFx.Timer * 1000)).ToString() + ":" + ((int)(hasteFx.Duration * 1000)).ToString() + "=";
        }

        if (Spellhasten)
        {
            content += "shs:" + ((int)(spellHasteFx.Timer * 1000)).ToString() + ":" + ((int)(spellHasteFx.Duration * 1000)).ToString() + "=";
        }

        if (ArcaneShield)
        {
            content += "ash:" + ((int)(arcaneShieldFx.Timer * 1000)).ToString() + ":" + ((int)(arcaneShieldFx.Duration * 1000)).ToString() + "=";
        }

        return content;
    }

    /// <summary>
    /// Reverses Save: it splits on '=', then on ':', and restarts each tagged effect with the
    /// stored times turned back into seconds. Tags it does not know are parsed but otherwise
    /// ignored.
    /// </summary>
    public void Load(string content)
    {
        string[] assigns = content.Split('=');

        foreach (string entry in assigns)
        {
            // The piece after the final '=' is empty and is skipped here, and any fragment under
            // three characters is dropped the same way.
            if (entry.Length < 3)
            {
                continue;
            }

            string[] assign = entry.Split(':');

            // Example: "inv:3256:15000" gives timer 3.256 and duration 15. int.Parse throws on
            // non-numeric text, and an entry without two ':' throws on the index, so one malformed
            // entry stops the rest of the load.
            float timer = int.Parse(assign[1]) / 1000f;
            float duration = int.Parse(assign[2]) / 1000f;

            if (assign[0] == "inv")
            {
                // Start runs before SetTimes, so the saved times are applied last. SetTimes takes
                // the duration before the timer, the reverse of their order in the saved string.
                invisibleFx.Start();
                invisibleFx.SetTimes(duration, timer);
            }
            else if (assign[0] == "div")
            {
                divineFx.Start();
                divineFx.SetTimes(duration, timer);
            }
            else if (assign[0] == "pow")
            {
                runeFx.Start();
                runeFx.SetTimes(duration, timer);
            }
            else if (assign[0] == "tor")
            {
                torchFx.Start();
                torchFx.SetTimes(duration, timer);
            }
            else if (assign[0] == "fsh")
            {
                fireShieldFx.Start();
                fireShieldFx.SetTimes(duration, timer);
            }
            else if (assign[0] == "hst")
            {
                hasteFx.Start();
                hasteFx.SetTimes(duration, timer);
            }
            else if (assign[0] == "shs")
            {
                spellHasteFx.Start();
                spellHasteFx.SetTimes(duration, timer);
            }
            else if (assign[0] == "ash")
            {
                arcaneShieldFx.Start();
                arcaneShieldFx.SetTimes(duration, timer);
            }
        }
    }

    /// <summary>
    /// The Stop calls run before any effect exists. They turn the weapon material keywords, global
    /// shader values and HUD icons off, because this state lives outside this object and could
    /// already be set.
    /// </summary>
    private void Start()
    {
        Stop_Invisibility();
        Stop_Divine();
        Stop_PowerRune();
        Stop_Torch();
        Stop_FireShield();
        Stop_Haste();
        Stop_ArcaneShield();

        // The number given to SetupFx is the duration passed to the effect's Setup, in the unit
        // Save stores as thousandths. The two lambdas run the matching Start_ and Stop_ methods.
        SetupFx(ref invisibleFx, 15, () =>
        {
            Start_Invisibility();
        }, () =>
        {
            Stop_Invisibility();
        });

        SetupFx(ref divineFx, 5, () =>
        {
            Start_Divine();
        }, () =>
        {
            Stop_Divine();
        });

        SetupFx(ref runeFx, 15, () =>
        {
            Start_PowerRune();
        }, () =>
        {
            Stop_PowerRune();
        });

        SetupFx(ref torchFx, 30, () =>
        {
            Start_Torch();
        }, () =>
        {
            Stop_Torch();
        });

        SetupFx(ref fireShieldFx, 20, () =>
        {
            Start_FireShield();
        }, () =>
        {
            Stop_FireShield();
        });

        SetupFx(ref hasteFx, 15, () =>
        {
            Start_Haste();
        }, () =>
        {
            Stop_Haste();
        });

        SetupFx(ref spellHasteFx, 15, () =>
        {
            Start_Spellhaste();
        }, () =>
        {
            Stop_Spellhaste();
        });

        SetupFx(ref arcaneShieldFx, 5, () =>
        {
            Start_ArcaneShield();
        }, () =>
        {
            Stop_ArcaneShield();
        });
    }

    /// <summary>
    /// The field is taken by ref so that, when it is null, the new ConsumableEffect is written back
    /// into it; an existing instance is reused and set up again. Each call appends to effects
    /// without checking for duplicates.
    /// </summary>
    private void SetupFx(ref ConsumableEffect effect, float duration, UnityAction start, UnityAction stop)
    {
        if (effect == null)
        {
            effect = new ConsumableEffect();
        }

        effect.Setup(duration, start, stop);
        effects.Add(effect);
    }

    /// <summary>
    /// Only active effects are ticked. After each tick the remaining time goes to the HUD in whole
    /// seconds, and Mathf.RoundToInt rounds halves to even, so 4.5 shows 4 and 5.5 shows 6.
    /// </summary>
    private void Update()
    {
        foreach (ConsumableEffect effect in effects)
        {
            if (effect.Active)
            {
                effect.Update();

                // The effect is matched by reference to pick its HUD entry; an effect matching
                // none of the fields would still tick but get no HUD update.
                if (effect == invisibleFx)
                {
                    hudEffects.UpdateTime(EffectType.invisibility, Mathf.RoundToInt(effect.GetEffectTimeRemaining()));
                }
                else if (effect == divineFx)
                {
                    hudEffects.UpdateTime(EffectType.divine, Mathf.RoundToInt(effect.GetEffectTimeRemaining()));
                }
                else if (effect == runeFx)
                {
                    hudEffects.UpdateTime(EffectType.weaponPower, Mathf.RoundToInt(effect.GetEffectTimeRemaining()));
                }
                else if (effect == torchFx)
                {
                    hudEffects.UpdateTime(EffectType.torch, Mathf.RoundToInt(effect.GetEffectTimeRemaining()));
                }
                else if (effect == fireShieldFx)
                {
                    hudEffects.UpdateTime(EffectType.fireShield, Mathf.RoundToInt(effect.GetEffectTimeRemaining()));
                }
                else if (effect == hasteFx)
                {
                    hudEffects.UpdateTime(EffectType.haste, Mathf.RoundToInt(effect.GetEffectTimeRemaining()));
                }
                else if (effect == spellHasteFx)
                {
                    hudEffects.UpdateTime(EffectType.spellHaste, Mathf.RoundToInt(effect.GetEffectTimeRemaining()));
                }
                else if (effect == arcaneShieldFx)
                {
                    hudEffects.UpdateTime(EffectType.arcaneShield, Mathf.RoundToInt(effect.GetEffectTimeRemaining()));
                }
            }
        }
    }

    /// <summary>
    /// Every item first plays its use sound on the UI channel and blinks the player's fader in its
    /// color, whatever its type. The switch then applies the effect, and types without a case get
    /// only that feedback.
    /// </summary>
    public void Consume(ConsumableType type)
    {
        PickupInfo item = Game.Defines.entitiesBank.GetConsumable(type);
        SoundPlayer.PlaySound(item.soundUse, SoundPlayer.SoundChannelType.ui);
        player.GetFader().Blink(item.blinkColor, false);

        switch (type)
        {
            case ConsumableType.health:
                player.Heal(item.useAmount);
                break;

            case ConsumableType.invisibility:
                // Only invisibility passes the item's useAmount to Start; the other timed effects
                // start with no argument.
                invisibleFx.Start(item.useAmount);
                break;

            case ConsumableType.weaponPower:
                runeFx.Start();
                break;

            case ConsumableType.invulnerability:
                divineFx.Start();
                break;

            case ConsumableType.torch:
                torchFx.Start();
                break;

            case ConsumableType.haste:
                hasteFx.Start();
                break;

            case ConsumableType.scrollProtection:
                // The visual is spawned only while the shield is off, so using another scroll
                // during it restarts the effect without adding a second visual object. The object
                // is kept in the effect's instancedObjects.
                if (!fireShieldFx.Active)
                {
                    GameObject newFx = Instantiate(fireShieldFxPrefab, transform.position, Quaternion.identity);
                    newFx.GetComponent<Rotate>().SetFollowTransform(player.transform);
                    fireShieldFx.instancedObjects.Add(newFx);
                }
                fireShieldFx.Start();
                break;

            case ConsumableType.scrollHellfire:
                // Sixteen projectiles fan out around the vertical axis, 360/16 = 22.5 degrees
                // apart, starting from the player's facing. They start from a point 0.4 above the
                // weapon center, and each is spawned 0.15 units out along its own direction
                // carrying the item's useAmount.
                Vector3 pos = Level.GetPlayer(0).WeaponCenter.position + Vector3.up * 0.4f;

                for (int i = 0; i < 16; i++)
                {
                    Vector3 dir = (Quaternion.AngleAxis(360f / 16 * i, Vector3.up) * Level.GetPlayer(0).transform.forward).normalized;
                    GameUtil.SpawnProjectile(prefScrollRingOfFireProjectile, pos + dir * 0.15f, dir, Team.Enemy, item.useAmount);
                }
                break;

            case ConsumableType.repulsion:
                Repulse();
                break;

            case ConsumableType.scrollFrostbreath:
                FrostBreath();
                break;

            case ConsumableType.scrollSpellhaste:
                spellHasteFx.Start();
                break;

            case ConsumableType.scrollBlink:
                Blink();
                break;

            case ConsumableType.scrollHolyNova:
                HolyNova(item.useAmount);
                break;

            case ConsumableType.scrollArcaneShield:
                ActivateArcaneShield();
                break;
        }
    }

    /// <summary>
    /// As with the fire shield, the visual is created only while the shield is not already running.
    /// Here it is created as a child of this object and then set to follow the player.
    /// </summary>
    private void ActivateArcaneShield()
    {
        if (!arcaneShieldFx.Active)
        {
            GameObject newFx = Instantiate(arcaneShieldFxPrefab, transform);
            newFx.GetComponent<Rotate>().SetFollowTransform(player.transform);
            arcaneShieldFx.instancedObjects.Add(newFx);
        }
        arcaneShieldFx.Start();
    }

    /// <summary>
    /// Heals the player once at the end, by the item's amount plus 5 for each living undead
    /// creature in range. Example: amount 10 with two undead within 5 units heals 20.
    /// </summary>
    private void HolyNova(int amount)
    {
        int healing = amount;
        Instantiate(holyNovaFxPrefab, transform);

        // Only objects the player's enemy scanner currently holds are checked, and only those with
        // a Creature within 5 units of player 0.
        for (int i = 0; i < player.enemyScanner.ObjectsCount; i++)
        {
            GameObject obj = player.enemyScanner.objects[i];
            Creature creature = obj.GetComponent<Creature>();
            if (creature == null)
            {
                continue;
            }

            float distance = GameUtil.GetDistanceToPlayer(0, obj.transform.position);
            if (distance > 5)
            {
                continue;
            }

            // Each living undead in range gets a smite effect 0.5 above it and pulled 0.2 back
            // toward this object, plus a positional sound and a stun. Other creatures in range are
            // left alone.
            if (creature != null && creature.Alive && creature.info.Undead)
            {
                healing += 5;
                Vector3 dir = (creature.transform.position - transform.position).normalized;
                Vector3 pos = creature.transform.position + Vector3.up * 0.5f - dir * 0.2f;
                Instantiate(smiteFxPrefab, pos, Quaternion.identity);
                SoundPlayer.PlaySoundOnPosition(soundSmite, creature.transform.position, 0.6f, 1f, 5f);

                creature.Stun();
            }
        }

        player.Heal(healing);
    }

    private void Blink()
    {
        SoundPlayer.PlaySound(soundBlink, 1f);
        Level.Player1.Blink();
    }

    private void FrostBreath()
    {
        // The breath visual spawns 0.1 in front of the fader and faces the fader's forward. It is
        // parented to the fader so it follows the view, then lowered 0.15.
        GameObject frost = (Instantiate(frostBreathFxPrefab, player.fader.transform.position + player.fader.transform.forward * 0.1f, Quaternion.identity) as GameObject);
        frost.transform.forward = player.fader.transform.forward;
        frost.transform.parent = player.fader.transform;
        frost.transform.position += Vector3.down * 0.15f;

        SoundPlayer.PlaySound(soundFrostBreath, 1);

        // The hit test sweeps a sphere of radius 0.75 for 2 units along the fader's forward,
        // starting 0.4 above the weapon center, on the objects layer. Colliders tagged Player are
        // skipped, and each Creature hit gets ApplyFrost(30).
        RaycastHit[] hits = Physics.SphereCastAll(player.weaponCenter.position + Vector3.up * 0.4f, 0.75f, player.fader.transform.forward, 2.0f, (int)Game.Defines.layers.objects);
        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i].collider.tag != "Player")
            {
                Creature creature = hits[i].collider.GetComponent<Creature>();
                if (creature)
                {
                    creature.ApplyFrost(30);
                }
            }
        }
    }

    /// <summary>
    /// Sweeps a sphere of radius 0.5 for 2.5 units along the player's forward. The sphere starts
    /// centered 0.5 ahead of a point 0.5 above this object, so its back edge touches that point.
    /// </summary>
    private void Repulse()
    {
        CameraShake.Shake(0.03f, 0.04f, 0.25f);

        Vector3 pos = transform.position + Vector3.up * 0.5f;
        Transform anchor = player.transform;
        float distance = 0.5f;
        RaycastHit[] hits = Physics.SphereCastAll(pos + anchor.forward * distance, distance, anchor.forward, 2.5f, (int)Game.Defines.layers.objects);
        for (int i = 0; i < hits.Length; i++)
        {
            // The tag is read from the hit's transform, which for a collider on a rigidbody is the
            // rigidbody's object, while FrostBreath reads the collider's tag.
            if (hits[i].transform.tag != "Player")
            {
                Creature creature = hits[i].collider.GetComponent<Creature>();
                if (creature)
                {
                    Vector3 forceDir = (hits[i].transform.position - anchor.position).normalized;

                    // The pooled hit effect is placed 0.1 toward the player from the creature and
                    // lifted 0.4. forceDir only positions this effect; the push itself follows the
                    // player's forward.
                    GameObject prefab = ObjectsPool.GetPooledObject(repulseEnemyFx, creature.transform.position - forceDir * 0.1f);
                    prefab.transform.position += Vector3.up * 0.4f;

                    PushManager.PushWithDamageForce(creature.transform, 3, 2.5f, player.transform.forward, 20, 0.3f);

                    // A smaller shake fires for each creature hit, on top of the one at the start.
                    CameraShake.Shake(0.015f, 0.04f, 0.1f);
                }
            }
        }
    }

    /// <summary>
    /// The Start_ and Stop_ pairs are the callbacks given to SetupFx. Keywords set on
    /// weaponsMaterial affect only that material, while Shader.SetGlobalInt and
    /// Shader.EnableKeyword reach every shader.
    /// </summary>
    private void Start_Invisibility()
    {
        weaponsMaterial.EnableKeyword("INVISIBILITY_ON");
        Shader.SetGlobalInt("_GhostEnabled", 1);

        if (hudEffects)
        {
            hudEffects.ShowEffect(EffectType.invisibility, true);
        }
    }

    private void Stop_Invisibility()
    {
        weaponsMaterial.DisableKeyword("INVISIBILITY_ON");
        Shader.SetGlobalInt("_GhostEnabled", 0);

        if (hudEffects)
        {
            hudEffects.ShowEffect(EffectType.invisibility, false);
        }
    }

    private void Start_Divine()
    {
        Shader.SetGlobalInt("_DivineEnabled", 1);
        weaponsMaterial.EnableKeyword("DIVINE_ON");

        if (hudEffects)
        {
            hudEffects.ShowEffect(EffectType.divine, true);
        }
    }

    private void Stop_Divine()
    {
        Shader.SetGlobalInt("_DivineEnabled", 0);
        weaponsMaterial.DisableKeyword("DIVINE_ON");

        if (hudEffects)
        {
            hudEffects.ShowEffect(EffectType.divine, false);
        }
    }

    private void Start_PowerRune()
    {
        Shader.SetGlobalInt("_WeaponPower", 1);
        weaponsMaterial.EnableKeyword("WEAPONPOWER_ON");

        if (hudEffects)
        {
            hudEffects.ShowEffect(EffectType.weaponPower, true);
        }
    }

    private void Stop_PowerRune()
    {
        Shader.SetGlobalInt("_WeaponPower", 0);
        weaponsMaterial.DisableKeyword("WEAPONPOWER_ON");

        if (hudEffects)
        {
            hudEffects.ShowEffect(EffectType.weaponPower, false);
        }
    }

    /// <summary>
    /// Uses hudEffects and AmbientData.Current without checking them, so both must be set. The
    /// torch flag is stored first so that Use runs with it already in place.
    /// </summary>
    private void Start_Torch()
    {
        hudEffects.ShowEffect(EffectType.torch, true);
        AmbientData.torch = true;
        AmbientData.Current.Use();
        Shader.EnableKeyword("TORCH_LIGHT");
    }

    /// <summary>
    /// Also runs from Start, so hudEffects and AmbientData.Current are both checked before use.
    /// </summary>
    private void Stop_Torch()
    {
        if (hudEffects)
        {
            hudEffects.ShowEffect(EffectType.torch, false);
        }
        AmbientData.torch = false;

        if (AmbientData.Current != null)
        {
            AmbientData.Current.Use();
        }
        Shader.DisableKeyword("TORCH_LIGHT");
    }

    /// <summary>
    /// Start_FireShield, Start_ArcaneShield, Start_Haste and Start_Spellhaste use hudEffects
    /// without a check, so it must be assigned before these effects start.
    /// </summary>
    private void Start_FireShield()
    {
        hudEffects.ShowEffect(EffectType.fireShield, true);
    }

    private void Stop_FireShield()
    {
        if (hudEffects)
        {
            hudEffects.ShowEffect(EffectType.fireShield, false);
        }
    }

    /// <summary>
    /// ABILITY is a global keyword, so it is enabled for every shader for as long as the shield
    /// lasts.
    /// </summary>
    private void Start_ArcaneShield()
    {
        Shader.EnableKeyword("ABILITY");
        hudEffects.ShowEffect(EffectType.arcaneShield, true);
    }

    private void Stop_ArcaneShield()
    {
        Shader.DisableKeyword("ABILITY");
        if (hudEffects)
        {
            hudEffects.ShowEffect(EffectType.arcaneShield, false);
        }
    }

    private void Start_Haste()
    {
        hudEffects.ShowEffect(EffectType.haste, true);
    }

    private void Stop_Haste()
    {
        if (hudEffects)
        {
            hudEffects.ShowEffect(EffectType.haste, false);
        }
    }

    private void Start_Spellhaste()
    {
        hudEffects.ShowEffect(EffectType.spellHaste, true);
    }

    private void Stop_Spellhaste()
    {
        if (hudEffects)
        {
            hudEffects.ShowEffect(EffectType.spellHaste, false);
        }
    }

    /// <summary>
    /// These return the same flags as the Invisible, Divine and WeaponPower properties.
    /// </summary>
    public bool IsInvisibile()
    {
        return invisibleFx.Active;
    }

    public bool IsDivine()
    {
        return divineFx.Active;
    }

    public bool IsPowerRune()
    {
        return runeFx.Active;
    }
}
