// Stand-in for the engine's Time: frame time advanced by EngineHost.Step, real time from a clock.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static double s_RealOffset, s_LastFrameReal;
        static float s_Time, s_DeltaTime, s_UnscaledTime, s_UnscaledDeltaTime, s_FixedTime, s_LevelLoadTime, s_SmoothDelta;
        static float s_TimeScale = 1f;
        static int s_FrameCount;
        internal static bool s_InFixedStep;

        public static float time => s_InFixedStep ? s_FixedTime : s_Time;
        public static float deltaTime => s_InFixedStep ? fixedDeltaTime : s_DeltaTime;
        public static float unscaledTime => s_UnscaledTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static float smoothDeltaTime => s_SmoothDelta;
        public static float fixedTime => s_FixedTime;
        /// <summary>
        /// Returns the scaled fixed clock, so it drifts from real fixed time whenever timeScale is
        /// not 1, unlike Unity, where fixedUnscaledTime ignores timeScale.
        /// </summary>
        public static float fixedUnscaledTime => s_FixedTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float timeSinceLevelLoad => s_Time - s_LevelLoadTime;
        public static int frameCount => s_FrameCount;
        public static int renderedFrameCount => s_FrameCount;
        /// <summary>
        /// Stored but never read by BeginFrame, so frame time still advances by the stepped dt,
        /// unlike Unity, where a nonzero captureFramerate makes each frame advance by a fixed
        /// 1/captureFramerate.
        /// </summary>
        public static int captureFramerate { get; set; }
        public static float timeScale
        {
            get => s_TimeScale;
            set => s_TimeScale = value < 0f ? 0f : value;
        }

        // Real time, never slower than the stepped frames: busy-waits see it move, stepped tests do not wait.
        public static float realtimeSinceStartup => (float)(s_Clock.Elapsed.TotalSeconds + s_RealOffset);

        internal static void BeginFrame(float dt)
        {
            double now = s_Clock.Elapsed.TotalSeconds + s_RealOffset;
            double target = s_LastFrameReal + dt;
            if (now < target) s_RealOffset += target - now;
            s_LastFrameReal = s_Clock.Elapsed.TotalSeconds + s_RealOffset;

            s_FrameCount++;
            s_UnscaledDeltaTime = dt;
            s_UnscaledTime += dt;
            s_DeltaTime = System.Math.Min(dt, maximumDeltaTime) * s_TimeScale;
            s_Time += s_DeltaTime;
            s_SmoothDelta = s_SmoothDelta == 0f ? s_DeltaTime : s_SmoothDelta * 0.8f + s_DeltaTime * 0.2f;
        }

        // Runs the fixed steps that fit in the time reached by the frame.
        internal static void RunFixedSteps(System.Action step)
        {
            int guard = 0;
            while (s_FixedTime + fixedDeltaTime <= s_Time && guard++ < 20)
            {
                s_FixedTime += fixedDeltaTime;
                s_InFixedStep = true;
                try { step(); }
                finally { s_InFixedStep = false; }
            }
            if (guard >= 20) s_FixedTime = s_Time;
        }

        internal static void LevelLoaded() { s_LevelLoadTime = s_Time; }

        internal static void Reset()
        {
            s_Time = s_DeltaTime = s_UnscaledTime = s_UnscaledDeltaTime = s_FixedTime = s_LevelLoadTime = s_SmoothDelta = 0f;
            s_TimeScale = 1f;
            s_FrameCount = 0;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 1f / 3f;
            captureFramerate = 0;
            s_InFixedStep = false;
        }
    }
}
