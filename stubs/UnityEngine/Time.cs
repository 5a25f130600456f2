// Unity engine stand-in: Time. Game time advances by a fixed step per frame, so runs are repeatable.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch s_Real = Stopwatch.StartNew();
        private static float s_Time;
        private static float s_UnscaledTime;
        private static bool s_Started;

        /// <summary>The fixed length of one frame (the host may change it).</summary>
        public static float frameStep = 0.02f;

        public static float timeScale { get; set; } = 1f;

        /// <summary>
        /// A fixed step, unlike Unity, where the value follows the real length of the last frame;
        /// smoothDeltaTime is not smoothed either.
        /// </summary>
        public static float deltaTime => frameStep * timeScale;

        public static float unscaledDeltaTime => frameStep;

        public static float smoothDeltaTime => deltaTime;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float fixedUnscaledDeltaTime => fixedDeltaTime;

        public static float time => s_Time;

        public static float unscaledTime => s_UnscaledTime;

        /// <summary>
        /// Never reset by a scene load here, unlike Unity.
        /// </summary>
        public static float timeSinceLevelLoad => s_Time;

        public static float fixedTime => s_Time;

        public static int frameCount { get; private set; }

        public static float realtimeSinceStartup => (float)s_Real.Elapsed.TotalSeconds;

        public static double realtimeSinceStartupAsDouble => s_Real.Elapsed.TotalSeconds;

        internal static void BeginFrame()
        {
            if (s_Started)
            {
                s_Time += deltaTime;
                s_UnscaledTime += unscaledDeltaTime;
            }
            s_Started = true;
            frameCount++;
        }
    }
}
