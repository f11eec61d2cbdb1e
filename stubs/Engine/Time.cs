// Stand-in for Unity's UnityEngine (Time), written for this project from its callers.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        internal static float deltaTimeValue, unscaledDeltaTimeValue, timeValue, fixedTimeValue;
        internal static int frameCountValue;
        internal static double realTimeOffset;
        static Stopwatch clock = Stopwatch.StartNew();

        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;

        /// <summary>Inside FixedUpdate this is fixedDeltaTime, as in Unity.</summary>
        public static float deltaTime { get { return Host.inFixedStep ? fixedDeltaTime : deltaTimeValue; } }
        public static float unscaledDeltaTime { get { return unscaledDeltaTimeValue; } }
        /// <summary>Inside FixedUpdate this is fixedTime, as in Unity.</summary>
        public static float time { get { return Host.inFixedStep ? fixedTimeValue : timeValue; } }
        public static int frameCount { get { return frameCountValue; } }
        public static float realtimeSinceStartup { get { return (float)(clock.Elapsed.TotalSeconds + realTimeOffset); } }

        internal static void ResetAll()
        {
            deltaTimeValue = unscaledDeltaTimeValue = timeValue = fixedTimeValue = 0f;
            frameCountValue = 0;
            realTimeOffset = 0;
            clock = Stopwatch.StartNew();
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 0.3333333f;
            timeScale = 1f;
        }
    }
}
