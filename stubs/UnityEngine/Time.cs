// Stand-in for UnityEngine.Time (Unity engine): simulated clock advanced only by EngineLoop.Frame().
namespace UnityEngine
{
    public static partial class Time
    {
        private static double s_time, s_realtime;
        public static float time => (float)s_time;
        public static float deltaTime { get; private set; }
        public static float realtimeSinceStartup => (float)s_realtime;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = dt;
            s_time += dt;
            // Unlike Unity's wall clock, realtime advances by dt.
            s_realtime += dt;
        }
    }
}
