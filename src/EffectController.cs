/*
 * Moves the object along a fixed direction at a random start speed scaled by a curve over
 * normalised time, then deactivates it once its duration ends; OnEnable resets it for reuse.
 */
using UnityEngine;

public class EffectController : MonoBehaviour {
    [SerializeField]
    AnimationCurve speedOverTime = AnimationCurve.Linear(0, 1, 1, 1);
    [SerializeField]
    RangeFloat startSpeed;
    [SerializeField]
    Vector3 direction = new Vector3(0, 1, 0);
    [SerializeField]
    float duration = 1;

    float _speed = 1; float _time;
    float Speed { get { return _speed * speedOverTime.Evaluate(_time); } }

    private void OnEnable() {
        _time = 0;
        _speed = startSpeed.Random;
    }

    private void Update() {
        if (Game.Paused) return;
        // _time is normalised, so a duration of 2 advances it by 0.5 per second.
        _time += Time.deltaTime * (1f / duration);
        transform.position += direction * Speed * Time.deltaTime;
        if (_time >= 1) {
            gameObject.SetActive(false); _time = 0;
        }
    }
}
