/*
 * Bobs a transform around the local position it had when first initialized, offsetting it by
 * sin(timer * speed) * amplitude, which with the defaults is ±0.1 units over about 3.1 s.
 * ResetFloating returns it to the start and restarts the wave.
 */
using UnityEngine;

// Idle bobbing of a transform around its starting local position (shop items, floating creatures).
public class Floating : MonoBehaviour
{
    [SerializeField] float amplitude = 0.1f;
    [SerializeField] float speed = 2f;
    [SerializeField] bool unscaledTime = false;

    Vector3 startPosition;
    bool started;
    float timer;

    void Awake()
    {
        Init();
    }

    void Init()
    {
        if (started) return;
        startPosition = transform.localPosition;
        started = true;
    }

    void Update()
    {
        timer += unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        transform.localPosition = startPosition + Vector3.up * (Mathf.Sin(timer * speed) * amplitude);
    }

    public void ResetFloating()
    {
        Init();
        timer = 0f;
        transform.localPosition = startPosition;
    }
}
