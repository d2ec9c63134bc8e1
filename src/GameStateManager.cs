/*
 * Tracks the current and previous game state and maps each state type to a scene name for loading.
 * LoadGameState records the switch, unpauses, resets shared shader values, hides the cursor and
 * then loads the scene. It loads either directly or through Loading. ShowStoryScreen first stores,
 * in static fields, the story part to show and the state to go to afterwards, then loads the story
 * scene.
 */
using System.Collections.Generic;

public static class GameStateManager
{
    #region Public types

    private struct GameStateInfo
    {
        public GameState.Type type;

        public string         sceneName;

        public GameStateInfo(GameState.Type gameStateType, string gameStateSceneName)
        {
            type      = gameStateType;
            sceneName = gameStateSceneName;
        }
    }

    #endregion

    #region Public properties

    public static GameState.Type CurrentGameState { get; private set; } = GameState.Type.empty;

    public static GameState.Type PreviousGameState { get; private set; } = GameState.Type.empty;

    #endregion

    #region Private fields

    static List<string> sceneSwitchLog = new List<string>();

    /// <summary>
    /// Lookup table for GetSceneName. A type missing here, such as modBrowser or empty, maps to an
    /// empty scene name.
    /// </summary>
    static GameStateInfo[] gameStates =
    {
        new GameStateInfo(GameState.Type.mainMenu,    "Main Menu"),
        new GameStateInfo(GameState.Type.game,        "Game"),
        new GameStateInfo(GameState.Type.levelEditor, "Level Editor"),
        new GameStateInfo(GameState.Type.splashScreen, "Splash Screen"),
        new GameStateInfo(GameState.Type.story, "Story"),
        new GameStateInfo(GameState.Type.shop, "Shop"),
    };

    public static GameState.Type nextStateAfterStory = GameState.Type.game;
    public static StoryScreen.StoryPart storyPartToShow = StoryScreen.StoryPart.prologue;

    #endregion

    #region Public methods

    public static void LoadGameState(GameState.Type gameState, bool skipLoading = false)
    {
        // The switch is recorded before loading. The new scene's GameState.Awake then calls
        // SetCurrentGameStateClean with its own type, which leaves PreviousGameState intact.
        SetCurrentGameState(gameState);

        Game.Pause(false);

        // Make sure these shader keywords are always off
        UnityEngine.Shader.DisableKeyword("TORCH_LIGHT");
        UnityEngine.Shader.SetGlobalInt("_CleanRender", 0);
        UnityEngine.Shader.SetGlobalFloat("_UvScrollX", 0f);
        UnityEngine.Shader.SetGlobalFloat("_UvScrollY", 0f);

        GameUtil.ShowCursor(false);

        if(skipLoading)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(GetSceneName(gameState));
        }
        else
        {
            Loading.Instance.LoadScene(GetSceneName(gameState));
        }
    }

    #endregion

    #region Private methods
 
    private static string GetSceneName(GameState.Type gameState)
    {
        foreach (GameStateInfo info in gameStates)
        {
            if(info.type == gameState)
                return info.sceneName;
        }

        return "";
    }

   #endregion

    #region Public methods

    public static void RestartState()
    {
        Game.Pause(false);

        // After a restart, PreviousGameState equals the restarted state.
        LoadGameState(CurrentGameState);
    }

    /// <summary>
    /// Sets a game state, no checks
    /// </summary>
    /// <param name="gameState"></param>
    public static void SetCurrentGameStateClean(GameState.Type gameState)
    {
        // Leaves PreviousGameState untouched, unlike SetCurrentGameState.
        CurrentGameState = gameState;
    }

    public static void SetCurrentGameState(GameState.Type gameState)
    {
        PreviousGameState = CurrentGameState;
        CurrentGameState  = gameState;
    }

    public static void ShowStoryScreen(GameState.Type nextState, StoryScreen.StoryPart story)
    {
        nextStateAfterStory = nextState;
        storyPartToShow = story;

        // The story scene loads directly, without going through Loading.
        LoadGameState(GameState.Type.story, true);
    }
 #endregion
}
