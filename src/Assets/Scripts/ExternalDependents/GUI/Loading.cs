/*
 * Shows a loading panel with a random tip while a scene loads asynchronously, and eases a fill
 * image toward LevelLoader.LoadingProgress. LoadScene resets the fill and starts a coroutine that
 * keeps the panel up until the async load is done and Level.Loaded is true. Update runs every
 * frame and moves the fill using unscaled time, so it keeps moving when the time scale is zero.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.UI;

public class Loading : MonoBehaviour
{
    public static Loading Instance;

    [SerializeField] TextMeshProUGUI labelLoading;
    [SerializeField] TextMeshProUGUI labelTip;
    [SerializeField] public GameObject LoadingPanel;
    [SerializeField] Image fill;
    [SerializeField] string[] tips;

    float animTimer;
    bool isLoading;
    string targetScene;
    float nextFillTarget;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        LoadingPanel.SetActive(false);
    }

    public void LoadScene(string sceneName)
    {
        // Integer Random.Range excludes its upper bound, so the index stays inside tips; an empty
        // tips array leaves no valid index.
        labelTip.text = tips[UnityEngine.Random.Range(0, tips.Length)];
        fill.fillAmount = 0f;
        nextFillTarget = 0f;
        targetScene = sceneName;
        StartCoroutine(LoadSceneRoutine());
    }

    IEnumerator LoadSceneRoutine()
    {
        isLoading = true;

        LoadingPanel.SetActive(true);

        AsyncOperation op = SceneManager.LoadSceneAsync(targetScene);
        while (!op.isDone)
        {
            yield return null;
        }

        // The finished scene load is not enough; the panel stays until Level.Loaded is also true.
        while (!Level.Loaded)
            yield return null;

        LoadingPanel.SetActive(false);

        isLoading = false;
    }

    IEnumerator UpdateAnimation()
    {
        while (isLoading)
        {
            nextFillTarget = LevelLoader.LoadingProgress / 17f;
            fill.fillAmount = Mathf.Lerp(fill.fillAmount, nextFillTarget, Time.deltaTime * 7f);
            yield return null;
        }
    }

    int lastLoadProgress;

    void Update()
    {
        if (lastLoadProgress != LevelLoader.LoadingProgress)
        {
            lastLoadProgress = LevelLoader.LoadingProgress;
            // The target is only recomputed when progress changes. For example, progress 7 gives 7
            // / 14 = 0.5.
            nextFillTarget = LevelLoader.LoadingProgress / 14f;
        }
        // Each frame closes a share of the remaining gap equal to unscaledDeltaTime * 7, about
        // 0.12 at 60 fps.
        fill.fillAmount = Mathf.Lerp(fill.fillAmount, nextFillTarget, Time.unscaledDeltaTime * 7f);
    }
}
