using UnityEngine;

// What the level scenes hold for play: the mace's swing (its hand's animator raises the hit and the end of the cooldown) and
// its alternative attack, the small particles' pool, the player's layer, which enemies look for, the HUD's pain indicators, and
// the ridden rat's controller, off until the player rides (its object stays active: Level.LockAllGameplayInput reaches its PlayerInput).
public static partial class Scenes
{
    static void PlayerForPlay(PlayerController controller, WeaponMace mace, Hud hud)
    {
        controller.gameObject.layer = LayerMask.NameToLayer("Creature"); // the player's layer (DC_God): Game Defines' layers.player
        for (int layer = 0; layer < 32; layer++) Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Chunk"), layer); // noclip's layer (DC_God) meets nothing
        Object.FindObjectOfType<VehicleController>().enabled = false; // off until ridden: Creature.Damage passes hits to it when on
        hud.painNodesRoot = Child(hud.transform, "Pain Indicators", typeof(RectTransform)).transform;
        for (int i = 0; i < 4; i++) Child(hud.painNodesRoot, "Pain " + i, typeof(RectTransform), typeof(UnityEngine.UI.Image));
        var pool = Object.FindObjectOfType<ObjectsPool>();
        pool.prefabParticleSmall = Resources.Load<GameObject>("Objects/Particle Small");
        pool.containerSmallParticles = Child(pool.transform, "Small Particles").transform;
        pool.containers = Child(pool.transform, "Containers").transform;
        var hand = Animation(mace.gameObject, "mace-swing", 0.5f, (0.2f, "OnFireAnimationEvent"), (0.45f, "ClearWeaponCooldown"));
        hand.runtimeAnimatorController.animationClips = new[] { new AnimationClip { name = "mace-idle" }, hand.runtimeAnimatorController.animationClips[0],
            new AnimationClip { name = "mace-alt-charge", wrapMode = WrapMode.ClampForever }, Clip("mace-alt-swing", 0.5f, (0.2f, "OnAltFireAnimationEvent"), (0.45f, "OnAttackEnd")) };
        // The alternative attack: raised while "alt" is held, swung once it is let go.
        hand.runtimeAnimatorController.transitions = new[] { new AnimatorTransition { from = "mace-idle", to = "mace-alt-charge", parameter = "alt" },
            new AnimatorTransition { from = "mace-alt-charge", to = "mace-alt-swing", parameter = "alt", value = 0 } };
        Set(mace, "rightHandAnimator", hand);
    }
}
