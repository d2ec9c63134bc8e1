/*
 * Animates a UI window between hidden and shown using four states. Show and Hide only start the
 * showing or hiding state; Update then moves a 0..1 timer toward the matching end, and SetState
 * snaps to on or off, deactivating the GameObject when off. The timer drives the scale through the
 * curve, along with the background and canvas alpha. Subclasses hook in through the protected
 * virtual methods, and UnityEvents report the start of hiding, the end of showing and the end of
 * hiding.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class Window : MonoBehaviour
{
    [Header("Window")]
    public float animationSpeed = 5f;
    public AnimationCurve curveAnimation = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    public UnityEngine.UI.Image dimmedBackground;
    public CanvasGroup canvasGroup;

    public UnityEvent EventOnShown;
    public UnityEvent EventOnHide;
    public UnityEvent EventOnStartHiding;
    
    public bool hideOnStart = true;
    public bool playSounds = true;

    /// <summary>
    /// The window moves off → showing → on → hiding → off; only on and off trigger extra work in
    /// SetState.
    /// </summary>
    private LevelEditorDefines.WindowState state = LevelEditorDefines.WindowState.off;
    /// <summary>
    /// Animation progress from 0 (hidden) to 1 (shown); reversing mid-animation continues from the
    /// current value instead of restarting.
    /// </summary>
    private float timer = 0f;

    /// <summary>
    /// Suppresses EventOnHide for one completed hide only; Update clears it whenever a hide
    /// finishes, whether or not it was set.
    /// </summary>
    private bool ignoreNextHideEvent = false;

    public bool Showing => state == LevelEditorDefines.WindowState.showing;
    public bool Shown => state == LevelEditorDefines.WindowState.on;

    public bool Visible
    {
        get => state == LevelEditorDefines.WindowState.on || state == LevelEditorDefines.WindowState.showing; 
        private set { }
    }

    private void Start()
    {
        // HideInstantly deactivates the GameObject, but OnStart still runs for this Start call.
        if(hideOnStart) HideInstantly();
        OnStart();
    }

    private void Update()
    {
        // Escape closes the window from the on or hiding state, but not while it is still opening.
        if(!Showing && Input.GetKeyDown(KeyCode.Escape))
        {
            Hide();
        }

        OnUpdate();

        // Update only keeps running in on, showing or hiding, because off deactivates the
        // GameObject.
        if (state == LevelEditorDefines.WindowState.on || state == LevelEditorDefines.WindowState.off) return;

        if(state == LevelEditorDefines.WindowState.showing)
        {
            // Unscaled time keeps windows animating when timeScale is 0; with animationSpeed 5 a
            // full open takes 1/5 = 0.2 seconds.
            timer += Time.unscaledDeltaTime * animationSpeed;
            if(timer >= 1f)
            {
                SetState(LevelEditorDefines.WindowState.on);
                EventOnShown.Invoke();
                OnShown();
            }

            // SetState(on) has already set the timer to exactly 1 here, so the last frame lands on
            // the fully shown pose.
            UpdateAnimation();
        }

        if(state == LevelEditorDefines.WindowState.hiding)
        {
            timer -= Time.unscaledDeltaTime * animationSpeed;
            if(timer <= 0f)
            {
                SetState(LevelEditorDefines.WindowState.off);
                if(!ignoreNextHideEvent)
                {
                    EventOnHide.Invoke();
                }
                ignoreNextHideEvent = false;
            }
            UpdateAnimation();
        }
    }

    private void UpdateAnimation()
    {
        // Scale follows the curve, while the black background (at most 0.25 alpha at timer 1) and
        // the canvas alpha follow the raw linear timer.
        float curveTimer = curveAnimation.Evaluate(timer);

        transform.localScale = Vector3.one * curveTimer;

        if (dimmedBackground) dimmedBackground.color = new Color(0f, 0f, 0f, timer * 0.25f);
        if (canvasGroup) canvasGroup.alpha = timer;
    }

    private void SetState(LevelEditorDefines.WindowState newState)
    {
        state = newState;

        // Only the end states have side effects; showing and hiding leave the timer alone so the
        // animation resumes from where it is.
        switch(state)
        {
            case LevelEditorDefines.WindowState.on:
                timer = 1f;
                UpdateAnimation();
                break;

            case LevelEditorDefines.WindowState.off:
                timer = 0f;
                UpdateAnimation();
                if (dimmedBackground) dimmedBackground.gameObject.SetActive(false);
                // This deactivation is why Show has to re-enable the GameObject before anything
                // else.
                gameObject.SetActive(false);
                break;
        }
    }

    public void Show()
    {
        if(!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        SetState(LevelEditorDefines.WindowState.showing);
        // Advances one step at once so the window starts moving on the frame Show is called; the
        // Escape check inside is skipped because the state is already showing.
        Update();
        if (dimmedBackground) dimmedBackground.gameObject.SetActive(true);

        OnShow();
    }

    public void Hide()
    {
        // Repeated Hide calls while closing or closed do nothing, so the sound and
        // EventOnStartHiding fire once per close.
        if (state == LevelEditorDefines.WindowState.hiding || state == LevelEditorDefines.WindowState.off) return;

        if (playSounds) SoundPlayer.PlaySound(Game.Sounds.editorWindowHide, 0.5f);

        SetState(LevelEditorDefines.WindowState.hiding);

        // EventOnHide is raised later by Update when the timer reaches 0; HideInstantly raises
        // neither event.
        EventOnStartHiding.Invoke();
        OnHide();
    }

    public void ShowInstantly()
    {
        SetState(LevelEditorDefines.WindowState.on);
    }

    public void HideInstantly()
    {
        SetState(LevelEditorDefines.WindowState.off);
    }

    public void Toggle()
    {
        if (state == LevelEditorDefines.WindowState.showing || state == LevelEditorDefines.WindowState.on)
        {
            Hide();
            return;
        }

        if (state == LevelEditorDefines.WindowState.hiding || state == LevelEditorDefines.WindowState.off)
            Show();
    }

    public void IgnoreNextHideEvent()
    {
        ignoreNextHideEvent = true;
    }

    protected virtual void OnStart() { }
    protected virtual void OnUpdate() { }
    protected virtual void OnShow() { }
    protected virtual void OnHide() { }
    protected virtual void OnShown() { }
}
