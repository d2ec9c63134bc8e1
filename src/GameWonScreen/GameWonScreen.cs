/*
 * Runs the end-of-level results screen: Show fills every stat label from a LevelEndData and may
 * update that struct's best time and score through the ref parameter, and Start picks which labels
 * take part in the reveal. The screen moves from off to intro when shown, to stats when
 * OnAnimationEnd is called, and to end once every chosen stat has appeared. During stats, Update
 * reveals one stat per interval and the fire key can hurry it. In the end state the fire key calls
 * Progress, which picks and loads the next level, the shop or the main menu from LiveData and the
 * level's episode data.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.InputSystem;

public class GameWonScreen : MonoBehaviour
{
    /// <summary>
    /// Set by Start; the static Shown property reads it so other code can ask whether the screen is
    /// up without holding a reference.
    /// </summary>
    static GameWonScreen instance;

    public static bool Shown
    {
        get { return instance != null && instance.gameObject.activeSelf && instance.state != State.off; }
    }

    [Header("References")]
    public Animator animator;
    public TextMeshProUGUI labelLevelName;
    public TextMeshProUGUI labelStatus;
    public TextMeshProUGUI labelPrompt;
    public GameWonStat labelKills;
    public GameWonStat labelSecrets;
    public GameWonStat labelLoot;
    public GameWonStat labelTreasure;
    public GameWonStat labelTimeNow;
    public GameWonStat labelTimePar;
    public GameWonStat labelTimeBest;
    public GameWonStat labelScoreNow;
    public GameWonStat labelScoreBest;
    public GameWonStat labelScoreOverall;

    [Header("Settings")]
    public float statsShowInterval = 0.5f;

    public Color colorPerfect = Color.white;
    public Color colorBonus = Color.white;

    /// <summary>
    /// Stats revealed in order by Update; filled once by Start.
    /// </summary>
    List<GameWonStat> stats = new List<GameWonStat>();
    State state = State.off;
    float timer = 0;
    /// <summary>
    /// Index into stats of the next stat to reveal or to extend with its extra value.
    /// </summary>
    int statIndex = 0;
    /// <summary>
    /// Set by Show when a timed run beats the stored best time; Start only adds labelScoreOverall
    /// to the reveal list if this is already true when it runs.
    /// </summary>
    bool newBestTimeRun = false;
    /// <summary>
    /// Copied from LevelEndData in Show; makes Progress go to the level's secret level instead of
    /// the next one.
    /// </summary>
    bool secretEnding = false;

    enum State
    {
        off,
        intro,
        stats,
        end
    };

    void Start()
    {
        instance = this;

        labelLevelName.text = LevelLoader.header.title;

        // Every stat starts hidden so Update can tell by activeSelf whether it has been revealed
        // yet.
        labelKills.Show(false);
        labelSecrets.Show(false);
        labelLoot.Show(false);
        labelTreasure.Show(false);
        labelTimeNow.Show(false);
        labelTimePar.Show(false);
        labelTimeBest.Show(false);
        labelScoreNow.Show(false);
        labelScoreBest.Show(false);
        labelScoreOverall.Show(false);

        // Timed runs reveal only kills, current time and best time, plus the congratulation line
        // on a new best.
        if (LiveData.TimeRunMode)
        {
            labelStatus.text = "Timed Run Finished";
            stats.Add(labelKills);
            stats.Add(labelTimeNow);
            stats.Add(labelTimeBest);

            if (newBestTimeRun)
                stats.Add(labelScoreOverall);
            return;
        }

        stats.Add(labelKills);
        stats.Add(labelSecrets);
        stats.Add(labelLoot);
        stats.Add(labelTreasure);
        stats.Add(labelTimeNow);
        stats.Add(labelTimePar);
        stats.Add(labelTimeBest);
        stats.Add(labelScoreNow);
        stats.Add(labelScoreBest);
        stats.Add(labelScoreOverall);
    }

    void Update()
    {
        if (state == State.stats)
        {
            // Unscaled time keeps the reveal running even if Time.timeScale has been set to 0.
            timer -= Time.unscaledDeltaTime;

            if (timer <= 0)
            {
                var stat = stats[statIndex];

                // A stat with an extra value takes two ticks: the first shows it and waits half an
                // interval without advancing, the second shows its extra value and moves on. With
                // statsShowInterval 0.5, the stat appears, its extra appears 0.25 s later, and the
                // next stat 0.5 s after that.
                if (!stat.gameObject.activeSelf)
                {
                    stat.Show(true);

                    if (stat.ExtraValue)
                    {
                        timer = statsShowInterval * 0.5f;
                        return;
                    }
                }
                else
                {
                    if (stat.ExtraValue)
                        stat.ShowExtraValue();
                }

                statIndex++;
                timer = statsShowInterval;

                if (statIndex >= stats.Count)
                    SetState(State.end);
            }
        }

        if (state == State.end)
        {
            // Recomputed every frame, so the prompt's alpha follows GameUtil.FloatValue(0) while
            // the screen waits for input.
            labelPrompt.alpha = 0.5f + 0.5f * GameUtil.FloatValue(0);
        }
    }

    public void OnFireKeyPressed(InputAction.CallbackContext context)
    {
        // Ignores the input while the screen object is inactive, since the action can still fire
        // then.
        if (!gameObject.activeSelf)
            return;

        if (!context.performed)
            return;

        // While stats are being revealed, a press only speeds up the next reveal step; it cannot
        // skip straight to Progress.
        if (state == State.stats)
        {
            timer = 0.01f; // force immediete show next stat
            return;
        }

        // Presses during off or intro are dropped.
        if (state != State.end)
            return;

        Progress();
    }

    void Progress()
    {
        if (LiveData.CurrentGameType == GameType.customLevel)
        {
            // Custom adventures play their map files in list order; after the last one the game
            // returns to the main menu.
            if (LiveData.CustomAdventureLevelIdx < LiveData.AdventureSelected.mapsFiles.Count - 1)
            {
                LiveData.CustomAdventureLevelIdx++;
                GameUtil.LoadGame_Custom(LiveData.AdventureSelected.mapsFiles[LiveData.CustomAdventureLevelIdx], LiveData.AdventureSelected.path + "/" + LiveData.AdventureSelected.mapsFiles[LiveData.CustomAdventureLevelIdx], LiveData.CustomLevelType);
            }
            else
            {
                GameStateManager.LoadGameState(GameState.Type.mainMenu, false);
            }

            return;
        }

        // original game progress:

        if (LiveData.CurrentGameType == GameType.studioLevel)
        {
            EpisodeData episode = Game.Defines.episodes[LiveData.ActiveEpisodeId];

            // Secret (100+) and bonus (200+) levels are first mapped back to the main level that
            // owns them, so the next id counts from that level. For example, finishing secret
            // level 103 whose owner is 3 gives nextId 4.
            if (LiveData.ActiveLevelId >= 200) // currently playing bonus level
            {
                LiveData.SetActiveLevelId(episode.GetLevelData(LiveData.ActiveLevelId).ownerLevelId);
            }
            else if (LiveData.ActiveLevelId >= 100) // currently playing secret level
            {
                LiveData.SetActiveLevelId(episode.GetLevelData(LiveData.ActiveLevelId).ownerLevelId);
            }

            EpisodeData.LevelData level = episode.GetLevelData(LiveData.ActiveLevelId);
            int nextId = LiveData.ActiveLevelId + 1;

            if (secretEnding)
                nextId = level.secretLevelId + 100;

            EpisodeData.LevelData next = episode.GetLevelData(nextId);

            // Collecting everything on a level that has a bonus level sends the player there
            // before any shop or next level.
            if (Level.AllPiggletonsCollected && level.bonusLevelId >= 0)
            {
                GameUtil.LoadGame_Main(LiveData.ActiveEpisodeId, 200 + level.bonusLevelId);
                return;
            }

            // Moving on keeps health, armor and the selected weapon for the next level, which is
            // reached through the shop; timed runs and the last level of an episode return to the
            // main menu.
            if (next != null && !LiveData.TimeRunMode)
            {
                LiveData.travelingFromPreviousLevel = true;
                LiveData.previousPlayerHealth = Level.Player1.CurrentHealth;
                LiveData.previousPlayerArmor = Level.Player1.CurrentArmor;
                LiveData.selectedWeaponOnPreviousLevel = Level.Player1.ActiveWeapon.info.type;

                GameUtil.LoadGame_Shop(LiveData.ActiveEpisodeId, nextId);
                return;
            }
            else
            {
                GameStateManager.LoadGameState(GameState.Type.mainMenu, false);
            }
        }
        else // demo
        {
            // Any game type other than custom or studio level ends the demo.
            LiveData.demoFinished = true;
            GameStateManager.LoadGameState(GameState.Type.mainMenu, false);
        }
    }

    void SetState(State newState)
    {
        state = newState;

        if (state == State.end)
        {
            // The prompt appears only once every stat is revealed, which is also when fire presses
            // start to call Progress.
            labelPrompt.gameObject.SetActive(true);
        }
    }

    public void Show(ref LevelEndData data, bool skipScreen = false)
    {
        // With skipScreen the labels, the stored bests and the inventory are still updated, but
        // the animation, activation, state change, sound and music stop are all skipped.
        if (!skipScreen)
            animator.Play("show");

        secretEnding = data.secretEnding;

        labelKills.SetProgress(data.enemiesKilled, data.enemiesAll);
        labelSecrets.SetProgress(data.secretsFound, data.secretsAll);
        labelLoot.SetPercentValue(Level.BonusLootFoundPercent);

        if (LiveData.TimeRunMode)
        {
            // Positive diff means slower than the best run. For example timeNow 62.5 and
            // timeRunBest 60.0 give diff 2.5, which shows as "+" with 250 hundredths passed to the
            // formatter.
            double diff = data.timeNow - data.timeRunBest;

            // A stored best of 0 means no earlier run, so any positive time counts as a new best.
            if (data.timeNow < data.timeRunBest || (data.timeRunBest == 0 && data.timeNow > 0))
            {
                labelTimeBest.labelValue.color = colorPerfect;
                labelScoreOverall.SetLabelName("Congratulations");
                labelScoreOverall.SetTextValue("You achieved new best time!");
                newBestTimeRun = true;
                data.timeRunBest = data.timeNow;
                labelTimeBest.labelExtra.color = Game.Defines.colorDifficulty[0];
            }
            else
            {
                if (diff > 0)
                    labelTimeBest.labelExtra.color = Game.Defines.colorDifficulty[3];
                else
                    labelTimeBest.labelExtra.color = Game.Defines.colorLabelDisabled;
            }

            // Mathf.Sign returns 1 for 0, so an equal time shows with a "+" sign.
            labelTimeBest.SetExtraValue(((int)Mathf.Sign((float)diff) < 0 ? "-" : "+") + GameUtil.FormatTimeDetailedTrimmed((uint)Mathf.Abs((float)(diff * 100)), false));
            labelTimeBest.SetExtraValueToShow();

            labelTimeNow.SetTime(data.timeNow, true);
            labelTimeBest.SetTime(data.timeRunBest, true);
        }
        else
        {
            // overall game score:

            if (data.timeNow < data.timeBest || (data.timeBest == 0 && data.timeNow > 0))
            {
                labelTimeBest.SetExtraValueToShow();
                // Writing through the ref parameter hands the new best back to the caller's
                // LevelEndData.
                data.timeBest = data.timeNow;
                labelTimeBest.labelValue.color = colorPerfect;
            }

            if (data.scoreCurrent > data.scoreBest || (data.scoreBest == 0 && data.scoreCurrent > 0))
            {
                labelScoreBest.SetExtraValueToShow();
                data.scoreBest = data.scoreCurrent;
                labelScoreBest.labelValue.color = colorPerfect;
            }

            labelTimePar.SetTime(data.timePar, true);
            labelTimeNow.SetTime(data.timeNow, true);
            labelTimeBest.SetTime(data.timeBest, true);
            labelScoreNow.SetValue(data.scoreCurrent);
            labelScoreBest.SetValue(data.scoreBest);

            string tresure = GameUtil.FormatScore(data.treasureNow);
            // Treasure gained this level, clamped below at 0 and greyed when nothing was gained.
            int tresureAddition = (int)(data.treasureNow - data.treasureBefore);
            labelTreasure.SetTextValue(tresure);
            tresureAddition = Mathf.Max(0, tresureAddition);
            labelTreasure.SetExtraValue("•" + tresureAddition + " <sprite name=gold>");

            if (tresureAddition == 0)
                labelTreasure.labelExtra.color = new Color(0.7f, 0.7f, 0.7f);

            labelScoreOverall.SetValue(data.scoreOverall);
        }

        // Perfect categories get a difficulty-scaled bonus as their extra value, which also makes
        // Update reveal them in two steps.
        if (data.AllEnemiesKilled)
        {
            labelKills.SetExtraValue(GameUtil.RecalculateScoreFromDifficulty(Game.Defines.scoreExtraForAllEnemies));
            labelKills.labelValue.color = colorPerfect;
        }

        if (data.AllSecretsFound)
        {
            labelSecrets.SetExtraValue(GameUtil.RecalculateScoreFromDifficulty(Game.Defines.scoreExtraForAllSecrets));
            labelSecrets.labelValue.color = colorPerfect;
        }

        if (data.AllLootFound)
        {
            labelLoot.SetExtraValue(GameUtil.RecalculateScoreFromDifficulty(Game.Defines.scoreExtraForAllLoot));
            labelLoot.labelValue.color = colorPerfect;
        }

        if (!skipScreen)
        {
            SetState(State.intro);

            gameObject.SetActive(true);

            SoundPlayer.PlaySound(Game.Sounds.soundGameWon, 0.7f);
            MusicPlayer.StopMusic();
        }

        // Runs on both the shown and the skipped path.
        Level.GetPlayer(0).SaveInventory();
    }

    public void OnFlagsDrop()
    {

    }

    public void OnAnimationEnd()
    {
        // Starts the stat reveal loop in Update.
        SetState(State.stats);
    }
}
