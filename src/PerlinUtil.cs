/*
 * Gives shared access to one PerlinNoise instance. Calls made before Initialize return 0, and each
 * Initialize replaces the instance for all callers.
 */
using UnityEngine;

public static class PerlinUtil
{
    public static PerlinNoise noise = null;

    public static void Initialize(double initFrequency, double initAmplitude, double persistence, int octaves)
    {
        noise = new PerlinNoise(initFrequency, initAmplitude, persistence, octaves);
    }

    public static double Noise(double x)
    {
        if (noise != null) {
            return noise.Function(x);
        }

        return 0.0;
    }

    public static double Noise2d(double x, double y)
    {
        if (noise != null) {
            return noise.Function2D(x, y);
        }

        return 0.0;
    }
}
