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
        WeaponsAnimator(weapons);
        var fireRings = weapons.weaponFireRings = Weapon<WeaponFireRings>(weapons, "Fire Rings");
        foreach (var hand in new[] { "Left", "Right" })
            Set(fireRings, hand.ToLower() + "HandAnimator", Clips(fireRings.gameObject, Clip("idle", 1f), Clip("fire-" + hand.ToLower(), 0.3f, (0.25f, "ClearWeaponCooldown"))));
        // One timer per effect, hidden until its effect starts; its label shows the seconds left.
        var effects = consumables.hudEffects = Child(hud.transform, "Active Effects", typeof(RectTransform)).AddComponent<HudActiveEffects>();
        Set(effects, "effectDefines", Array.ConvertAll((EffectType[])Enum.GetValues(typeof(EffectType)), type =>
        {
            var row = Child(effects.transform, "Effect " + type, typeof(RectTransform)).transform;
            return new HudActiveEffects.EffectDefine { transform = row, label = Text(row, "Effect " + type, ""), type = type };
        }));
    }

    // The weapons' switch: the animator of Weapons, whose clips tell it when the next weapon is in hand and when the switch ended.
    static void WeaponsAnimator(WeaponsInterface weapons)
    {
        Set(weapons, "weaponsAnimator", Clips(weapons.gameObject, Clip("weapon-idle", 1f), Clip("weapon-switch", 0.4f, (0.2f, "Event_OnWeaponSwitch"), (0.4f, "Event_OnWeaponSwitchEnd")),
            Clip("weapon-show", 0.3f, (0.3f, "OnWeaponShown")), Clip("weapon-hide", 0.3f)));
    }

    // A weapon of the player's: its component under Weapons (put away until switched to) with its WeaponInfo.
    static T Weapon<T>(WeaponsInterface weapons, string name) where T : Weapon
    {
        var weapon = Child(weapons.transform, name).AddComponent<T>();
        weapon.info = Resources.Load<WeaponInfo>("Weapons/" + name);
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
