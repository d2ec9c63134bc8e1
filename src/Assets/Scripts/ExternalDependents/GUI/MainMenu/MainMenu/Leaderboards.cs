/*
 * Shows the top leaderboard for "episode1". Show opens the window on a loading view, fetches
 * entries from ZENVOTRO.GameService and fills the ScoreEntry rows held in scoreEntries. It then
 * switches to the content view. Results that arrive elsewhere can take the same path through
 * Delayed_GenerateEntries. If the player is not among the shown rows, a separate row shows the
 * locally stored episode score.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Newtonsoft.Json;

public class Leaderboards : MenuSection
{
    public static Leaderboards instance;

    [SerializeField] GameObject prefabEntry;
    [SerializeField] RectTransform scoreContainer;
    [SerializeField] Window window;
    [SerializeField] MainMenu mainMenu;
    [SerializeField] MenuScroller scroller;
    [SerializeField] RectTransform marker;
    [SerializeField] Transform catContent;
    [SerializeField] Transform catLoading;
    [SerializeField] ScoreEntry yourEntry;

    List<ScoreEntry> scoreEntries = new List<ScoreEntry>();

    int pageOffset;
    float itemHeight = 34f;
    int itemsPerPage = 11;

    ModIO.UserInstalledMod[] mods;

    private bool Initialized => scoreEntries != null;
    private int ScoreCount => scoreEntries.Count;

    private void Awake()
    {
        instance = this;
    }

    public override void OnBackButton()
    {
        mainMenu.ShowSection_Menu();
        mainMenu.ShowMenu();
    }

    void ShowLoading()
    {
        catLoading.gameObject.SetActive(true);
        catContent.gameObject.SetActive(false);
    }

    void ShowContent()
    {
        catLoading.gameObject.SetActive(false);
        catContent.gameObject.SetActive(true);
    }

    internal void Show()
    {
        window.Show();
        ShowLoading();

        // The task is not awaited, so Show returns at once. The loading view stays until the fetch
        // finishes and ShowContent runs.
        GetScoresAsync();
    }

    async Task GetScoresAsync()
    {
        var entries = await ZENVOTRO.GameService.FindLeaderboards("episode1", ZENVOTRO.HighscoreFilter.top);

        FillLeaderboards(ref entries);

        ShowContent();
    }

    public void Initialize()
    {
        // Runs only while instance is still null. It collects each child of scoreContainer as a
        // row.
        if (instance != null) return;
        instance = this;

        foreach (Transform item in scoreContainer)
            scoreEntries.Add(item.GetComponent<ScoreEntry>());
        
    }

    /// <summary>
    /// Static entry point for entries fetched outside this component. It fills the rows and shows
    /// the content, just as GetScoresAsync does.
    /// </summary>
    internal static void Delayed_GenerateEntries(ref List<ZENVOTRO.LeaderboardEntry> leaderboardEntries)
    {
        instance.FillLeaderboards(ref leaderboardEntries);
        instance.ShowContent();
    }

    void FillLeaderboards(ref List<ZENVOTRO.LeaderboardEntry> entries)
    {
        bool playerScore = false;

        // The rows are a fixed pool. For example, with 11 rows and 4 entries, rows 0 to 3 are
        // shown and rows 4 to 10 hidden. Entries beyond the pool size are not shown.
        for (int i = 0; i < scoreEntries.Count; i++)
        {
            scoreEntries[i].gameObject.SetActive(i < entries.Count);
            if (i < entries.Count)
            {
                var entry = entries[i];
                scoreEntries[i].Setup(entry.GlobalRank, entry.User, (uint)entry.Score);

                // Global ranks 1, 2 and 3 get the gold, silver and bronze sprites.
                if (entry.GlobalRank == 1)
                    scoreEntries[i].SetIcon(Game.Defines.leaderboardSprites.gold);
                else if (entry.GlobalRank == 2)
                    scoreEntries[i].SetIcon(Game.Defines.leaderboardSprites.silver);
                else if (entry.GlobalRank == 3)
                    scoreEntries[i].SetIcon(Game.Defines.leaderboardSprites.bronze);

                scoreEntries[i].SetMe(entry.IsMe);
                if (entry.IsMe)
                    playerScore = true;
            }
        }

        // The player's own score appears in the separate row only when no shown entry is marked
        // IsMe.
        if (!playerScore)
        {
            yourEntry.gameObject.SetActive(true);
            yourEntry.SetScore(ProfileManager.GetEpisodeScore(0));
        }
        else
        {
            yourEntry.gameObject.SetActive(false);
        }
    }

}
