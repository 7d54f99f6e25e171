// Stand-in for UnityEngine.Time (Unity engine): simulated clock advanced only by EngineLoop.Frame().
namespace UnityEngine
{
    public static partial class Time
    {
        private static double s_time, s_realtime;
        public static float time => (float)s_time;
        public static double timeAsDouble => s_time;
        public static float deltaTime { get; private set; }
        public static float unscaledTime => (float)s_time;
        public static float unscaledDeltaTime => deltaTime;
        public static float fixedTime => (float)s_time;
        public static float fixedDeltaTime { get; set; } = 0.05f;
        public static float fixedUnscaledDeltaTime => EngineLoop.DeltaTime;
        public static float smoothDeltaTime => deltaTime;
        public static float timeSinceLevelLoad => (float)s_time;
        public static float realtimeSinceStartup => (float)s_realtime;
        public static double realtimeSinceStartupAsDouble => s_realtime;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = dt * timeScale;
            s_time += dt * timeScale;
            s_realtime += dt;
        }

        internal static void ResetClock()
        {
            s_time = 0; s_realtime = 0; deltaTime = 0; frameCount = 0;
        }
    }
}
