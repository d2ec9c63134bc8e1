/*
 * Entry point for sound effects: 2D one-shots on the current GameState's channel sources, 3D
 * one-shots at a world position, and the level's looping ambient sound. GetPool finds or builds an
 * AudioSourcePool together with the SoundPlayer component, whose Update moves the ambient source's
 * volume toward on or off every frame. Positional sounds take a pooled source once the pool has
 * had time to fill; otherwise they use a one-off source that destroys itself. The 2D routes return
 * without playing when no GameState, source or clip is present.
 */
using UnityEngine;

public class SoundPlayer : MonoBehaviour
{
    #region Static members

    public enum SoundChannelType
    {
        /// <summary>
        /// ChannelSource maps these values to a GameState source; general, and any unlisted value,
        /// goes to audioSoundSource.
        /// </summary>
        general = 0,
        ui = 1,
        pickups = 2
    };

    public static SoundBank SoundBank
    {
        get { return Game.Sounds; }
    }

    // False while the level's ambient sound is faded out (passages, teleports)
    public static bool IsAmbient
    {
        // This is the target state, already false while the volume is still fading down.
        get { return ambientOn; }
    }

    /// <summary>
    /// Used when a caller gives no positive maxDistance, and also set on the pool's template
    /// source.
    /// </summary>
    const float defaultMaxDistance = 15f;

    /// <summary>
    /// Seconds for the ambient volume to travel the full range between 0 and 1.
    /// </summary>
    const float ambientFadeTime = 1f;

    static SoundPlayer instance = null;

    static AudioSourcePool pool = null;

    /// <summary>
    /// Pooled sources are taken only in frames after this one. When GetPool builds a pool in frame
    /// f, this is f + 1, so the pool is first used in frame f + 2.
    /// </summary>
    static int poolReadyFrame = 0;

    /// <summary>
    /// Static, so the on/off choice outlives both the SoundPlayer and the GameState.
    /// </summary>
    static bool ambientOn = true;

    #endregion

    #region MonoBehaviour override functions

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    void Update()
    {
        // The ambient source is read every frame because GameState.currentState can change.
        AudioSource source = AmbientSource();
        if (source == null)
            return;

        float target = ambientOn ? 1f : 0f;
        // Unscaled time keeps the ambient fade moving while the time scale is zero; at 60 fps the
        // volume moves 1/60 per frame.
        source.volume = Mathf.MoveTowards(source.volume, target, Time.unscaledDeltaTime / ambientFadeTime);
    }

    #endregion

    #region Public methods

    // 2D sound on a mixer channel of the current game state
    public static void PlaySound(AudioClip clip, float pitch = 1f, float volume = 1f, SoundChannelType channel = SoundChannelType.general)
    {
        // Note the order: this overload takes pitch before volume, and forwards them as volume
        // then pitch.
        PlaySound(ChannelSource(channel), clip, volume, pitch);
    }

    public static void PlaySound(AudioClip clip, SoundChannelType channel, float volume = 1f)
    {
        PlaySound(ChannelSource(channel), clip, volume, 1f);
    }

    public static void PlaySound(AudioSource source, AudioClip clip, float volume = 1f, float pitch = 1f)
    {
        if (source == null || clip == null)
            return;

        // Pitch belongs to the whole source, so it also applies to other one-shots still playing
        // on this channel.
        source.pitch = pitch;
        source.PlayOneShot(clip, volume);
    }

    // One clip picked at random
    public static void PlaySound(AudioSource source, ref AudioClip[] clips, float volume = 1f, float pitch = 1f)
    {
        // RandomClip gives null for a null or empty array, and the call then plays nothing.
        PlaySound(source, RandomClip(clips), volume, pitch);
    }

    // Replaces whatever the source plays, so the sound never overlaps itself
    public static void PlaySoundOnce(AudioSource source, AudioClip clip, float volume = 1f, float pitch = 1f)
    {
        if (source == null || clip == null)
            return;

        // Stopping first replaces a clip that is still playing instead of layering over it.
        source.Stop();
        source.clip = clip;
        source.volume = volume;
        source.pitch = pitch;
        source.Play();
    }

    // 3D one-shot at a position; maxDistance < 0 keeps the default fall-off distance
    public static Transform PlaySoundOnPosition(AudioClip clip, Vector3 position, float volume = 1f, float pitch = 1f, float maxDistance = -1f)
    {
        // The pool fills its sources in its Start
        AudioSourceEntity entity = GetPool() != null && Time.frameCount > poolReadyFrame ? AudioSourcePool.GetAudioSource() : null;
        AudioSource source;

        if (entity != null)
        {
            source = entity.audioSource;
        }
        else
        {
            // Pool not filled yet (or exhausted): a source of its own that goes when done
            source = new GameObject("Sound On Position").AddComponent<AudioSource>();
            // A spatial blend of 1 makes the one-off source fully 3D, like the pool's sources.
            source.spatialBlend = 1f;
            // Lifetime is the clip length divided by the pitch magnitude (at least 0.01), plus 0.1
            // s: a 2 s clip at pitch 0.5 lives 4.1 s, and a null clip 0.1 s.
            Destroy(source.gameObject, clip != null ? clip.length / Mathf.Max(Mathf.Abs(pitch), 0.01f) + 0.1f : 0.1f);
        }

        source.transform.position = position;
        // Zero also counts as no distance: both -1 and 0 give the 15-unit default.
        source.maxDistance = maxDistance > 0f ? maxDistance : defaultMaxDistance;
        source.clip = clip;
        source.pitch = pitch;
        source.volume = volume;
        // Looping is cleared so a reused pooled source plays only once.
        source.loop = false;
        source.Play();

        // The caller can use the transform to move the sound; a one-off source's object is
        // destroyed after its computed lifetime.
        return source.transform;
    }

    public static Transform PlaySoundOnPosition(ref AudioClip[] clips, Vector3 position, float volume = 1f, float pitch = 1f, float maxDistance = -1f)
    {
        return PlaySoundOnPosition(RandomClip(clips), position, volume, pitch, maxDistance);
    }

    // The level's looping ambient sound
    public static void PlayAmbient(AmbientSoundData data)
    {
        AudioSource source = AmbientSource();
        if (source == null)
            return;

        // This ensures the SoundPlayer exists, since its Update performs the ambient fades.
        GetPool();
        if (!SaveGame.Loading) ambientOn = true; // a loaded save keeps its ambient sound off (SaveGame.OnLevelLoaded)
        source.Stop();
        source.clip = data.clip;
        source.loop = true;
        // A new ambient starts at its target volume rather than fading in.
        source.volume = ambientOn ? 1f : 0f;

        // A null clip leaves the ambient source stopped with no clip.
        if (data.clip != null)
            source.Play();
    }

    public static void FadeAmbient(bool on, bool instant = false)
    {
        GetPool();
        // Only the target changes here; Update fades toward it unless instant is set.
        ambientOn = on;

        AudioSource source = AmbientSource();
        if (instant && source != null)
            source.volume = on ? 1f : 0f;
    }

    #endregion

    #region Private methods

    static AudioSource AmbientSource()
    {
        // Without a current GameState there is no ambient source, and callers treat that as
        // nothing to do.
        return GameState.currentState != null ? GameState.currentState.audioAmbientSource : null;
    }

    static AudioSource ChannelSource(SoundChannelType channel)
    {
        GameState state = GameState.currentState;
        if (state == null)
            return null;

        switch (channel)
        {
            case SoundChannelType.ui:       return state.audioUiSource;
            case SoundChannelType.pickups:  return state.audioPickupSource;
            default:                        return state.audioSoundSource;
        }
    }

    static AudioClip RandomClip(AudioClip[] clips)
    {
        if (clips == null || clips.Length == 0)
            return null;

        return clips[Random.Range(0, clips.Length)];
    }

    // Creates the sound player (ambient fades) with the pool of positional sources in the current scene
    static AudioSourcePool GetPool()
    {
        // Unity objects compare equal to null once destroyed, so a pool or player lost with its
        // scene triggers a fresh search.
        if (pool != null && instance != null)
            return pool;

        // A pool already in the scene is reused, and it hosts the SoundPlayer.
        pool = FindObjectOfType<AudioSourcePool>();

        GameObject go = pool != null ? pool.gameObject : new GameObject("[ Sound Player ]");
        instance = go.GetComponent<SoundPlayer>();
        if (instance == null)
            instance = go.AddComponent<SoundPlayer>();

        if (pool == null)
        {
            // The new pool fills its sources in its Start, which has not run yet.
            poolReadyFrame = Time.frameCount + 1;

            GameObject prefab = new GameObject("Audio Source");
            // The template stays inactive, so the template itself never plays.
            prefab.SetActive(false);
            prefab.transform.SetParent(go.transform);

            AudioSource source = prefab.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.spatialBlend = 1f;
            // With linear rolloff the sound fades to silence at maxDistance.
            source.rolloffMode = AudioRolloffMode.Linear;
            source.maxDistance = defaultMaxDistance;
            // PlaySoundOnPosition reads the source of each pooled entity through this link.
            prefab.AddComponent<AudioSourceEntity>().audioSource = source;

            pool = go.AddComponent<AudioSourcePool>();
            // The template is assigned before the pool's Start runs and uses it.
            pool.audioSourcePrefab = prefab;
        }

        return pool;
    }

    #endregion
}
