// Stand-in for UnityEngine (ParticleSystemModule): ParticleSystem play state and a particle count; nothing is simulated or drawn.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public class ParticleSystem : Component
    {
        bool playing, paused;
        int count;

        public bool isPlaying => playing && !paused;
        public bool isPaused => paused;
        public bool isStopped => !playing && !paused;
        public bool isEmitting => playing && !paused;
        public int particleCount => count;

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            playing = true; paused = false;
            if (withChildren) ForChildren(p => p.Play(false));
        }

        public void Stop() => Stop(true);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            playing = false; paused = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) count = 0;
            if (withChildren) ForChildren(p => p.Stop(false, stopBehavior));
        }

        public void Pause(bool withChildren = true)
        {
            if (playing) paused = true;
            if (withChildren) ForChildren(p => p.Pause(false));
        }

        public void Clear(bool withChildren = true)
        {
            count = 0;
            if (withChildren) ForChildren(p => p.Clear(false));
        }

        /// <summary>
        /// Emitting only raises a stored count, which only Clear or a clearing Stop lowers; in
        /// Unity, emitted particles die when their lifetime ends.
        /// </summary>
        public void Emit(int count) => this.count += Math.Max(0, count);

        void ForChildren(Action<ParticleSystem> act)
        {
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) if (p != this) act(p);
        }
    }
}
