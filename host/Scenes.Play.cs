using UnityEngine;
using UnityEngine.InputSystem;

// What the level scenes hold for play: the mace's swing (its hand's animator raises the hit and the end of the cooldown) and
// its alternative attack, the small particles' pool, the player's layer, which enemies look for, the HUD's pain indicators,
// the chunk scanner and the ridden rat's controller.
public static partial class Scenes
{
    static void PlayerForPlay(PlayerController controller, WeaponMace mace, Hud hud)
    {
        controller.gameObject.layer = LayerMask.NameToLayer("Creature"); // the player's layer (DC_God): Game Defines' layers.player
        for (int layer = 0; layer < 32; layer++) Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Chunk"), layer); // noclip's layer (DC_God) meets nothing
        RatMount(Object.FindObjectOfType<VehicleController>());
        var scanner = Child(controller.transform, "Chunk Scanner", typeof(SphereCollider)); // the chunks' trigger, on their layer: no body meets it
        scanner.layer = LayerMask.NameToLayer("Chunk");
        scanner.GetComponent<SphereCollider>().isTrigger = true;
        Set(controller, "chunkScanner", scanner.GetComponent<SphereCollider>());
        hud.painNodesRoot = Child(hud.transform, "Pain Indicators", typeof(RectTransform)).transform;
        for (int i = 0; i < 4; i++) Child(hud.painNodesRoot, "Pain " + i, typeof(RectTransform), typeof(UnityEngine.UI.Image));
        var pool = Object.FindObjectOfType<ObjectsPool>();
        pool.prefabParticleSmall = Resources.Load<GameObject>("Objects/Particle Small");
        pool.containerSmallParticles = Child(pool.transform, "Small Particles").transform;
        pool.containers = Child(pool.transform, "Containers").transform;
        var hand = Animation(mace.gameObject, "mace-swing", 0.5f, (0.2f, "OnFireAnimationEvent"), (0.5f, "ClearWeaponCooldown"));
        hand.runtimeAnimatorController.animationClips = new[] { new AnimationClip { name = "mace-idle" }, hand.runtimeAnimatorController.animationClips[0],
            new AnimationClip { name = "mace-alt-charge", wrapMode = WrapMode.ClampForever }, Clip("mace-alt-swing", 0.5f, (0.2f, "OnAltFireAnimationEvent"), (0.45f, "OnAttackEnd")) };
        // The alternative attack: raised while "alt" is held, swung once it is let go.
        hand.runtimeAnimatorController.transitions = new[] { new AnimatorTransition { from = "mace-idle", to = "mace-alt-charge", parameter = "alt" },
            new AnimatorTransition { from = "mace-alt-charge", to = "mace-alt-swing", parameter = "alt", value = 0 } };
        Set(mace, "rightHandAnimator", hand);
    }

    // The ridden rat (EnslavedRat.Use → VehicleController.RideIt): inactive until ridden, as the scene holds it. On its root the body
    // that walks (the player rides as its child), its PlayerInput (Level.LockAllGameplayInput looks there) and moves; its own camera and fader.
    static void RatMount(VehicleController vehicle)
    {
        var go = vehicle.gameObject;
        Object.DestroyImmediate(vehicle.controller.gameObject);
        Object.DestroyImmediate(vehicle.playerInput.gameObject);
        go.layer = LayerMask.NameToLayer("Creature");
        vehicle.controller = go.AddComponent<CharacterController>();
        vehicle.controller.center = Vector3.up * 0.5f;
        vehicle.controller.height = 0.9f;
        vehicle.controller.radius = 0.3f;
        vehicle.playerInput = go.AddComponent<PlayerInput>();
        Set(vehicle.playerInput, "m_Actions", Resources.Load<InputActionAsset>(InputActions));
        Set(vehicle.playerInput, "m_DefaultActionMap", "Player");
        vehicle.cameraRoot = Child(go.transform, "Camera Root").transform;
        vehicle.cameraRoot.localPosition = Vector3.up * 0.5f;
        var camera = Child(vehicle.cameraRoot, "Camera", typeof(Camera), typeof(AudioListener));
        camera.tag = "MainCamera"; // the main camera while riding (the player's is off)
        vehicle.fader = camera.AddComponent<CameraFader>();
        Object.DestroyImmediate(vehicle.animator.gameObject);
        // its bite, and its leap: the charge held ("charging") makes it ready, let go it leaps
        var animator = vehicle.animator = Animation(go, "idle", 1f);
        var charge = Clip("charge", 0.5f, (0.45f, "Event_LeapReady"));
        charge.wrapMode = WrapMode.ClampForever;
        animator.runtimeAnimatorController.animationClips = new[] { animator.runtimeAnimatorController.animationClips[0],
            Clip("attack", 0.4f, (0.2f, "Event_OnAttack"), (0.35f, "Event_OnAttackEnd")), charge, Clip("leap", 0.4f) };
        animator.runtimeAnimatorController.transitions = new[] { new AnimatorTransition { from = "idle", to = "charge", parameter = "charging" },
            new AnimatorTransition { from = "charge", to = "idle", parameter = "charging", value = 0 } };
        Set(vehicle, "info", Resources.Load<CreatureInfo>("Entities/Rat Mount"));
        Object.FindObjectOfType<Level>().vehicleController = vehicle;
        go.SetActive(false);
    }
}
