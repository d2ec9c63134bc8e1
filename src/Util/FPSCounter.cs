/*
 * Shows a smoothed frame rate on a label. A static instance lets Toggle show or hide the counter
 * from anywhere, and the counter hides itself in Start.
 */
using TMPro;
using UnityEngine;

public class FPSCounter : MonoBehaviour
{
    private static FPSCounter instance;

    public TextMeshProUGUI label;

    public float deltaTime = 0f;

    public void Init()
    {
        FPSCounter.instance = this;
    }

    public static bool Toggle()
    {
        // Needs instance to be set. Start only runs once the object has been active, so a counter
        // that begins inactive needs Init first.
        instance.gameObject.SetActive(instance.gameObject.activeSelf == false);
        return instance.gameObject.activeSelf;
    }

    // Start is called before the first frame update
    void Start()
    {
        FPSCounter.instance = this;
        gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // A moving average that goes 10% of the way toward the latest frame time. For example, an
        // average of 0.020 and a frame of 0.030 give 0.021, which shows as about 48 FPS.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;

        float fps = (1f / deltaTime);

        label.text = $"FPS: {Mathf.Ceil(fps)}";
    }
}
