/*
 * Holds a 2D point or offset in double precision as a mutable reference type, with addition and
 * subtraction that allocate a new instance each time, and conversions to Unity's float Vector2 or
 * a two-element array.
 */
using UnityEngine;

public class DVector2
{
    public double x;
    public double y;

    public DVector2()
    {
        x = y = 0;
    }

    public DVector2(double x, double y)
    {
        this.x = x;
        this.y = y;
    }

    public Vector2 ToVector2()
    {
        // Each component is cast to float, so precision beyond single precision is lost.
        return new Vector2((float)x, (float)y);
    }

    public double[] ToDoubleArray()
    {
        return new double[2] { x, y };
    }

    public override string ToString()
    {
        return "(" + x + ", " + y + ")";
    }

    public static DVector2 operator +(DVector2 a, DVector2 b)
    {
        return new DVector2(a.x + b.x, a.y + b.y);
    }

    public static DVector2 operator +(DVector2 a, Vector2 b)
    {
        return new DVector2(a.x + b.x, a.y + b.y);
    }

    public static DVector2 operator -(DVector2 a, DVector2 b)
    {
        return new DVector2(a.x - b.x, a.y - b.y);
    }
}
