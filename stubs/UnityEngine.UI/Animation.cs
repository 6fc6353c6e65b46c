// Stand-in for UnityEngine's Animator, Animation and ParticleSystem (engine library; not rebuilt): no clips or
// state machines exist here, so they hold what they were asked to play (state name, pending triggers, playing flag).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public class Animator : Behaviour
    {
        private readonly HashSet<string> triggers = new HashSet<string>();

        public float speed { get; set; } = 1f;

        /// <summary>Stand-in addition: the state last asked for by Play or CrossFade (null before).</summary>
        public string CurrentState { get; private set; }

        /// <summary>Stand-in addition: the triggers set and not yet consumed (no state machine consumes them here).</summary>
        public IEnumerable<string> PendingTriggers { get { return triggers; } }

        public void SetTrigger(string name) { triggers.Add(name); }

        public void ResetTrigger(string name) { triggers.Remove(name); }

        public void Play(string stateName) { CurrentState = stateName; }

        public void Play(string stateName, int layer, float normalizedTime) { CurrentState = stateName; }

        public void CrossFade(string stateName, float normalizedTransitionDuration) { CurrentState = stateName; }

        /// <summary>Old engine call: stops playback.</summary>
        public void Stop() { CurrentState = null; }
    }

    public sealed class Animation : Behaviour
    {
        public WrapMode wrapMode { get; set; }

        public bool isPlaying { get; private set; }

        /// <summary>Stand-in addition: the clip last played (null for the default clip).</summary>
        public string CurrentClip { get; private set; }

        public bool Play()
        {
            isPlaying = true;
            CurrentClip = null;
            return true;
        }

        public bool Play(string animation)
        {
            isPlaying = true;
            CurrentClip = animation;
            return true;
        }

        public void Stop() { isPlaying = false; }
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        /// <summary>Start rotation of new particles, in radians.</summary>
        public float startRotation { get; set; }

        /// <summary>Particles emitted per second.</summary>
        public float emissionRate { get; set; } = 10f;

        public void Play() { isPlaying = true; }

        public void Stop() { isPlaying = false; }
    }
}
