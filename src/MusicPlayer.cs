/*
 * Plays one music track at a time through a single audio source that is created on first use and
 * kept across scene loads. A track is an optional non-looping intro followed by a looped layer
 * (main, tension or combat). The static methods start, stop, pause, fade and switch layers on the
 * shared instance. Update hands the intro over to the loop once its clip ends, and drives a
 * fade-out to silence that ends in Stop. On tracks with checkpoints, a layer switch runs as a
 * coroutine that swaps the clip at the next checkpoint, fading down before it and up after it.
 */
using System.Collections;
using UnityEngine;

public class MusicPlayer : MonoBehaviour
{
    #region Static members

    public enum MusicLayer
    {
        /// <summary>
        /// PlayLayer casts the value to int and passes it to MusicInfo.Layer as the clip index, so
        /// these numbers must match the track's layer order.
        /// </summary>
        main = 0,
        tension = 1,
        combat = 2
    };

    // True while the track's intro plays, before its looping layer
    public static bool IntroPlaying
    {
        get { return instance != null && instance.introPlaying; }
    }

    /// <summary>
    /// Seconds to go from full volume to silence; from a lower volume the fade is shorter (0.5
    /// takes 1 s).
    /// </summary>
    const float fadeOutTime = 2f;

    static MusicPlayer instance = null;

    // Nothing in the scenes holds a music player: the first track creates one that lives on
    static MusicPlayer Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("[ Music Player ]");
                // The player object survives scene loads, so music carries on across levels.
                DontDestroyOnLoad(go);
                // AddComponent runs Awake at once, which also assigns instance and prepares the
                // audio source.
                instance = go.AddComponent<MusicPlayer>();
            }

            return instance;
        }
    }

    #endregion

    #region Private fields

    [SerializeField] AudioSource audioSource;

    MusicInfo track = null;

    MusicLayer layer = MusicLayer.main;

    bool introPlaying = false;

    bool paused = false;

    bool fadingOut = false;

    #endregion

    #region MonoBehaviour override functions

    void Awake()
    {
        // Whichever MusicPlayer wakes last becomes the shared instance.
        instance = this;

        if (audioSource == null)
            audioSource = gameObject.AddComponent<AudioSource>();

        // Nothing sounds until PlayMusic assigns a clip.
        audioSource.playOnAwake = false;
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    void Update()
    {
        // A paused source reports isPlaying false, so without this early return the intro check
        // below would start the loop while paused.
        if (track == null || paused)
            return;

        if (fadingOut)
        {
            // Unscaled time lets the fade run while the game's time scale is zero; at 60 fps each
            // frame lowers the volume by about 0.0083.
            audioSource.volume = Mathf.MoveTowards(audioSource.volume, 0f, Time.unscaledDeltaTime / fadeOutTime);
            if (audioSource.volume <= 0f)
                Stop();
        }
        else if (introPlaying && !audioSource.isPlaying)
        {
            // Once the intro ends, the loop starts from zero with the current layer, which
            // SwitchLayer may have changed during the intro.
            PlayLayer(0f);
        }
    }

    #endregion

    #region Public methods

    public static void PlayMusic(int id)
    {
        // Whatever the lookup returns goes to the MusicInfo overload, where null stops the music.
        PlayMusic(Game.Sounds.GetMusicInfo(id));
    }

    // Intro first (if any), then the first layer looped
    public static void PlayMusic(MusicInfo info)
    {
        if (info == null)
        {
            StopMusic();
            return;
        }

        MusicPlayer player = Instance;
        // This clears the previous track and any checkpoint coroutine or fade, and restores the
        // volume to 1 before the new clip is set.
        player.Stop();
        player.track = info;
        // Each new track starts on the main layer, whatever layer was chosen before.
        player.layer = MusicLayer.main;

        if (info.HasIntro)
        {
            player.introPlaying = true;
            player.audioSource.clip = info.clipIntro;
            // Without looping, isPlaying turns false at the end of the intro, which is how Update
            // notices the handover.
            player.audioSource.loop = false;
            player.audioSource.Play();
        }
        else
        {
            player.PlayLayer(0f);
        }
    }

    public static void StopMusic()
    {
        if (instance != null)
            instance.Stop();
    }

    public static void Pause()
    {
        // Without a track there is nothing to pause, so paused stays false and a later Resume does
        // nothing.
        if (instance == null || instance.track == null)
            return;

        instance.paused = true;
        instance.audioSource.Pause();
    }

    public static void Resume()
    {
        if (instance == null || !instance.paused)
            return;

        instance.paused = false;
        instance.audioSource.UnPause();
    }

    public static void FadeOut()
    {
        // This only marks the fade; Update lowers the volume, and Pause freezes the fade where it
        // is.
        if (instance != null && instance.track != null)
            instance.fadingOut = true;
    }

    // Tracks with checkpoints change layer at the next checkpoint, the others at once
    public static void SwitchLayer(MusicLayer newLayer)
    {
        // The layer is stored even with no track playing, but PlayMusic resets it to main.
        if (instance == null || instance.layer == newLayer)
            return;

        instance.layer = newLayer;

        // During the intro the loop simply starts with the new layer
        if (instance.track == null || instance.introPlaying || instance.fadingOut)
            return;

        // Only one checkpoint switch may adjust the volume at a time.
        instance.StopAllCoroutines();

        if (instance.track.HasCheckpoints)
            instance.StartCoroutine(instance.SwitchAtCheckpoint());
        else
            instance.PlayLayer(instance.audioSource.time);
    }

    public static float CurrentTrackTime()
    {
        // With no track, the reported time is 0.
        return instance != null && instance.track != null ? instance.audioSource.time : 0f;
    }

    // Restores a saved position in the looping part (skips the intro)
    public static void SetCurrentTrackTime(float time)
    {
        if (instance == null || instance.track == null)
            return;

        // During the intro, a positive time skips straight to the loop at that position; zero or
        // less is applied to the intro clip itself.
        if (instance.introPlaying && time > 0f)
            instance.PlayLayer(time);
        else
            instance.audioSource.time = time;
    }

    #endregion

    #region Private methods

    void Stop()
    {
        // This ends a pending checkpoint switch, whose fades would otherwise keep changing the
        // volume.
        StopAllCoroutines();
        audioSource.Stop();
        // Fade-outs and checkpoint fades leave the volume lowered, so it is reset for the next
        // track.
        audioSource.volume = 1f;
        track = null;
        introPlaying = false;
        paused = false;
        fadingOut = false;
    }

    void PlayLayer(float time)
    {
        introPlaying = false;
        audioSource.clip = track.Layer((int)layer);
        audioSource.loop = true;
        audioSource.Play();
        // The position is set after Play, on the clip just assigned.
        audioSource.time = time;
    }

    // Fades out before the next checkpoint, changes layer on it, fades in after it
    IEnumerator SwitchAtCheckpoint()
    {
        // The first checkpoint is the fallback when none lies ahead. With checkpoints at 10 s and
        // 30 s and the time at 35 s, the target is 10 s, reached once the loop wraps.
        MusicInfo.Checkpoint checkpoint = track.checkpoints[0];
        foreach (MusicInfo.Checkpoint c in track.checkpoints)
        {
            if (c.time > audioSource.time)
            {
                checkpoint = c;
                break;
            }
        }

        // This waits only for a target behind the current time, until the loop wraps to a time
        // before it.
        while (audioSource.time > checkpoint.time)
            yield return null; // wait for the loop to wrap

        while (audioSource.time < checkpoint.time)
        {
            if (audioSource.time >= checkpoint.FadeOutTime && checkpoint.fadeOutOffset > 0f)
                audioSource.volume = (checkpoint.time - audioSource.time) / checkpoint.fadeOutOffset;
            yield return null;
        }

        // The new layer starts at the old clip's position, right at the checkpoint.
        PlayLayer(audioSource.time);

        while (audioSource.time < checkpoint.FadeInTime)
        {
            // The volume rises linearly toward FadeInTime: with FadeInTime 32 s and fadeInOffset
            // 2, the volume is 0.5 at 31 s.
            audioSource.volume = 1f - (checkpoint.FadeInTime - audioSource.time) / checkpoint.fadeInOffset;
            yield return null;
        }

        // Full volume is set here even if the position was already past FadeInTime and the loop
        // above never ran.
        audioSource.volume = 1f;
    }

    #endregion
}
