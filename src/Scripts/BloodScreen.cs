/*
 * Runs the player death screen as a scene singleton with two active modes. Start records the
 * instance, gives each blood strip under bloodContainer a random growth speed, and hides the blood
 * and labels. Show starts the full spill: red fade, death-hand animation, growing blood strips and
 * a sinking camera. ActivateBare only fades the labels in. Update drives both modes with unscaled
 * time and, once the labels are more than half visible, turns any key press into the death menu
 * and disables itself.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BloodScreen : MonoBehaviour
{
    private enum State
    {
        idle = 0,
        spilling = 1,
        bare = 2,
        ended = 3
    }

    private static BloodScreen instance;

    [HeaderAttribute("References")]
    public RectTransform bloodContainer;
    public float[] speeds;
    public CameraFader cameraFader;
    public AudioSource audioSource;
    public Animator weaponsAnimator;
    public Hud hud;
    public TextMeshProUGUI labelPrompt;
    public CanvasGroup canvasGroupLabels;
    public Image deathHandVisuals;
    public Image crosshair;

    [HeaderAttribute("Settings")]
    public Color deathScreenColor = new Color(0.5f, 0, 0);

    public float speedFactor = 1;
    public float showLabelsDelay = 1;

    private Color fadeColor = Color.white;

    private State state = State.idle;

    private Vector3 localCameraPos;

    void Start()
    {
        instance = this;

        // The inspector array is replaced here with one random speed between 380 and 410 for each
        // child strip of bloodContainer.
        speeds = new float[bloodContainer.childCount];
        for (int i = 0; i < speeds.Length; i++)
            speeds[i] = Random.Range(380f, 410f);
        localCameraPos = cameraFader.transform.localPosition;

        bloodContainer.gameObject.SetActive(false);

        canvasGroupLabels.alpha = 0;
        canvasGroupLabels.gameObject.SetActive(false);
    }

    /// <summary>
    /// Static entry that depends on Start having set instance; it skips the blood, camera and
    /// animation work and only readies the label group to fade in.
    /// </summary>
    public static void ActivateBare()
    {
        MusicPlayer.FadeOut();

        instance.canvasGroupLabels.alpha = 0;
        instance.canvasGroupLabels.gameObject.SetActive(true);
        instance.state = State.bare;
    }

    private void Activate()
    {
        MusicPlayer.FadeOut();

        // Each strip restarts at a random height of 100 to 160 before Update grows it.
        foreach (RectTransform t in bloodContainer)
        {
            Vector2 scale = t.sizeDelta;
            scale.y = Random.Range(100f, 160f);
            t.sizeDelta = scale;
            if (audioSource)
                audioSource.Play();
            cameraFader.transform.localPosition = localCameraPos;
        }

        weaponsAnimator.StopPlayback();
        weaponsAnimator.Play("die-hand");

        cameraFader.SetFadeColor(new Color(0.5f, 0, 0));
        state = State.spilling;
        bloodContainer.gameObject.SetActive(true);
        hud.Hide();

        canvasGroupLabels.alpha = 0;
        canvasGroupLabels.gameObject.SetActive(true);

        Color viscolor = Color.white * Level.GetPlayer(0).GroundShadeValue;
        viscolor.a = 1;
        deathHandVisuals.color = viscolor;
    }

    private float labelVisValue;
    private float labelTimer;

    void Update()
    {
        // Input counts only after the labels pass half opacity; the menu gets the last save only
        // outside time-run mode and when a save was made in this level, otherwise null.
        if (canvasGroupLabels.alpha > 0.5f && Input.anyKeyDown)
        {
            if (GameWonScreen.Shown)
                return;
            if (LiveData.TimeRunMode || !SaveGame.saveMadeInTheLevel)
            {
                GameMenu.ShowDeathMenu(null);
            } else
            {
                GameMenu.ShowDeathMenu(SaveGame.GetLastSave());
            }
            canvasGroupLabels.alpha = 0;
            enabled = false;
        }

        if (state != State.idle)
        {
            // Fades the crosshair by 2 alpha per second of scaled time, so a fully opaque one is
            // gone in 0.5 s.
            if (crosshair.color.a > 0)
            {
                Color color = crosshair.color;
                color.a -= Time.deltaTime * 2f;
                if (color.a < 0)
                    color.a = 0;
                crosshair.color = color;
            }
        }

        if (state == State.bare)
        {
            canvasGroupLabels.alpha += Time.unscaledDeltaTime;
            if (canvasGroupLabels.alpha > 1)
                canvasGroupLabels.alpha = 1f;
            // PingPong of Time.time times 2 runs 0 to 1 and back once a second, so the prompt
            // pulses between 0.4 and 0.8 alpha.
            labelVisValue = Mathf.PingPong(Time.time*2f, 1f);
            labelPrompt.alpha = 0.4f + labelVisValue * 0.4f;
            return;
        }

        if (state == State.spilling)
        {
            labelVisValue = Mathf.PingPong(Time.time * 2f, 1f);
            labelPrompt.alpha = 0.4f + labelVisValue * 0.4f;

            if (labelTimer < showLabelsDelay)
                labelTimer += Time.unscaledDeltaTime;
            // With showLabelsDelay 1 the labels begin fading just after one second and reach full
            // opacity about a second later.
            if (labelTimer > showLabelsDelay && canvasGroupLabels.alpha < 1)
            {
                canvasGroupLabels.alpha += Time.unscaledDeltaTime;
                if (canvasGroupLabels.alpha > 1)
                    canvasGroupLabels.alpha = 1f;
            }
        }

        if (state == State.spilling)
        {
            float fadevalue = cameraFader.GetFadeValue();
            // The fade value is lowered only while above 0.5, so it comes to rest at about 0.5.
            if (fadevalue > 0.5f)
            {
                cameraFader.SetVisibility(fadevalue - Time.unscaledDeltaTime);
            }

            if (cameraFader.transform.localPosition.y > 0.2f)
            {
                Vector3 cp = cameraFader.transform.localPosition;
                cp.y -= Time.unscaledDeltaTime * 0.4f;
                cameraFader.transform.localPosition = cp;
            }

            int idx = 0;
            foreach (RectTransform t in bloodContainer)
            {
                Vector2 scale = t.sizeDelta;
                // Strips stop growing once taller than 1250; at speed 400 and speedFactor 1, a
                // strip starting at 130 gets there in about 2.8 s.
                if (scale.y <= 1250)
                {
                    scale.y += speeds[idx] * Time.unscaledDeltaTime * speedFactor;
                    t.sizeDelta = scale;
                    idx++;
                }
            }
        }
    }

    public void Show()
    {
        Activate();
    }
}
