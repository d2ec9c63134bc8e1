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
        // One timer per effect, hidden until its effect starts; its label shows the seconds left.
        var effects = consumables.hudEffects = Child(hud.transform, "Active Effects", typeof(RectTransform)).AddComponent<HudActiveEffects>();
        Set(effects, "effectDefines", Array.ConvertAll((EffectType[])Enum.GetValues(typeof(EffectType)), type =>
        {
            var row = Child(effects.transform, "Effect " + type, typeof(RectTransform)).transform;
            return new HudActiveEffects.EffectDefine { transform = row, label = Text(row, "Effect " + type, ""), type = type };
        }));
    }
}
