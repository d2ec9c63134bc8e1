using System;
using UnityEngine;
using Object = UnityEngine.Object;

// The player's arsenal in the level scenes: the consumables' effects (their fx prefabs and the HUD's effect timers).
public static partial class Scenes
{
    static void Arsenal(PlayerController controller, WeaponsInterface weapons, Hud hud)
    {
        Object.FindObjectOfType<AudioSourcePool>().audioSourcePrefab = Resources.Load<GameObject>("Objects/Audio Source"); // sounds placed in the world
        controller.info = Resources.Load<CreatureInfo>("Entities/Player"); // its health and armor limits
        var consumables = controller.consumableInterface = Child(controller.transform, "Consumables").AddComponent<ConsumableInterface>();
        consumables.player = controller;
        consumables.prefScrollRingOfFireProjectile = Resources.Load<GameObject>("Objects/Hellfire Projectile");
        consumables.fireShieldFxPrefab = Resources.Load<GameObject>("Objects/Fire Shield");
        consumables.arcaneShieldFxPrefab = Resources.Load<GameObject>("Objects/Arcane Shield");
        var weaponsAnimator = WeaponsAnimator(weapons);
        // The Divine Blast (game scene): the hands put away, the shot, the hands back.
        var blast = Object.FindObjectOfType<DivineBlast>();
        if (blast)
        {
            blast.weaponsAnimator = weaponsAnimator;
            blast.animator = Clips(blast.gameObject, Clip("idle", 1f), Clip("shot", 0.8f, (0.3f, "OnShot"), (0.6f, "OnHidden"), (0.8f, "OnReallyHidden")));
            blast.ownerTransform = controller.transform;
            blast.directionTransform = controller.fader.transform;
            blast.info = Resources.Load<UltimateAbilityInfo>("Entities/Divine Blast");
        }
        var fireRings = weapons.weaponFireRings = Weapon<WeaponFireRings>(controller, weapons, "Fire Rings");
        foreach (var hand in new[] { "Left", "Right" })
            Set(fireRings, hand.ToLower() + "HandAnimator", Clips(fireRings.gameObject, Clip("idle", 1f), Clip("fire-" + hand.ToLower(), 0.3f, (0.25f, "ClearWeaponCooldown"))));
        var striker = Weapon<WeaponSpellCannon>(controller, weapons, "Spell Striker");
        weapons.weaponSpellCannon = striker;
        striker.animator = Clips(striker.gameObject, Clip("idle", 1f), Clip("fire", 0.5f, (0.2f, "AnimationEvent_ReloadSound"), (0.45f, "AnimationEvent_OnReloadingEnd")),
            Clip("alt", 0.6f, (0.55f, "AnimationEvent_OnReloadingEnd")));
        striker.prefabProjectile = Resources.Load<GameObject>("Objects/Arcane Orb Projectile");
        striker.visualRail = Resources.Load<GameObject>("Objects/Spell Striker Visual Rail");
        var staff = Weapon<WeaponIceStaff>(controller, weapons, "Frostweaver");
        weapons.weaponIceStaff = staff;
        staff.animator = Clips(staff.gameObject, Clip("idle", 1f), Clip("fire", 1f), Clip("secondary", 0.6f, (0.3f, "OnShatter"), (0.55f, "OnSecondaryEnded")));
        var pyroblast = Weapon<WeaponFireball>(controller, weapons, "Pyroblast");
        weapons.weaponPyroblast = pyroblast;
        Set(pyroblast, "weaponAnimator", Clips(pyroblast.gameObject, Clip("idle", 1f), Clip("fire", 0.6f, (0.15f, "ShootProjectile"), (0.3f, "Reload"), (0.6f, "OnCooldown")), // the cooldown ends with the clip
            Clip("alt", 0.8f, (0.2f, "ShootAlternative"), (0.8f, "OnCooldown"))));
        var gauntlets = Weapon<WeaponStormGauntlets>(controller, weapons, "Storm Gauntlets");
        weapons.weaponStormGauntlets = gauntlets;
        gauntlets.animator = Clips(gauntlets.gameObject, Clip("idle", 1f), Clip("alt-fire", 0.6f, (0.2f, "PlayCrackle"), (0.55f, "OnSecondaryEnded")));
        // Its alternative attack: a marker (hidden until its creature is targeted) per creature it can link, the link itself, and what
        // the aim picks creatures on (walls in the way).
        gauntlets.rootTargetLockers = Child(gauntlets.transform, "Target Lockers").transform;
        for (int i = 0; i < 4; i++)
        {
            var locker = Child(gauntlets.rootTargetLockers, "Target Locker " + (i + 1));
            Child(locker.transform, "Blink"); // blinks as its creature is targeted
            locker.SetActive(false);
        }
        gauntlets.prefabLink = Resources.Load<GameObject>("Objects/Lightning Link");
        gauntlets.maskTargetCheck = Game.Defines.layers.objects | Game.Defines.layers.solidCollision;
        var crossbow = Weapon<WeaponCrossbow>(controller, weapons, "Crossbow");
        weapons.weaponCrossbow = crossbow;
        crossbow.animator = Clips(crossbow.gameObject, Clip("idle", 1f), Clip("fire", 0.5f, (0.45f, "OnReloadEvent")));
        var orb = weapons.weaponMagicOrb = Weapon<WeaponMagicOrb>(controller, weapons, "Magic Orb");
        Set(orb, "animator", Clips(orb.gameObject, Clip("idle", 1f), Clip("throw", 0.6f, (0.25f, "AnimationEvent_OnThrow"), (0.55f, "AnimationEvent_OnThrowEnd"))));
        Set(orb, "orbPrefab", Resources.Load<GameObject>("Objects/Magic Orb Bomb"));
        Set(orb, "throwForce", new Vector3(0f, 2f, 6f));
        // One timer per effect, hidden until its effect starts; its label shows the seconds left.
        var effects = consumables.hudEffects = Child(hud.transform, "Active Effects", typeof(RectTransform)).AddComponent<HudActiveEffects>();
        Set(effects, "effectDefines", Array.ConvertAll((EffectType[])Enum.GetValues(typeof(EffectType)), type =>
        {
            var row = Child(effects.transform, "Effect " + type, typeof(RectTransform)).transform;
            return new HudActiveEffects.EffectDefine { transform = row, label = Text(row, "Effect " + type, ""), type = type };
        }));
    }

    // The weapons' switch: the animator of Weapons, whose clips tell it when the next weapon is in hand and when the switch ended,
    // and, back to idle, that a quick action's swing or throw ended (the weapon held before is switched back to).
    static Animator WeaponsAnimator(WeaponsInterface weapons)
    {
        var animator = Clips(weapons.gameObject, Clip("weapon-idle", 1f, (0.15f, "Event_OnAttackEnd")), Clip("weapon-switch", 0.4f, (0.2f, "Event_OnWeaponSwitch"), (0.4f, "Event_OnWeaponSwitchEnd")),
            Clip("weapon-show", 0.3f, (0.3f, "OnWeaponShown")), Clip("weapon-hide", 0.3f));
        Set(weapons, "weaponsAnimator", animator);
        return animator;
    }

    // A weapon of the player's: its component under Weapons (put away until switched to) with its WeaponInfo, its owner and the
    // direction it fires in.
    static T Weapon<T>(PlayerController player, WeaponsInterface weapons, string name) where T : Weapon
    {
        var weapon = Child(weapons.transform, name).AddComponent<T>();
        weapon.info = Resources.Load<WeaponInfo>("Weapons/" + name);
        Set(weapon, "ownerTransform", player.transform);
        Set(weapon, "directionTransform", player.fader.transform); // where the player looks
        weapon.gameObject.SetActive(false);
        Widgets(weapon);
        return weapon;
    }

    // An animator on the weapon's own object (so its clips' events reach the weapon), its first clip the idle state it returns to.
    static Animator Clips(GameObject go, params AnimationClip[] clips)
    {
        var animator = go.AddComponent<Animator>();
        animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = clips };
        return animator;
    }

    static AnimationClip Clip(string name, float length, params (float time, string function)[] events) =>
        new AnimationClip { name = name, length = length, events = Array.ConvertAll(events, e => new AnimationEvent { time = e.time, functionName = e.function }) };
}
