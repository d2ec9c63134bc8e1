/*
 * Shows short on-screen messages from a fixed pool of maxLogs entries created at Start under
 * unusedLogs. Log picks the first entry not in use, or reuses the child at index count minus 2 of
 * container when all are busy. The entry is shown for 2 seconds and moved to the top of container.
 * Update moves entries that have finished hiding back under unusedLogs.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameLog : MonoBehaviour
{
    private static GameLog instance;

    public GameObject gameLogEntryPrefab;

    public RectTransform container;
    public RectTransform unusedLogs;

    public int maxLogs = 5;

    List<GameLogEntry> logs = new List<GameLogEntry>();

    void Start()
    {
        instance = this;

        for (int i = 0; i < maxLogs; i++)
        {
            GameLogEntry gl = Instantiate(gameLogEntryPrefab, unusedLogs).GetComponent<GameLogEntry>();
            logs.Add(gl);
        }
    }

    void Update()
    {
        foreach (GameLogEntry gl in logs)
        {
            // An entry stays dirty until its next Setup, so it is re-parented every frame until
            // then.
            if (gl.Dirty())
            {
                gl.transform.SetParent(unusedLogs);
            }
        }
    }

    public static void Log(string text, Texture icon = null)
    {
        instance.ShowEntry(text, icon);
    }

    public void ShowEntry(string text, Texture icon)
    {
        foreach (GameLogEntry gl in logs)
        {
            if (!gl.IsUsed())
            {
                SetupEntry(gl, text, icon);
                return;
            }
        }
        // no free entry
        GameLogEntry entry = container.GetChild(container.childCount - 2).GetComponent<GameLogEntry>();
        SetupEntry(entry, text, icon);
    }

    private void SetupEntry(GameLogEntry entry, string text, Texture icon)
    {
        entry.Setup(icon, text, 2);
        entry.transform.SetParent(container);
        entry.transform.SetSiblingIndex(0);
    }
}
