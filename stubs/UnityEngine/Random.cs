// Stand-in for Unity's Random: only the members the game calls.
namespace UnityEngine
{
    // One global generator, like Unity's; setting seed restarts it.
    public static class Random
    {
        static int s_Seed = System.Environment.TickCount;
        static System.Random s_Random = new System.Random(s_Seed);

        public static int seed
        {
            get => s_Seed;
            set { s_Seed = value; s_Random = new System.Random(value); }
        }

        // 0..1, both ends included.
        public static float value => (float)s_Random.NextDouble();

        public static float Range(float min, float max) => min + (max - min) * value;

        // max is excluded; if min > max the result lies in (max, min].
        public static int Range(int min, int max) =>
            min < max ? s_Random.Next(min, max) : min > max ? min - s_Random.Next(min - max) : min;
    }
}
