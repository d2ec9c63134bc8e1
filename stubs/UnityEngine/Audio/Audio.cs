// Stand-in for UnityEngine (AudioModule) and UnityEngine.Audio: clips with a length, sources that play by the clock (nothing is heard), a mixer that holds its floats.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public class AudioClip : Object
    {
        int sampleCount = 44100, freq = 44100, channelCount = 1;
        public int samples => sampleCount;
        public int frequency => freq;
        public int channels => channelCount;
        public float length => freq > 0 ? (float)sampleCount / freq : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, sampleCount = lengthSamples, channelCount = channels, freq = frequency };
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public bool ignoreListenerPause;
        public float spatialBlend;
        public float panStereo;
        public int priority = 128;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public AudioRolloffMode rolloffMode;
        public AudioMixerGroup outputAudioMixerGroup;

        // Playback runs on the unscaled clock: `started` is when position 0 was (or will be) reached.
        bool playing, paused;
        float started, pausedAt, oneShotsEnd = float.NegativeInfinity;

        static float Now => Time.unscaledTime;
        float Rate => Mathf.Max(Mathf.Abs(pitch), 0.0001f);

        void Awake()
        {
            if (playOnAwake && clip != null && enabled && gameObject.activeInHierarchy) Play();
        }

        public bool isPlaying
        {
            get
            {
                if (paused) return false;
                if (Now < oneShotsEnd) return true;
                if (!playing) return false;
                if (!loop && clip != null && (Now - started) * Rate >= clip.length) playing = false;
                return playing && (clip != null);
            }
        }

        public float time
        {
            get
            {
                if (clip == null || !playing) return 0f;
                float t = ((paused ? pausedAt : Now) - started) * Rate;
                if (t < 0f) return 0f;
                return loop && clip.length > 0f ? t % clip.length : Mathf.Min(t, clip.length);
            }
            set { started = (paused ? pausedAt : Now) - value / Rate; }
        }

        public void Play() { playing = true; paused = false; started = Now; }
        public void PlayDelayed(float delay) { playing = true; paused = false; started = Now + delay; }
        public void Stop() { playing = false; paused = false; oneShotsEnd = float.NegativeInfinity; }
        public void Pause() { if (!paused) { paused = true; pausedAt = Now; } }
        public void UnPause() { if (paused) { paused = false; started += Now - pausedAt; } }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        /// <summary>
        /// volumeScale is ignored in this stub, while Unity scales the one-shot's volume by it;
        /// here the call only pushes oneShotsEnd out to when this clip, played at the current
        /// pitch, would end.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            oneShotsEnd = Mathf.Max(oneShotsEnd, Now + clip.length / Rate);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip; source.volume = volume; source.spatialBlend = 1f;
            source.Play();
            Destroy(go, clip.length);
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        /// <summary>
        /// Any name is accepted and true returned in this stub, while Unity returns false when the
        /// mixer exposes no parameter of that name; GetFloat here likewise knows only values set
        /// through this stub.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }
}
