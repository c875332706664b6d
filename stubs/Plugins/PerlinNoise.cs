// Stand-in for the PerlinNoise plug-in class the game used: octave gradient (Perlin-style) noise in one
// and two dimensions, written afresh from how src/PerlinUtil.cs calls it. Each octave doubles the
// frequency and multiplies the amplitude by the persistence. The same seed always gives the same noise.
using System;

public class PerlinNoise
{
    readonly double initFrequency, initAmplitude, persistence;
    readonly int octaves;
    readonly int[] perm = new int[512];

    public PerlinNoise(double initFrequency, double initAmplitude, double persistence, int octaves, int seed = 0)
    {
        this.initFrequency = initFrequency;
        this.initAmplitude = initAmplitude;
        this.persistence = persistence;
        this.octaves = octaves;
        var p = new int[256];
        for (int i = 0; i < 256; i++) p[i] = i;
        var random = new Random(seed);
        for (int i = 255; i > 0; i--) { int j = random.Next(i + 1); (p[i], p[j]) = (p[j], p[i]); }
        for (int i = 0; i < 512; i++) perm[i] = p[i & 255];
    }

    /// <summary>The sum of the octaves at x; each octave lies within plus or minus its amplitude.</summary>
    public double Function(double x)
    {
        double total = 0, frequency = initFrequency, amplitude = initAmplitude;
        for (int o = 0; o < octaves; o++)
        {
            total += Noise1(x * frequency) * amplitude;
            frequency *= 2;
            amplitude *= persistence;
        }
        return total;
    }

    public double Function2D(double x, double y)
    {
        double total = 0, frequency = initFrequency, amplitude = initAmplitude;
        for (int o = 0; o < octaves; o++)
        {
            total += Noise2(x * frequency, y * frequency) * amplitude;
            frequency *= 2;
            amplitude *= persistence;
        }
        return total;
    }

    static double Fade(double t) { return t * t * t * (t * (t * 6 - 15) + 10); }
    static double Lerp(double a, double b, double t) { return a + (b - a) * t; }

    /// <summary>A gradient in [-1, 1] for each integer point; noise in [-1, 1], zero at the integers.</summary>
    double Noise1(double x)
    {
        double fx = Math.Floor(x);
        int i = (int)((long)fx & 255);
        double t = x - fx;
        double g0 = perm[i] / 127.5 - 1, g1 = perm[i + 1] / 127.5 - 1;
        return 2 * Lerp(g0 * t, g1 * (t - 1), Fade(t));
    }

    static double Grad2(int hash, double x, double y)
    {
        switch (hash & 7)
        {
            case 0: return x + y;
            case 1: return -x + y;
            case 2: return x - y;
            case 3: return -x - y;
            case 4: return x;
            case 5: return -x;
            case 6: return y;
            default: return -y;
        }
    }

    /// <summary>Classic 2D gradient noise, roughly in [-1, 1].</summary>
    double Noise2(double x, double y)
    {
        double fx = Math.Floor(x), fy = Math.Floor(y);
        int xi = (int)((long)fx & 255), yi = (int)((long)fy & 255);
        double tx = x - fx, ty = y - fy;
        int aa = perm[perm[xi] + yi], ab = perm[perm[xi] + yi + 1];
        int ba = perm[perm[xi + 1] + yi], bb = perm[perm[xi + 1] + yi + 1];
        double u = Fade(tx), v = Fade(ty);
        double bottom = Lerp(Grad2(aa, tx, ty), Grad2(ba, tx - 1, ty), u);
        double top = Lerp(Grad2(ab, tx, ty - 1), Grad2(bb, tx - 1, ty - 1), u);
        return Lerp(bottom, top, v);
    }
}
