/*
 * Shows one timed on-screen message at a time through a static instance set in Awake: Show colors
 * and fills the label by message type, sets the duration, activates the object and plays a sound,
 * and Update hides it once the interval timer ticks.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Notification : MonoBehaviour {
    public enum Type {
        invalid = -1,
        message = 0,
        warning = 1,
        bonus = 2,
        cheat = 3,
        last = 4
    }

    enum State {
        HIDDEN = 0,
        SHOWN = 1
    }

    /// <summary>
    /// Set in Awake; every static call goes through it, so it must exist before Show or Hide is
    /// used.
    /// </summary>
    public static Notification instance = null;

    [Header("Links")] [SerializeField] private TextMeshProUGUI textLabel;

    [Header("Settigns")] [SerializeField] private Color colorMessage = Color.white;
    [SerializeField] private Color colorBonus = Color.yellow;
    [SerializeField] private Color colorWarning = Color.white;
    [SerializeField] private Color colorCheat = Color.white;

    private IntervalTimer timer = new IntervalTimer();

    private State state;

    void Awake() {
        instance = this;
    }

    void Start() {
        gameObject.SetActive(false);
    }

    void Update() {
        if (state == State.HIDDEN) return;

        if (timer.Ticks()) {
            Hide();
        }
    }

    public static void Hide() {
        instance.SetState(State.HIDDEN);
    }

    public static void Show(string text, Type type = Type.message, float duration = 1.5f) {
        // invalid and last match no case, so the label keeps its previous color.
        switch (type) {
            case Type.message:
                instance.textLabel.color = instance.colorMessage;
                break;
            case Type.warning:
                instance.textLabel.color = instance.colorWarning;
                break;
            case Type.bonus:
                instance.textLabel.color = instance.colorBonus;
                break;
            case Type.cheat:
                instance.textLabel.color = instance.colorCheat;
                break;
        }

        instance.textLabel.text = text;
        instance.timer.SetInterval(duration);
        instance.SetState(State.SHOWN);

        SoundPlayer.PlaySound(Game.Sounds.messageShow, 0.5f);
    }

    public void Hide(bool instant = false) {
        SetState(State.HIDDEN);
    }

    void SetState(State newState) {
        state = newState;
        // Restarting on each state change makes a new Show reset the countdown even while a
        // message is visible.
        timer.Restart();
        gameObject.SetActive(state != State.HIDDEN);
    }
}
