// Stand-in for UnityEngine.Time (engine library; not rebuilt): each frame the host hands in the real time since the last
// frame; multiplied by the host's speed factor (EngineHost.Speed) and capped at maximumDeltaTime (so no frame steps the
// game further than that, whatever the speed), it gives unscaledDeltaTime; deltaTime is that times timeScale. time, unscaledTime and realtimeSinceStartup add them up.
using System;

namespace UnityEngine
{
    public static class Time
    {
        static float s_TimeScale = 1f;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        internal static void Advance(float realSeconds)
        {
            if (realSeconds < 0f) realSeconds = 0f;
            unscaledDeltaTime = Math.Min(realSeconds * EngineHost.Speed, maximumDeltaTime);
            deltaTime = unscaledDeltaTime * s_TimeScale;
            time += deltaTime;
            unscaledTime += unscaledDeltaTime;
            realtimeSinceStartup += unscaledDeltaTime;
            frameCount++;
        }
    }
}
