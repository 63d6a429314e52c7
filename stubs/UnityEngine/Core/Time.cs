// Stand-in for Unity's Time, written for this project: simulated time advanced by EngineLoop, one
// frame at a time (EngineLoop.FrameTime seconds of unscaled time per frame).
namespace UnityEngine
{
    /// <summary>Frame time, scaled and unscaled, as advanced by <see cref="EngineLoop"/>.</summary>
    public static class Time
    {
        static float s_Time, s_DeltaTime, s_UnscaledTime, s_UnscaledDeltaTime, s_LevelLoadTime;
        static float s_TimeScale = 1f, s_FixedDeltaTime = 0.02f, s_MaximumDeltaTime = 1f / 3f;
        internal static bool s_InFixedStep;

        /// <summary>Scaled seconds since the start.</summary>
        public static float time { get { return s_Time; } }

        /// <summary>Scaled seconds of this frame (the fixed step inside FixedUpdate).</summary>
        public static float deltaTime { get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; } }

        public static float unscaledTime { get { return s_UnscaledTime; } }
        public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }

        /// <summary>Simulated real time: the unscaled time of the frame loop.</summary>
        public static float realtimeSinceStartup { get { return s_UnscaledTime; } }

        public static float timeSinceLevelLoad { get { return s_Time - s_LevelLoadTime; } }

        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = value; }
        }

        public static float maximumDeltaTime
        {
            get { return s_MaximumDeltaTime; }
            set { s_MaximumDeltaTime = value; }
        }

        /// <summary>Starts a new frame of <paramref name="frameSeconds"/> unscaled seconds.</summary>
        internal static void Advance(float frameSeconds)
        {
            frameCount++;
            float dt = frameSeconds < s_MaximumDeltaTime ? frameSeconds : s_MaximumDeltaTime;
            s_UnscaledDeltaTime = frameSeconds;
            s_UnscaledTime += frameSeconds;
            s_DeltaTime = dt * s_TimeScale;
            s_Time += s_DeltaTime;
        }

        internal static void LevelLoaded() { s_LevelLoadTime = s_Time; }

        internal static void Reset()
        {
            s_Time = s_DeltaTime = s_UnscaledTime = s_UnscaledDeltaTime = s_LevelLoadTime = 0f;
            s_TimeScale = 1f;
            s_FixedDeltaTime = 0.02f;
            s_MaximumDeltaTime = 1f / 3f;
            s_InFixedStep = false;
            frameCount = 0;
        }
    }
}
