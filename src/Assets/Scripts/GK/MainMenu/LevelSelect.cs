/*
 * Runs a two-page level-select menu section: a level page that flips through an episode's levels,
 * and a difficulty page for the chosen level. The field page indexes levelOrder, and levelData and
 * progressData are reloaded on every flip so that RefreshLeft and RefreshRight can fill the left
 * and right panels from them. The flipping flag blocks new flips until OnFlip is called, and
 * OnFlip then replays the last direction pressed during the flip. Choosing a level moves to the
 * difficulty page and starts an async load of up to five speed-run leaderboard entries. OnShown,
 * OnHidden and OnHide track the show and hide cycle.
 */
using ZENVOTRO;
using static Game;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.UI;
public class LevelSelect : MenuSection
{

    // Labels -------------------

    [Header("Properties")]
    [SerializeField]
    TextMeshProUGUI
        labelEpisodeScore;
    [SerializeField]
    TextMeshProUGUI
        labelTitle,
        labelLevel,
        labelBestScore,
        labelBestTime,
        labelParTime,
        labelGold,
        labelTreasureFound;
    [SerializeField]
    ChallengeLabel
        chalParTime,
        chalTreasure,
        chalEnemies,
        chalSecrets,
        chalDiff1,
        chalDiff2,
        chalDiff3,
        chalDiff4;
    [SerializeField]
    Transform
        buttonLeft,
        buttonRight,
        buttonBackLevel,
        buttonBackDifficulty;

    [SerializeField]
    NavigationGroup navGroupLevel, navGroupDifficulty;

    [Header("Difficulty")]
    [SerializeField]
    TextMeshProUGUI difDescriptionLabel;
    [SerializeField]
    DifficultyFactorLabel
        difEnemiesCount,
        difEnemiesHp,
        difDamageReceived,
        difEnemySpeedFacator,
        difScore;
    [SerializeField]
    MainMenuButton buttonDifTimeRun;
    [SerializeField]
    ScoreEntry[] scoreEntries;
    [SerializeField]
    Transform difficultyStatsRoot;
    [SerializeField]
    Transform timeRunLeaderboards;

    // Thumbnail -----------------

    [SerializeField]
    Image thumbnail;
    [SerializeField]
    Transform leftLevel, leftDifficulty;
    [SerializeField]
    Transform rightLevel, rightDifficulty;
    [SerializeField]
    Transform thumbnailMask;
    [SerializeField]
    RawImage thumbnailUnknown;
    [SerializeField]
    Material unknownMaterial;

    [Header("Links")]
    [SerializeField]
    Animator animator;
    [SerializeField]
    AudioClip soundFlip, soundShow, soundHide;

    private void Start()
    {
        // Update writes _FxTime into this material every frame while the unknown thumbnail is
        // visible, so its shader effect runs on real time.
        thumbnailUnknown.material = unknownMaterial;
    }

    /// <summary>
    /// Holds the global level numbers from ConstructOrderedList. OnEnable reads values below 100 as
    /// regular levels, 100 to 199 as secret levels and 200 or more as bonus levels.
    /// </summary>
    List<int> levelOrder = new List<int>();


    int page = 0;

    Difficulty selectedDifficulty = Difficulty.Medium;
    EpisodeData selectedEpisode;
    EpisodeData.LevelData levelData;
    /// <summary>
    /// Progress for the level at the current page, kept in step with levelData. Its finished flag
    /// gates paging forward and the thumbnail.
    /// </summary>
    GameProgress.LevelProfile progressData;
    public void SelectEpisode(EpisodeData episode)
    {
        selectedEpisode = episode;
        // page is not reset here, so the current page must still be a valid index into the new
        // list.
        levelOrder = episode.ConstructOrderedList();
    }

    // When shown ----------------
    void SetLevelData(EpisodeData.LevelData data)
    {
        levelData = data;

        // SetLevelData only ever hides the right arrow and never shows it, so callers re-enable
        // the arrow themselves when it should appear.
        if (!progressData.finished)
            buttonRight.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        // On the first enable no episode is selected yet, so episode 0 is used; after that the
        // stored episode is looked up again by its id.
        SelectEpisode(Defines.episodes[selectedEpisode != null ? selectedEpisode.id : 0]);
        progressData = ProfileManager.GetLevelProgress(selectedEpisode.id, levelOrder[page]);

        // For example, 203 maps to bonusLevels[3], 105 maps to secretLevels[5] and 7 maps to
        // levels[7].
        int global = levelOrder[page];
        if (global >= 200)
        {
            SetLevelData(selectedEpisode.bonusLevels[global - 200]);
        }
        else if (global >= 100)
        {
            SetLevelData(selectedEpisode.secretLevels[global - 100]);
        }
        else
        {
            SetLevelData(selectedEpisode.levels[levelOrder[page]]);
        }

        RefreshLeft();
        RefreshRight();
    }

    enum State
    {
        level,
        difficulty
    }
    State state;
    void SetState(State newState)
    {
        state = newState;
        // With 10 entries, page 0 hides the left arrow and page 9 hides the right arrow; both
        // arrows are hidden on the difficulty page.
        buttonLeft.gameObject.SetActive(state == State.level && page >= 1);
        buttonRight.gameObject.SetActive(state == State.level && page < levelOrder.Count - 1);
        buttonBackDifficulty.gameObject.SetActive(state == State.difficulty);
        buttonBackLevel.gameObject.SetActive(state == State.level);
        // Nav groups are switched only after OnShown has set shown, so calls made during the show
        // or hide cycle leave them untouched.
        if (shown)
        {
            if (state == State.level)
            {
                navGroupLevel.SetActive(true);
            }
            else
            {
                navGroupDifficulty.SetActive(true);
            }
        }
    }
    bool scoreLoaded = false;
    public void SelectLevel()
    {
        // Reset before the guards, so even an ignored call marks the scores as not loaded.
        scoreLoaded = false;

        if (state != State.level)
            return;

        if (flipping)
            return;

        SetState(State.difficulty);
        LiveData.SetOfficialLevel(LiveData.ActiveEpisodeId, levelOrder[page]);

        animator.Play("Left", 0, 0);
        SoundPlayer.PlaySound(soundFlip);

        // Hides all entries and the time-run panel before the async load, so results from the
        // previous level are not left on screen.
        foreach (ScoreEntry i in scoreEntries)
        {
            i.gameObject.SetActive(false);
        }
        timeRunLeaderboards.gameObject.SetActive(false);
        // The task is not awaited, so the leaderboard entries fill in later, after this method has
        // returned.
        GetScoresAsync();
    }

    async Task GetScoresAsync()
    {
        var leaderboards = await GameService.FindLeaderboards(GameService.SpeedRunHighscoreName(LiveData.ActiveEpisodeId, levelOrder[page]), HighscoreFilter.top);
        scoreLoaded = true;
        // Caps the list at five rows; scoreEntries must hold at least that many elements.
        int count = Mathf.Min(5, leaderboards.Count);
        for (int i = 0; i < count; i++)
        {
            scoreEntries[i].gameObject.SetActive(true);
            scoreEntries[i].SetupTime(i, leaderboards[i].User, (uint)leaderboards[i].Score);
            // Only global ranks 1 to 3 get a medal icon; no SetIcon call is made for other ranks.
            if (leaderboards[i].GlobalRank == 1)
            {
                scoreEntries[i].SetIcon(Defines.leaderboardSprites.gold);
            }
            else if (leaderboards[i].GlobalRank == 2)
            {
                scoreEntries[i].SetIcon(Defines.leaderboardSprites.silver);

            }
            else if (leaderboards[i].GlobalRank == 3)
            {
                scoreEntries[i].SetIcon(Defines.leaderboardSprites.bronze);

            }
        }

        // Covers the case where time run was picked before the scores arrived; RefreshRight also
        // checks scoreLoaded for picks made after they arrive.
        if (selectedDifficulty == Difficulty.TimeRun)
        {
            timeRunLeaderboards.gameObject.SetActive(true);
        }
    }

    public override void OnBackButton()
    {
        if (GameUtil.ConsoleOpened())
            return;

        // On the difficulty page, back flips to the level page with a quieter sound; on the level
        // page it closes the whole section.
        if (state == State.difficulty)
        {
            animator.Play("Right", 0, 0);
            SoundPlayer.PlaySound(soundFlip, 0.7f);
            SetState(State.level);
        }
        else
        {
            Hide();
        }

    }

    public override void OnLeftButton()
    {
        if (GameUtil.ConsoleOpened())
            return;

        Back();
    }

    public override void OnRightButton()
    {
        if (GameUtil.ConsoleOpened())
            return;

        Next();
    }

    private void Update()
    {
        if (GameUtil.ConsoleOpened())
            return;

        if (thumbnailUnknown.gameObject.activeSelf)
            thumbnailUnknown.material.SetFloat("_FxTime", Time.realtimeSinceStartup);
    }

    bool flipping = false;
    public void Next()
    {
        if (state == State.difficulty)
            return;

        // Forward paging stays locked until the current level is finished, unless the current
        // level is a secret level.
        if (progressData.finished == false &&
            levelData.type != EpisodeData.LevelData.Type.secret)
            return;

        // During a flip only the last direction pressed is kept, and OnFlip replays it once.
        if (flipping)
        {
            nextDir = 1;
            return;
        }

        if (page >= levelOrder.Count - 1)
            return;

        // If the current level has a secret level and that secret is not finished, the next entry
        // is skipped. For example, page 3 goes to page 5.
        if (levelData.secretLevelId >= 0 && !progressData.secretFinished)
        {
            page++;
        }

        page++;
        flipping = true;
        animator.Play("Left", 0, 0);
        SoundPlayer.PlaySound(soundFlip);

        // Progress is loaded before SetLevelData because SetLevelData reads progressData.finished.
        progressData = ProfileManager.GetLevelProgress(selectedEpisode.id, levelOrder[page]);
        SetLevelData(selectedEpisode.GetLevelData(levelOrder[page]));

        buttonRight.gameObject.SetActive((progressData.finished || levelData.type == EpisodeData.LevelData.Type.secret) && page < levelOrder.Count - 1);
        buttonLeft.gameObject.SetActive(page >= 1);
        TransformAnimator.PlayBlinkAnimation(buttonRight, 7, 0.1f);
    }

    public void Back()
    {
        if (state == State.difficulty)
            return;

        if (flipping)
        {
            nextDir = -1;
            return;
        }

        if (page <= 0)
            return;

        animator.Play("Right", 0, 0);
        SoundPlayer.PlaySound(soundFlip, 0.7f);

        // This mirrors Next: if the previous entry is a secret level and the level before it has
        // secretFinished false, page moves back two. For example, page 5 goes to page 3. The page
        // > 1 check keeps page - 2 at zero or above.
        if (page > 1 && selectedEpisode.GetLevelData(levelOrder[page - 1]).type == EpisodeData.LevelData.Type.secret)
        {
            if (!ProfileManager.GetLevelProgress(selectedEpisode.id, levelOrder[page - 2]).secretFinished)
                page--;
        }
        page--;
        flipping = true;

        // This sets levelData directly instead of calling SetLevelData, so the right arrow is
        // shown whenever the page is not the last one.
        levelData = selectedEpisode.GetLevelData(levelOrder[page]);
        progressData = ProfileManager.GetLevelProgress(selectedEpisode.id, levelOrder[page]);

        buttonLeft.gameObject.SetActive(page >= 1);
        buttonRight.gameObject.SetActive(page < levelOrder.Count - 1);
    }

    public void OnFlip()
    {
        // flipping is cleared before the replay so that the replayed Next or Back can start a new
        // flip.
        flipping = false;
        if (nextDir != 0)
        {
            if (nextDir < 0)
                Back();
            else
                Next();
            // Cleared after the replay; a replayed call that hits a guard and returns early simply
            // drops the queued press.
            nextDir = 0;
        }
    }

    public void RefreshLeft()
    {
        leftLevel.gameObject.SetActive(state == State.level);
        leftDifficulty.gameObject.SetActive(state == State.difficulty);
        thumbnailMask.gameObject.SetActive(state == State.level);

        if (state == State.level)
        {
            labelTitle.text = levelData.mapHeader.title;
            // The shown number is the global level number plus one, so 4 appears as "Level 5";
            // secret levels show no number.
            labelLevel.text = levelData.type == EpisodeData.LevelData.Type.secret ? "Secret Level" : "Level " + (levelOrder[page] + 1).ToString();
            thumbnail.sprite = levelData.thumbnail;
            // Levels not yet finished show the animated unknown image instead of their thumbnail.
            thumbnail.gameObject.SetActive(progressData.finished);
            thumbnailUnknown.gameObject.SetActive(!progressData.finished);
            labelParTime.text = GameUtil.FormatTime(levelData.mapHeader.parTime);
            labelTreasureFound.text = GameUtil.FormatScore(progressData.mostGoldLooted);
            if (!progressData.finished)
            {
                labelBestScore.text = "--";
                labelBestTime.text = "--:--";
            }
            else
            {
                labelBestScore.text = GameUtil.FormatScore(progressData.levelScore);
                labelBestTime.text = GameUtil.FormatTime(progressData.bestTime);
            }
        }
        else if (state == State.difficulty)
        {
            // The time-run button can only be used on a level that has been finished.
            buttonDifTimeRun.SetInteractible(progressData.finished);
        }
    }

    public void ConfirmDifficulty()
    {
        SoundPlayer.PlaySound(soundHide);
        animator.Play("hide");
    }

    public void SelectDifficulty(int difficulty)
    {
        selectedDifficulty = (Difficulty)difficulty;
        RefreshRight();
    }

    // General properties -------------
    public void RefreshRight()
    {
        rightLevel.gameObject.SetActive(state == State.level);
        rightDifficulty.gameObject.SetActive(state == State.difficulty);

        if (state == State.level)
        {
            chalParTime.SetChecked(progressData.parTime);
            chalTreasure.SetChecked(progressData.allTreasure);
            chalSecrets.SetChecked(progressData.allSecrets);
            chalEnemies.SetChecked(progressData.allEnemies);

            Random.Range(0, 4);

            // difficultiesBeaten must hold at least four entries.
            chalDiff1.SetChecked(progressData.difficultiesBeaten[0]);
            chalDiff2.SetChecked(progressData.difficultiesBeaten[1]);
            chalDiff3.SetChecked(progressData.difficultiesBeaten[2]);
            chalDiff4.SetChecked(progressData.difficultiesBeaten[3]);
        }
        else if (state == State.difficulty)
        {
            // Time run hides the factor stats and shows the leaderboard instead, but only once the
            // scores have loaded.
            difficultyStatsRoot.gameObject.SetActive(selectedDifficulty != Difficulty.TimeRun);
            timeRunLeaderboards.gameObject.SetActive(selectedDifficulty == Difficulty.TimeRun && scoreLoaded);
            difEnemiesCount.enabled = selectedDifficulty != Difficulty.TimeRun;
            difEnemiesHp.enabled = selectedDifficulty != Difficulty.TimeRun;
            difDamageReceived.enabled = selectedDifficulty != Difficulty.TimeRun;
            difEnemySpeedFacator.enabled = selectedDifficulty != Difficulty.TimeRun;
            difScore.enabled = selectedDifficulty != Difficulty.TimeRun;

            if (selectedDifficulty != Difficulty.TimeRun)
            {
                // Easy colours the enemy factors good and the score bad, Hard and any later enum
                // value colour them the other way round, and everything else is neutral. This
                // relies on the order of the Difficulty enum.
                DifficultyFactorLabel.ValueType valueType = DifficultyFactorLabel.ValueType.neutral;
                if (selectedDifficulty == Difficulty.Easy)
                    valueType = DifficultyFactorLabel.ValueType.good;
                if (selectedDifficulty >= Difficulty.Hard)
                    valueType = DifficultyFactorLabel.ValueType.bad;

                DifficultyFactorLabel.ValueType scoreType = DifficultyFactorLabel.ValueType.neutral;
                if (selectedDifficulty == Difficulty.Easy)
                    scoreType = DifficultyFactorLabel.ValueType.bad;
                if (selectedDifficulty >= Difficulty.Hard)
                    scoreType = DifficultyFactorLabel.ValueType.good;

                difEnemiesCount.SetTextValue(Defines.difficultyInfo[(int)selectedDifficulty].enemyAmount, valueType);
                difEnemiesHp.SetValue(Defines.difficultyInfo[(int)selectedDifficulty].hpFactor, valueType);
                difDamageReceived.SetValue(Defines.difficultyInfo[(int)selectedDifficulty].damageFactor, valueType);
                // The factor is shown as a change from 1, so a factor of 1.25 passes 0.25.
                difScore.SetValue(Defines.difficultyInfo[(int)selectedDifficulty].scoreFactor - 1f, scoreType);
                difEnemySpeedFacator.SetValue(Defines.difficultyInfo[(int)selectedDifficulty].enemyMoveSpeedFactor, valueType);

                difDescriptionLabel.text = Defines.difficultyInfo[(int)selectedDifficulty].description;
            }
            else
            {
                // Time run takes its description from entry 4 of difficultyInfo.
                difDescriptionLabel.text = Defines.difficultyInfo[4].description;
            }
        }
    }


    // Data ---------------------
    void GetLastLevel()
    {
        levelData = ProfileManager.GameProgress.GetLastLevelUnlocked();
    }

    // Down here is animator code ---------------

    public void Show()
    {
        // Always opens on the level page, with both panels refreshed before the object is
        // activated and the show animation plays.
        SetState(State.level);
        RefreshLeft();
        RefreshRight();
        SoundPlayer.PlaySound(soundShow);

        gameObject.SetActive(true);
        animator.Play("show");

        // Drops any flip that was queued before the section was last hidden.
        nextDir = 0;

        navGroupLevel.SetActive(true);
        // Runs after SetState, so the right arrow is hidden again if the current level is not
        // finished.
        SetLevelData(levelData);

        labelEpisodeScore.text = GameUtil.FormatScore(ProfileManager.GetEpisodeScore(0));
        labelGold.text = GameUtil.FormatScore(ProfileManager.GameProgress.Treasure);
    }

    public void OnHidden()
    {
        // Resets to the level page so that the next show starts there.
        shown = false;
        gameObject.SetActive(false);

        SetState(State.level);
        RefreshLeft();
        RefreshRight();
    }

    public void OnShown()
    {
        shown = true;
    }

    bool shown = false;

    public void Hide()
    {
        // Returns to the main menu section and clears shown, flipping and the queued direction, so
        // no queued flip is replayed after the hide.
        MainMenu.instance.sectionMain.SetActive(true);
        MainMenu.instance.ShowMenu();
        SoundPlayer.PlaySound(soundHide);
        animator.Play("hide");

        shown = false;
        flipping = false;
        nextDir = 0;
    }

    int nextDir = 0;
    public void OnHide()
    {
        // Deactivates the parent object, not just this section.
        transform.parent.gameObject.SetActive(false);
    }
}
