/*
 * Shows a countdown screen that returns to the main menu. Init stores the static instance that
 * Shown reads, so it must run before Shown is queried. Show resets the timer and blinks the
 * player's view, and Update counts down in unscaled time, so the countdown still advances if the
 * game's time scale is zero.
 */
using TMPro;
using UnityEngine;

public class DemoEndScreen : MonoBehaviour
{
    [SerializeField] private float endScreenDuration = 15f;
    [SerializeField] private TextMeshProUGUI labelTimer;

    private static DemoEndScreen instance;
    private float timer = 15f;

    public static bool Shown { get { return instance.gameObject.activeSelf; } }

    public void Init()
    {
        instance = this;
    }

    public void Show()
    {
        gameObject.SetActive(true);

        timer = endScreenDuration;
        // Calling Update immediately fills the label before the first frame.
        Update();

        Level.Player1.fader.Blink(Color.white);
    }

    void Update()
    {
        timer -= Time.unscaledDeltaTime;
        if(timer <= 0f)
        {
            GameStateManager.LoadGameState(GameState.Type.mainMenu);
            return;
        }

        labelTimer.text = Mathf.CeilToInt(timer) + " seconds";
    }
}
