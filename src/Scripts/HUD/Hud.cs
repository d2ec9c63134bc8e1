/*
 * Singleton heads-up display controller: Awake stores the component in a static instance, and the
 * static methods work through it. Gameplay code pushes values in through setters for health,
 * armor, ammo, consumables, keys, score, gold, bombs, the boss and divine power. These setters
 * write labels and icon sprites and usually start a blink animation. Start sets the initial
 * visibility of panels and builds the pain indicators from the children of painNodesRoot. Update
 * then drives every timed effect each frame: fading pain indicators, the timer text, the screen
 * flash, the divine meter's auto-hide, fill and fade, the boss bar, and the count-up of gold and
 * score toward targets set by the animated setters.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Hud : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; only HideAllSpells, ShowScore, ShowGameplayTimer, RefreshCrosshair,
    /// RefreshInputLabels and SetGold return early when it is null.
    /// </summary>
    public static Hud instance;

    [Header("References")] 
    public TextMeshProUGUI labelHealth;
    /// <summary>
    /// The health, armor, consumable and ammo setters write the same number to the TextMeshPro
    /// label and to its BitmapLabel, and blink the bitmap one at half scale.
    /// </summary>
    public BitmapLabel     bitLabelHealth;

    public TextMeshProUGUI labelArmor;
    public BitmapLabel     bitLabelArmor;
    
    public TextMeshProUGUI labelConsumable;
    public BitmapLabel     bitLabelConsumable;

    public TextMeshProUGUI labelAmmo;
    public BitmapLabel     bitLabelAmmo;
    
    public Transform       actionPanel;
    public TextMeshProUGUI labelActionKey;
    public TextMeshProUGUI labelActionName;
    public Image           iconActionGamepadKey;

    public TextMeshProUGUI labelTimer;
    
    public HudConsumableSelector consumableSelector;

    public Animator animator;
    
    public BloodScreen     bloodScreen;

    public RectTransform divineTouchInputRoot;
    public TextMeshProUGUI labelDivineTouch;

    public Transform       panelBossBar;

    /// <summary>
    /// ShowSpell and GetSpellIcon index this without a range check; HideAllSpells skips null slots.
    /// </summary>
    public SpellIcon[]     spellIcons       = new SpellIcon[4];

    public RectTransform hudPlayer;
    public RectTransform hudVehicle;

    public TextMeshProUGUI labelFestivalSessionTime;

    public DemoEndScreen demoEndScreen;
    public TutorialScreen tutorialScreen;

    public TextMeshProUGUI labelGold;

    public Transform painNodesRoot;
    /// <summary>
    /// Built in Start with one entry per child of painNodesRoot, so Update and ShowHitDirection
    /// need Start to have run.
    /// </summary>
    private PainIndicator[] painIndicators;

    public BitmapLabel bitLabelVehicleHealth;

    public float labelChangeBlinkScale = 0.2f;
    /// <summary>
    /// Update adds frame time divided by this to scoreLerp, so with 1.5 a count-up snaps to its
    /// target after about 0.45 s, once scoreLerp passes 0.3.
    /// </summary>
    public float scoreLerpDuration     = 1.5f;
    
    public RectTransform spellsRoot;

    public FPSCounter fpsCounter;
    
    public Transform      bombIcon;
    public TextMeshProUGUI labelBombs;
    
    public Image screenFx;

    public BossBarInfo bossBar;

    public Image imgHealth;
    public Image imgHealthVehicle;
    public Image imgArmor;
    public Image imgConsumable;
    public Image imgAmmo;

    public Image keyGold;
    public Image keySilver;
    public Image keyBronze;
    public Image keyTreasure;
    public Image skullGold;
    public Image skullSilver;

    public Image crosshair;

    public TextMeshProUGUI labelScore;

    public CanvasGroup canvasGroup;

    [Header("Divine Meter")]
    public Image       divineMeterFill;
    public Image       divineMeterBar;
    public CanvasGroup divineMeter;
    public AudioClip   soundDivineBarFull;
    public Sprite      divineMeterEmpty;
    public Sprite      divineMeterFull;

    [Serializable]
    public struct BossBarInfo
    {
        public RectTransform root;
        public Image         fill;
        public TextMeshProUGUI labelName;
    }

    /// <summary>
    /// angle holds the value ShowHitDirection computed; fading and slot reuse are driven by the
    /// image's alpha.
    /// </summary>
    public struct PainIndicator
    {
        public Image image;
        public float timer;
        public float angle;
    }
    
    private void Awake()
    {
        // Set in Awake so the static calls work for Start methods that run later in the same scene
        // load.
        instance = this;
    }

    /// <summary>
    /// Returns quietly before any HUD has woken; spellsRoot itself is left as it is.
    /// </summary>
    public static void HideAllSpells()
    {
        if (instance == null) return;
        foreach ( var icon in instance.spellIcons )
        {
            if ( icon == null ) continue;
            icon.gameObject.SetActive(false);
        }
    }
    
    public                                       SpellIcon GetSpellIcon(int idx) {  return spellIcons[idx]; }
    /// <summary>
    /// spellsRoot is activated on every call, but an already active icon returns early, so the
    /// blink plays only when that slot is first revealed.
    /// </summary>
    public static void ShowSpell(int idx, bool animated)
    {
        instance.spellsRoot.gameObject.SetActive(true);
        if (instance.spellIcons[idx].gameObject.activeSelf)
            return;

        instance.spellIcons[idx].gameObject.SetActive(true);
        if ( animated )
            TransformAnimator.PlayBlinkAnimation(instance.spellIcons[idx].transform, 6, 0.12f);
    }

    private void Start()
    {
        ShowAction(false, "");

        // The values 0 to 5 are cast to KeyType and hidden; a value that matches no case in
        // ShowKey leaves keyTransform null and does nothing.
        for ( int i = 0; i < 6; i++ )
        {
            ShowKey(false, (KeyType)i);
        }

        // Time-run mode forces the timer on and the score off, whatever the player settings say.
        if ( LiveData.TimeRunMode )
        {
            ShowGameplayTimer(true);
            ShowScore(false);
        }
        else
        {
            ShowGameplayTimer(GameSettings.ShowTime);
            ShowScore(GameSettings.ShowScore);
        }

        // Each child becomes an indicator that starts transparent and inactive, so Update skips it
        // until ShowHitDirection turns it on.
        painIndicators = new PainIndicator[painNodesRoot.childCount];
        for  ( int i = 0; i < painIndicators.Length; i++ )
        {
            painIndicators[i].image = painNodesRoot.GetChild(i).GetComponent<Image>();
            painIndicators[i].image.color = new Color(1, 1, 1, 0);
            painIndicators[i].image.transform.gameObject.SetActive(false);
        }

        RefreshInputLabels();

        RefreshCrosshair();
        
        demoEndScreen.Init();
        tutorialScreen.Init();
        fpsCounter.Init();
        
        instance.spellsRoot.gameObject.SetActive(false);
        SetSpellKeyHeld(false);
    }

    /// <summary>
    /// A call with show true blinks the icon every time, even when the icon was already visible.
    /// </summary>
    public void ShowKey(bool show, KeyType keyType)
    {
        Transform keyTransform = null;
        switch (keyType)
        {
            case KeyType.bronze:
                keyTransform = keyBronze.transform;
                break;
            case KeyType.silver:
                keyTransform = keySilver.transform;
                break;
            case KeyType.gold:
                keyTransform = keyGold.transform;
                break;
            case KeyType.skullGold:
                keyTransform = skullGold.transform;
                break;
            case KeyType.skullSilver:
                keyTransform = skullSilver.transform;
                break;
            case KeyType.treasure:
                keyTransform = keyTreasure.transform;
                break;
        }

        if (keyTransform)
        {
            keyTransform.gameObject.SetActive(show);
            if (show)
            {
                TransformAnimator.PlayBlinkAnimation(keyTransform, 6, 0.15f);
            }
        }
    }

    private void Update()
    {
        // GameUtil.SetAlpha is given the alpha minus 1.25 per second of frame time. From full
        // alpha that reaches 0 in about 0.8 s, and the image is then deactivated.
        for ( int i = 0; i < painIndicators.Length; i++ )
        {
            if ( painIndicators[i].image.isActiveAndEnabled )
            {
                GameUtil.SetAlpha(painIndicators[i].image, painIndicators[i].image.color.a - Time.deltaTime * 1.25f);
                if (painIndicators[i].image.color.a <= 0 )
                    painIndicators[i].image.gameObject.SetActive(false);
            }
        }

        if ( labelTimer.gameObject.activeSelf )
        {
            // Seconds are scaled to hundredths and truncated, so 12.345 s becomes 1234 before
            // formatting.
            labelTimer.text = GameUtil.FormatTimeDetailed((uint)(Level.GameplayTime * 100), true);
        }
        
        if ( screenFx.isActiveAndEnabled )
        {
            // The flash advances 3 per second, so it lasts about a third of a second; its alpha
            // follows curveSin times 1.1.
            screenFxTimer += Time.deltaTime * 3;
            if ( screenFxTimer >= 1 )
            {
                screenFx.gameObject.SetActive(false);
            }
            else
            {
                GameUtil.SetAlpha(screenFx, Game.Defines.animationCurves.curveSin.Evaluate(screenFxTimer) * 1.1f);
            }
        }
        
        // The 3 s set by ShowDivineMeter counts down only while power is not full, so a full meter
        // stays up until it is hidden explicitly.
        if ( showDivineMeter && Level.Player1.Inventory.DivinePowerFull == false )
        {
            divineBarShownTimer -= Time.deltaTime;
            if ( divineBarShownTimer <= 0 )
                ShowDivineMeter(false);
        }

        // HideBossBar does not clear bossBarCreature, so the hidden fill keeps tracking that
        // creature until ShowBossBar replaces it.
        if ( bossBarCreature != null )
        {
            bossBar.fill.fillAmount = bossBarCreature.GetHealthPercent();
        }

        if ( instance.showDivineMeter )
        {
            float previousFillAmmount = instance.divineMeterFill.fillAmount;
            // The lerp factor is frame time times 3.5 plus the current fill, so fuller bars move
            // faster. With fill 0.2, target 0.8 and a 0.02 s frame, t is 0.27 and the fill becomes
            // 0.362. Mathf.Lerp clamps t at 1, so a nearly full bar jumps straight to the target.
            instance.divineMeterFill.fillAmount = Mathf.Lerp(divineMeterFill.fillAmount, divineValueNew, Time.deltaTime * 3.5f + 1 * divineMeterFill.fillAmount);
            // Fires once per upward crossing of 0.95, because it compares against the fill from
            // before this frame's step.
            if ( instance.divineMeterFill.fillAmount >= 0.95f && previousFillAmmount < 0.95f )
            {
                SoundPlayer.PlaySound(instance.soundDivineBarFull, 1f);
                instance.divineMeterBar.sprite = divineMeterFull;
                instance.divineMeterBar.type = Image.Type.Tiled;
                TransformAnimator.PlayBlinkAnimation(instance.divineMeterBar.transform, 6, 0.1f);
            }
        }

        if ( !showDivineMeter && divineMeter.alpha > 0 )
        {
            // Group alpha drops 4 per second, from 1 to 0 in a quarter second; once it goes below
            // 0 it is clamped and the object is deactivated.
            divineMeter.alpha -= Time.deltaTime * 4;
            if ( divineMeter.alpha < 0 )
            {
                divineMeter.gameObject.SetActive(false);
                divineMeter.alpha = 0;
            }
        }


        // Gold only counts upward: each frame closes 6 times frame time of the gap and snaps once
        // it is within 10. From 0 to 1000 with a 0.016 s frame, the first step gives 96.
        if ( startTreasure < targetTreasure )
        {
            startTreasure = Mathf.Lerp(startTreasure, targetTreasure, 6 * Time.deltaTime);
            if ( startTreasure >= targetTreasure - 10 )
                startTreasure = targetTreasure;

            labelGold.text = GameUtil.FormatScore((uint)Mathf.RoundToInt(startTreasure));
        }

        if (startScore < targetScore)
        {
            // Once scoreLerp passes 0.3, startScore snaps to targetScore; scoreLerp goes back to 0
            // when the target is reached.
            scoreLerp += Time.deltaTime / scoreLerpDuration;
            if (scoreLerp > 0.3f)
            {
                scoreLerp   = 1;
                startScore = targetScore;
            }
            // Before the snap, each frame moves startScore by scoreLerp times 2 of the gap,
            // truncated. From 0 to 10000 with a 0.016 s frame and duration 1.5, scoreLerp is
            // 0.0107, t is 0.0213, and the label shows about 213.
            startScore = (int)Mathf.Lerp(startScore, targetScore, scoreLerp * 2.0f);

            // Padded to ten digits, so 1234 shows as 0000001234.
            labelScore.text = startScore.ToString("0000000000");
            if ( startScore >= targetScore )
                scoreLerp = 0;
        }
    }

    /// <summary>
    /// Both of these return quietly when there is no HUD or no label.
    /// </summary>
    public static void ShowScore(bool show)
    {
        if (instance == null || instance.labelScore == null) return;
        instance.labelScore.gameObject.SetActive(show);
    }

    public static void ShowGameplayTimer( bool show )
    {
        if (instance == null || instance.labelTimer == null) return;
        instance.labelTimer.gameObject.SetActive(show);
    }
    
    /// <summary>
    /// SetScoreValue_Animated sets both values, and Update raises startScore until it equals
    /// targetScore.
    /// </summary>
    private long startScore;
    private long targetScore;

    private float startTreasure;
    private float targetTreasure;
    [Header("Settings")]
    public  AmountIconLevel[] healthIconLevels;
    private float scoreLerp;
    private bool crosshairToggled = true;

    /// <summary>
    /// Divine meter state: the shown flag, the target fill, and the seconds left before the meter
    /// hides itself.
    /// </summary>
    private bool     showDivineMeter;
    private float    divineValueNew;
    private float    divineBarShownTimer;
    private Creature bossBarCreature;

    /// <summary>
    /// Toggles the Image component, separately from RefreshCrosshair's GameObject toggle, so both
    /// must allow it for the crosshair to be seen.
    /// </summary>
    public static void ShowCrosshair(bool show)
    {
        if ( instance.crosshairToggled )
            instance.crosshair.enabled = show;
    }
    
    /// <summary>
    /// Writes the label without touching the count-up pair, so an unfinished count-up in Update
    /// overwrites it on the next frame.
    /// </summary>
    public void SetScoreValue(long value, bool playAnimation = false)
    {
        labelScore.text = value.ToString("0000000000");
        if ( playAnimation )
            TransformAnimator.PlayBlinkAnimation(labelScore.transform, 5, labelChangeBlinkScale);
    }

    /// <summary>
    /// Resetting scoreLerp restarts the count-up; if startValue is not below targetValue, Update
    /// leaves the label at startValue.
    /// </summary>
    public void SetScoreValue_Animated( long startValue, long targetValue )
    {
        startScore = startValue;
        targetScore = targetValue;
        labelScore.text = startScore.ToString("0000000000");
        scoreLerp = 0;
        TransformAnimator.PlayBlinkAnimation(labelScore.transform, 5, labelChangeBlinkScale);
    }

    /// <summary>
    /// Uses the same threshold lookup as SetHealthValue, but for the vehicle icon, and writes only
    /// the bitmap label.
    /// </summary>
    public void SetVehicleHealth(int value, bool playAnimation)
    {
        bitLabelVehicleHealth.SetValue(value);
        
        if ( healthIconLevels.Length > 0 )
        {
            // Values above 100 are compared as 100, so 250 picks the same icon as 100.
            int vlu = value >= 100 ? 100 : value;
            for ( int i = 0; i < healthIconLevels.Length; i++ )
            {
                if ( vlu >= healthIconLevels[i].amount )
                {
                    imgHealthVehicle.sprite = healthIconLevels[i].sprite;
                    break;
                }
            }
        }
    
        if ( playAnimation )
        {
            TransformAnimator.PlayBlinkAnimation(bitLabelVehicleHealth.transform, 5, labelChangeBlinkScale * 0.5f);
        }
    }
    
    [Serializable]
    public struct AmountIconLevel
    {
        public Sprite sprite;
        public int amount;
    }
    
    public void SetHealthValue(int value, bool playAnimation = false)
    {
        labelHealth.SetText(value.ToString());
        bitLabelHealth.SetValue(value);

        if ( healthIconLevels.Length > 0 )
        {
            int vlu = value >= 100 ? 100 : value;
            for ( int i = 0; i < healthIconLevels.Length; i++ )
            {
                if ( vlu >= healthIconLevels[i].amount )
                {
                    imgHealth.sprite = healthIconLevels[i].sprite;
                    break;
                }
            }
        }

        if ( playAnimation )
        {
            TransformAnimator.PlayBlinkAnimation(labelHealth.transform, 5, labelChangeBlinkScale);
        }
        
        if ( playAnimation )
        {
            TransformAnimator.PlayBlinkAnimation(bitLabelHealth.transform, 5, labelChangeBlinkScale * 0.5f);
        }
    }

    public void SetArmorValue(int value, bool playAnimation = false)
    {
        labelArmor.SetText(value.ToString());
        bitLabelArmor.SetValue(value);
        if ( playAnimation )
        {
            TransformAnimator.PlayBlinkAnimation(labelArmor.transform, 5, labelChangeBlinkScale);
        }
        
        if ( playAnimation )
        {
            TransformAnimator.PlayBlinkAnimation(bitLabelArmor.transform, 5, labelChangeBlinkScale * 0.5f);
        }
    }

    /// <summary>
    /// Forwards the held state to every spell icon; Start calls it with false.
    /// </summary>
    public static void SetSpellKeyHeld(bool set)
    {
        foreach ( var icon in instance.spellIcons )
        {
            icon.OnSpellKeyHeld(set);
        }
    }

    public void SetAmmoValue(int value, bool playAnimation)
    {
        // A value of -1 shows as a dash in the text label, while the bitmap label receives -1
        // unchanged.
        labelAmmo.SetText((value == -1 ? "-" : value.ToString()));
        bitLabelAmmo.SetValue(value);
        if ( playAnimation )
        {
            TransformAnimator.PlayBlinkAnimation(labelAmmo.transform, 5, labelChangeBlinkScale);
        }
        
        if ( playAnimation )
        {
            TransformAnimator.PlayBlinkAnimation(bitLabelAmmo.transform, 5, labelChangeBlinkScale * 0.5f);
        }
    }

    public void SetConsumableValue(PickupInfo info, int value, bool playAnimation)
    {
        labelConsumable.SetText(value.ToString());
        bitLabelConsumable.SetValue(value);
        if ( playAnimation )
        {
            TransformAnimator.PlayBlinkAnimation(labelConsumable.transform, 5, labelChangeBlinkScale);
        }

        if ( playAnimation )
        {
            TransformAnimator.PlayBlinkAnimation(bitLabelConsumable.transform, 5, labelChangeBlinkScale * 0.5f);
        }
        
        // The icon comes from info.hudIcon, so info must not be null.
        imgConsumable.sprite = info.hudIcon;
    }

    public void ShowConsumablePanel( bool show )
    {
        // Toggles the label's parent, which hides or shows the whole consumable panel.
        labelConsumable.transform.parent.gameObject.SetActive(show);
    }

    public void UpdateConsumableSelector(Inventory inventory, ConsumableType selectedConsumabale, bool show)
    {
        // Shows the selector only when asked, but always plays the select sound and refreshes the
        // counter without a blink.
        consumableSelector.Rebuild(inventory, selectedConsumabale);
        if ( show ) consumableSelector.Show();
        
        SoundPlayer.PlaySound(Game.Sounds.itemSelect, 1f);
        SetConsumableValue(Game.Defines.entitiesBank.GetConsumable(selectedConsumabale), inventory.GetConsumable(selectedConsumabale), false);
    }

    public void Show()
    {
        animator.Play("show");
    }

    public void Hide()
    {
        animator.Play("hide");
    }

    public void ShowAction(bool show, string actionName)
    {
        // The panel is visible only when show is true and the name is non-empty; a hide call
        // returns before the labels are touched.
        actionPanel.gameObject.SetActive( show && !string.IsNullOrEmpty(actionName)) ;
        if ( show == false )
            return;

        labelActionKey.text = "[" + KeyBindings.hintInteractKey + "]";
        labelActionName.text = actionName;
        // Forcing the rebuild resizes the panel to the new text in the same frame instead of on a
        // later layout pass.
        LayoutRebuilder.ForceRebuildLayoutImmediate( actionPanel.GetComponent<RectTransform>() );
        actionPanel.GetComponent<RectTransform>().ForceUpdateRectTransforms();
    }

    public void SetAlpha(float alpha)
    {
        canvasGroup.alpha = alpha;
    }
    
    public static void RefreshCrosshair()
    {
        if ( instance == null ) return;
        // Crosshair 0 means none; any other value indexes Game.Defines.crosshairs, so 2 uses the
        // sprite at index 2.
        int idx = GameSettings.Crosshair;
        instance.crosshair.gameObject.SetActive( idx > 0 );
        if ( idx > 0 )
            instance.crosshair.sprite = Game.Defines.crosshairs[GameSettings.Crosshair].sprite;
    }

    public static bool      DivineMeterShown { get { return instance.showDivineMeter; }}
    
    /// <summary>
    /// Snaps the fill to the last target, skipping the ease in Update.
    /// </summary>
    public static void RefreshDivineMeter()
    {
        instance.divineMeterFill.fillAmount = instance.divineValueNew;
    }

    public static void ShowDivineMeter( bool show )
    {
        instance.showDivineMeter = show;
        // The target is recomputed on every call, whether showing or hiding; divinePower 40 gives
        // 0.4.
        instance.divineValueNew = Level.Player1.Inventory.divinePower / 100.0f;
        if ( show )
        {
            instance.divineMeter.gameObject.SetActive(true);
            instance.divineMeter.alpha = 1;
            instance.divineBarShownTimer = 3;
            
            if ( Level.Player1.Inventory.DivinePowerFull )
            {
                RefreshInputLabels();
            }
        }
        else
        {
            // Hiding restores the empty sprite; the fade in Update is what deactivates the meter.
            instance.divineMeterBar.sprite = instance.divineMeterEmpty;
            instance.divineMeterBar.type = Image.Type.Tiled;
        }
        
        // The divine touch hint is visible only while the meter is shown and power is full.
        instance.divineTouchInputRoot.gameObject.SetActive( Level.Player1.Inventory.DivinePowerFull && show );
    }

    public static void RefreshInputLabels()
    {
        if ( instance == null ) return;
        // Rebuilds the bracketed hint from the current binding, so call it after key bindings
        // change.
        instance.labelDivineTouch.text ="[" + KeyBindings.hintSpecialAbility + "]";
    }

    public static void ShowBossBar( Creature boss )
    {
        // boss must not be null; the fill starts at 1, and Update then replaces it with the
        // creature's health each frame.
        instance.bossBarCreature = boss;
        instance.bossBar.root.gameObject.SetActive(true);
        TransformAnimator.PlayBlinkAnimation(instance.bossBar.root, 6, 0.1f);
        instance.bossBar.labelName.text = boss.info.DisplayName;
        instance.bossBar.fill.fillAmount = 1;
    }

    public static void HideBossBar()
    {
        instance.bossBar.root.gameObject.SetActive(false);
    }

    /// <summary>
    /// After either of these swaps, exactly one of the player and vehicle roots is active.
    /// </summary>
    internal void ShowHUD_Vehicle()
    {
        hudPlayer.gameObject.SetActive(false);
        hudVehicle.gameObject.SetActive(true);
    }

    internal void ShowHUD_Player()
    {
        hudPlayer.gameObject.SetActive(true);
        hudVehicle.gameObject.SetActive(false);
    }

    public static void ShowFestivalDemoEndScreen()
    {
        Game.Pause(true);
        instance.demoEndScreen.Show();
    }

    public static void SetGold( uint value )
    {
        // Writes plain digits, unlike the FormatScore call in SetGold_Animated, and leaves the
        // count-up pair alone, so an unfinished count-up overwrites it.
        if ( instance )
        {
            instance.labelGold.text = value.ToString();
        }
    }
    
    public static void SetGold_Animated(uint startValue, uint targetValue)
    {
        // Update counts from startValue up to targetValue; nothing more happens if startValue is
        // not below targetValue.
        instance.startTreasure = startValue;
        instance.targetTreasure = targetValue;
        instance.labelGold.text = GameUtil.FormatScore((uint)instance.startTreasure);
        TransformAnimator.PlayBlinkAnimation(instance.labelGold.transform, 5, 0.1f);
    }
    
    public static void ShowBombs(bool show)
    {
        // A show request while the icon is already visible returns before RefreshBombs, so it
        // neither refreshes nor blinks; a hide request still refreshes the label.
        if ( show && instance.bombIcon.gameObject.activeSelf ) return;
        instance.bombIcon.gameObject.SetActive(show);
        RefreshBombs();
    }

    public static void RefreshBombs()
    {
        int bombCount = Level.Player1.Inventory.GetAmmo(AmmoType.magicOrbs);
        // Compared before the label is overwritten, so the blink plays only when the count text
        // changes.
        if ( bombCount.ToString() != instance.labelBombs.text )
        {
            TransformAnimator.PlayBlinkAnimation(instance.bombIcon, 7, 0.1f);
        }
        instance.labelBombs.text = bombCount.ToString();
        instance.labelBombs.color = bombCount == 0 ? Color.red : Color.white;
        instance.bombIcon.GetComponent<Image>().color = bombCount == 0 ? new Color(1, 1, 1, 0.5f) : Color.white;
    }

    public static void ShowHitDirection( Vector3 dir )
    {
        // Directions shorter than 0.1 are ignored; otherwise only the direction matters.
        if ( dir.magnitude < 0.1f )
            return;
        
        dir.Normalize();
        dir *= -1;

        Vector3 fwd = Level.Player1.transform.forward;

        // Signed angle about world up, from the reversed hit direction to the player's forward.
        // For example, dir (0,0,-1) with forward (0,0,1) gives 0, and the image is rotated to 90
        // degrees about z.
        float angle = Vector3.SignedAngle(dir, fwd, Vector3.up);

        int idx = instance.GetFreePainIndicatorIdx();
        instance.painIndicators[idx].angle       = angle;
        instance.painIndicators[idx].image.color = Color.white;
        instance.painIndicators[idx].image.gameObject.SetActive(true);
        instance.painIndicators[idx].image.transform.eulerAngles = Vector3.forward * (angle + 90);
        
        TransformAnimator.PlayBlinkAnimation(instance.painIndicators[idx].image.transform, 7, 0.05f);
    }

    /// <summary>
    /// Scans from index 1 and returns the first fully transparent indicator; otherwise it returns
    /// the lowest-alpha one, with index 0 as the starting candidate. Alphas 0.6, 0.3, 0.8 return 1.
    /// </summary>
    private int GetFreePainIndicatorIdx()
    {
        int idxLowestAlpha = 0;
        for ( int i = 1; i < painIndicators.Length; i++)
        {
            if ( painIndicators[i].image.color.a <= 0 )
                return i;
            if ( painIndicators[i].image.color.a < painIndicators[idxLowestAlpha].image.color.a )
                idxLowestAlpha = i;
        }
        return idxLowestAlpha;
    }
    
    private float screenFxTimer;
    /// <summary>
    /// Restarts the flash from alpha 0; Update then raises screenFxTimer and deactivates the image
    /// at 1.
    /// </summary>
    public static void ShowScreenFX()
    {
        instance.screenFx.gameObject.SetActive(true);
        GameUtil.SetAlpha(instance.screenFx, 0);
        instance.screenFxTimer = 0;
    }
}
