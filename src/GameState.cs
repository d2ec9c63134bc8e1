/*
 * Scene component that registers itself as the current state, records its type with
 * GameStateManager and starts global setup through Game.Initialize. On Start it applies audio and
 * field-of-view settings, and each frame it handles the F12 screenshot key. Subclasses add their
 * own setup through OnAwake.
 */
using UnityEngine;
using UnityEngine.Audio;

public class GameState : MonoBehaviour
{
    #region Static members

    public static GameState currentState = null;

    #endregion

    #region Private fields

    public enum Type
    {
        empty = -1,
        splashScreen = 0,
        mainMenu = 1,
        game = 2,
        levelEditor = 3,
        modBrowser = 4,
        story = 5,
        shop = 6
    };

    public Type type = Type.empty;

    public AudioSource audioSoundSource;

    public AudioSource audioAmbientSource;

    public AudioSource audioUiSource;

    public AudioSource audioPickupSource;

    public VolumeControl volumeControlAmbient;

    public AudioMixer audioMixer;

    #endregion

    #region MonoBehaviour override functions

    void Awake()
    {
        // The last GameState to wake becomes currentState. OnDestroy clears it only if no newer
        // one has replaced it.
        currentState = this;

        GameStateManager.SetCurrentGameStateClean(type);

        // OnAwake runs before Game.Initialize, so on the first scene Game.Defines and the banks
        // are still null inside it.
        OnAwake();

        Game.Initialize();
    }

    void Start()
    {
        UpdateGameSettings();
    }

    void OnDestroy()
    {
        if (currentState == this)
        {
            currentState = null;
        }
    }

    protected virtual void OnAwake()
    {
    }

    void Update()
    {
        GameUtil.Update();

        if (Input.GetKeyDown(KeyCode.F12))
            Game.TakeScreenshot();
    }

    #endregion

    #region Public methods

    public static void UpdateGameSettings()
    {
        // Maps a setting to decibels. A value of 0 gives -80 and 1 gives 0, while 0.5 gives about
        // -20.8 because log10(5.5) is about 0.74. Requires currentState to be set.
        currentState.audioMixer.SetFloat("VolumeMaster",
                                         -80 + 80 * Mathf.Log10(1 + GameSettings.VolumeMaster * 9f));

        currentState.audioMixer.SetFloat("VolumeMusic",
                                         -80 + 80 * Mathf.Log10(1 + GameSettings.VolumeMusic  * 9f));

        currentState.audioMixer.SetFloat("VolumeSound",
                                          -80 + 80 * Mathf.Log10(1 + GameSettings.VolumeSound  * 9f));

        currentState.audioMixer.SetFloat("VolumeAmbient",
                                          -80 + 80 * Mathf.Log10(1 + GameSettings.VolumeAmbient  * 9f));

        if(currentState.type == Type.game)
        {
            Camera.main.fieldOfView = GameSettings.FovReal;
        }
    }

    #endregion
}
