// Stand-in for UnityEngine.Time: frame timing advanced by the player loop, written for this project's callers.
namespace UnityEngine
{
    public static class Time
    {
        static float s_TimeScale = 1f;

        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float realtimeSinceStartup { get; private set; }

        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get => s_TimeScale;
            set => s_TimeScale = value < 0f ? 0f : value;
        }

        internal static void Advance(float delta)
        {
            frameCount++;
            // Real time here moves only with Advance, so it stays fixed within a frame. Unity
            // reads a running clock.
            realtimeSinceStartup += delta;
            deltaTime = delta * s_TimeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = realtimeSinceStartup = 0f;
            frameCount = 0;
            s_TimeScale = 1f;
        }
    }
}
