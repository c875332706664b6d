// Stand-in for Unity's Time, advanced by the engine stand-in's frame loop.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float timeScale = 1f;
        public static int frameCount { get; private set; }
        /// <summary>Unscaled seconds since the start, as the frame loop has counted them.</summary>
        public static float realtimeSinceStartup { get; private set; }

        internal static void Advance(float realDelta)
        {
            deltaTime = realDelta * timeScale;
            time += deltaTime;
            realtimeSinceStartup += realDelta;
            frameCount++;
        }

        internal static void Reset()
        {
            time = deltaTime = realtimeSinceStartup = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
