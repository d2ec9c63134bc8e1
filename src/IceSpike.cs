/*
 * Spawn either shows a warning marker that pulses until warningDuration passes or goes straight to
 * the spike. Activate plays a random or single start animation and sound, scales the mesh, spawns
 * particles and creates an area-damage object. Unless singleAnimation is set, Update then runs the
 * lifetime timer and plays the matching end animation, sound and particles once. SetState shows
 * the warning or the animator object and resets the timer.
 */
using UnityEngine;

public class IceSpike : MonoBehaviour {
    [SerializeField]
    float lifetime = 2f;
    [SerializeField]
    RangeFloat meshScaleRange = new RangeFloat(0.75f, 0.85f);
    [SerializeField]
    MeshAtlasAnimation animator;
    [SerializeField]
    AudioClip soundStart;
    [SerializeField]
    AudioClip soundEnd;
    [SerializeField]
    float warningDuration = 2f;
    [SerializeField]
    bool showWarning;
    [SerializeField]
    Transform warningTransform;
    [SerializeField]
    float aoeRange = 0.4f;
    [SerializeField]
    int damage = 10;
    [SerializeField]
    bool singleAnimation;

    enum State {
        None = -1,
        Warning,
        Spike
    }
    State state = State.None;

    float timer = 0;

    void SetState(State newState) {
        state = newState;

        if (warningTransform) warningTransform.gameObject.SetActive(state == State.Warning);
        animator.gameObject.SetActive(state == State.Spike);

        timer = 0;
    }

    public void Spawn() {
        if (!showWarning) {
            SetState(State.Spike);
            Activate();
            return;
        }
        
        SetState(State.Warning);
        timer = 0;
    }

    /// <summary>
    /// Remembers the chosen variant so "start" pairs with "end" and "start2" with "end2".
    /// </summary>
    bool v1 = true;

    public void Activate() {
        if (!singleAnimation) {
            v1 = Random.value >= 0.5f;
            animator.PlayAnimation(v1 ? "start" : "start2");
        } else {
            animator.PlayAnimation("single");
        }
        timer = 0;
        SoundPlayer.PlaySoundOnPosition(soundStart, transform.position, 0.8f, Random.Range(0.9f, 1.1f));
        // Scales the first child by a random factor in the range, 0.75 to 0.85 by default.
        transform.GetChild(0).localScale = Vector3.one * meshScaleRange.Random;

        GameUtil.SpawnParticles(Game.Defines.particlesBank.iceGib, 1, transform.position + Vector3.up * 0.3f, new Vector3(0.1f, 0.1f, 0.1f));
        Instantiate(Game.Defines.areaOfDamagePrefab, transform.position, Quaternion.identity).GetComponent<AreaDamage>().Setup(damage, aoeRange, 0);
    }

    void Update() {
        if (Game.Paused) return;
        // After the switch to Spike, SetState resets the timer and state, so the warning branch
        // stops running.
        if (state == State.Warning && timer < warningDuration) {
            timer += Time.deltaTime; if (timer >= warningDuration) {
                SetState(State.Spike);
                Activate();
            }

            warningTransform.localScale = Vector3.one * (0.75f + 0.15f * GameUtil.FloatValue(0));
        }

        if (!singleAnimation) {
            // The timer stays at or above lifetime after the end, so the end effects fire only
            // once; single-animation spikes never reach this branch.
            if (state == State.Spike && timer < lifetime) {
                timer += Time.deltaTime; if (timer >= lifetime) {
                    animator.PlayAnimation(v1 ? "end" : "end2");
                    SoundPlayer.PlaySoundOnPosition(soundEnd, transform.position, 1, Random.Range(0.9f, 1.1f));
                    GameUtil.SpawnParticles(Game.Defines.particlesBank.iceGib, 2, transform.position + Vector3.up * 0.3f, new Vector3(0.1f, 0.1f, 0.1f));
                }
            }
        }
    }

    public void OnEnd() {
    }
}
