/*
 * Drives the level-intro cinematic as a scene singleton. Play_LevelIntro, only in the game state,
 * hides the HUD, restarts the intro animation from its first frame, locks player input and shows
 * the level name. While the intro is active, Update copies hudAlpha into the HUD every frame. The
 * public handlers return weapons and input and start the gameplay timer, end the cinematic and
 * activate level start nodes, and disable the listed objects. Skip_LevelIntro runs the weapon step
 * and the final step at once.
 */
using System;
using TMPro;
using UnityEngine;

public class CinematicHud : MonoBehaviour
{
    private enum Type
    {
        none = 0,
        levelIntro = 1
    }

    private static CinematicHud instance;

    public static bool IsOn => instance.type != Type.none;

    [SerializeField] private Animator animator;
    [SerializeField] private Hud hud;
    [SerializeField] private PlayerController playerController;
    [SerializeField] private Level level;

    [SerializeField] private Transform[] disableOnFinal;

    [HeaderAttribute("Local References")]
    [SerializeField] private TextMeshProUGUI labelMessage;

    private Type type = Type.none;
    [SerializeField] private float hudAlpha;

    private void Awake()
    {
        // Set in Awake so that static calls made from other objects' Start methods find it.
        instance = this;
    }

    private void Start()
    {
    }

    private void Update()
    {
        if (type == Type.levelIntro)
        {
            hud.SetAlpha(hudAlpha);
        }
    }

    private void SetType(Type newType)
    {
        type = newType;
    }

    public static void Play_LevelIntro()
    {
        if (GameState.currentState.type != GameState.Type.game)
            return;
        instance.hud.SetAlpha(0);
        instance.animator.Play("Level Intro", -1, 0);
        instance.SetType(Type.levelIntro);
        instance.playerController.LockInput(true);
        instance.labelMessage.text = "• " + instance.level.LevelName + " •";
    }

    public void OnLevelIntro_WeaponShow()
    {
        playerController.weapons.ForceShowWeapons(SaveGame.Loading);
        instance.playerController.LockInput(false);

        Level.SetGameplayTimerRunning(true);
    }
    
    public void OnCinematicEnd(){
        SetType(Type.none);
        instance.playerController.LockInput(false);

        level.ActivateLevelStartNodes();
        Level.SetGameplayTimerRunning(true);
    }

    public void OnReallyEnd()
    {
        foreach (Transform t in disableOnFinal)
        {
            t.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Unlike OnCinematicEnd, this path leaves type unchanged and does not activate level start
    /// nodes.
    /// </summary>
    internal static void Skip_LevelIntro()
    {
        if (instance == null) return;
        instance.OnLevelIntro_WeaponShow();
        instance.OnReallyEnd();
        if (instance.animator != null)
            instance.animator.enabled = false;
        if (instance.labelMessage != null)
            instance.labelMessage.gameObject.SetActive(false);
    }
}
