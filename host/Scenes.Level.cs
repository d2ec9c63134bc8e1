using UnityEngine;

// The main menu's level book (LevelSelect): a page per level of episode 1 with Previous/Next (arrow keys too), Select Level
// turns to the difficulty side, where a difficulty and Start begin that level on it; Back (Escape) turns back, then closes.
public static partial class Scenes
{
    static Transform LevelSection(Transform parent, MainMenu menu)
    {
        var level = Section<RectTransform>(parent, "Section Level", false);
        var page = Child(level, "Level Page", typeof(RectTransform));
        var book = page.AddComponent<LevelSelect>();
        // Its animator's clips send what the code waits for: a flip refreshes both sides, then ends; show and hide report it.
        var animator = Animation(page, "idle", 1f);
        AnimationClip Clip(string name, params (float time, string function)[] events) => new AnimationClip { name = name, length = 0.4f,
            events = System.Array.ConvertAll(events, e => new AnimationEvent { time = e.time, functionName = e.function }) };
        animator.runtimeAnimatorController.animationClips = new[] { animator.runtimeAnimatorController.animationClips[0],
            Clip("show", (0.4f, "OnShown")), Clip("hide", (0.4f, "OnHidden"), (0.4f, "OnHide")),
            Clip("Left", (0.2f, "RefreshLeft"), (0.2f, "RefreshRight"), (0.4f, "OnFlip")),
            Clip("Right", (0.2f, "RefreshLeft"), (0.2f, "RefreshRight"), (0.4f, "OnFlip")) };
        Set(book, "animator", animator);

        // The level side: its buttons in a navigation group that the book answers (Left/Right turn pages, Escape closes).
        var levelSide = Side(book, "rightLevel", "navGroupLevel");
        Set(book, "buttonLeft", Button(levelSide, "Previous", book.Back).transform);
        Set(levelSide.GetComponent<NavigationGroup>(), "firstSelected", Button(levelSide, "Select Level", book.SelectLevel));
        Set(book, "buttonRight", Button(levelSide, "Next", book.Next).transform);
        Set(book, "buttonBackLevel", Button(levelSide, "Back", book.OnBackButton).transform);
        Column(levelSide);

        // The difficulty side: the choice shows its factors; Start hides the book and starts the level on the chosen one.
        var difficultySide = Side(book, "rightDifficulty", "navGroupDifficulty");
        var chosen = Difficulty.Medium;
        foreach (var (label, difficulty) in new[] { ("Easy", Difficulty.Easy), ("Normal", Difficulty.Medium), ("Hard", Difficulty.Hard), ("Time Run", Difficulty.TimeRun) })
        {
            var button = Button(difficultySide, label, () => { chosen = difficulty; book.SelectDifficulty((int)difficulty); });
            if (difficulty == Difficulty.Easy) Set(difficultySide.GetComponent<NavigationGroup>(), "firstSelected", button);
            if (difficulty == Difficulty.TimeRun) Set(book, "buttonDifTimeRun", button);
        }
        var start = Button(difficultySide, "Start", book.ConfirmDifficulty);
        start.OnClick.AddListener(() => menu.OnDifficultySelected((int)chosen));
        Set(book, "buttonBackDifficulty", Button(difficultySide, "Back", book.OnBackButton).transform);
        Column(difficultySide);
        // Beside the difficulties while Time Run is chosen: the level's speed-run board, its top five.
        var timeRunBoard = Child(difficultySide, "Time Run Board", typeof(RectTransform)).transform;
        Set(book, "timeRunLeaderboards", timeRunBoard);
        Set(book, "scoreEntries", System.Array.ConvertAll(new int[5], i => ScoreRow(timeRunBoard, "Time Run Score")));
        difficultySide.gameObject.SetActive(false); // the book opens on the level side

        // The menu's old level shortcuts: nothing reads or shows them, so they stay hidden.
        menu.level2 = Button(level, "Level 2", null);
        menu.level3 = Button(level, "Level 3", null);
        menu.level2.gameObject.SetActive(false);
        menu.level3.gameObject.SetActive(false);
        return level;
    }

    // One side of the open book (field of LevelSelect), with its navigation group (field) owned by the book.
    static Transform Side(LevelSelect book, string field, string groupField)
    {
        var side = Child(book.transform, field, typeof(RectTransform));
        var group = side.AddComponent<NavigationGroup>();
        Set(group, "sectionOwner", book);
        Set(book, groupField, group);
        Set(book, field, side.transform);
        return side.transform;
    }
}
