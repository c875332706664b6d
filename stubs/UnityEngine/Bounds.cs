// Stand-in for Unity's Bounds: only the members the game calls.
namespace UnityEngine
{
    // An axis-aligned box, kept as center and half size like Unity's.
    public struct Bounds
    {
        Vector3 m_Center;
        Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

        public Vector3 center => m_Center;
        public Vector3 size => m_Extents * 2f;
        public Vector3 min => m_Center - m_Extents;
        public Vector3 max => m_Center + m_Extents;

        // Grows the box to include point.
        public void Encapsulate(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            for (int i = 0; i < 3; i++)
            {
                lo[i] = System.MathF.Min(lo[i], point[i]);
                hi[i] = System.MathF.Max(hi[i], point[i]);
            }
            m_Center = (lo + hi) * 0.5f;
            m_Extents = (hi - lo) * 0.5f;
        }

        // Squared distance from point to the box; 0 inside.
        public float SqrDistance(Vector3 point)
        {
            float sum = 0f;
            for (int i = 0; i < 3; i++)
            {
                float d = System.MathF.Abs(point[i] - m_Center[i]) - m_Extents[i];
                if (d > 0f) sum += d * d;
            }
            return sum;
        }
    }
}
