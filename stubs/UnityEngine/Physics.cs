// Stand-in for Unity's colliders and Physics.Raycast: rays are cast against the enabled colliders in the scene;
// a collider that moves into a trigger calls OnTriggerEnter.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class LayerMask
    {
        static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Map Inaccurate Collider", "Map Accurate Collider", "Targets", "Buildings", "Props",
            "Building Decos", "Building Roofs", "Building Walls", "Building Roofwalls"
        };

        public static int NameToLayer(string layerName) { return System.Array.IndexOf(names, layerName); }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        /// <summary>The distance along the ray to this collider, or below zero for a miss.</summary>
        internal virtual float Intersect(Ray ray, out Vector3 normal) { normal = Vector3.zero; return -1f; }
        internal virtual bool Contains(Vector3 point) { return false; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        /// <summary>As Unity does on AddComponent: the box fits the bounds of the object's mesh, if it has one.</summary>
        internal void FitMesh()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter == null || filter.sharedMesh == null || filter.sharedMesh.vertices.Length == 0) return;
            var bounds = new Bounds(filter.sharedMesh.vertices[0], Vector3.zero);
            foreach (Vector3 v in filter.sharedMesh.vertices) bounds.Encapsulate(v);
            center = bounds.center;
            size = bounds.size;
        }

        internal override float Intersect(Ray ray, out Vector3 normal)
        {
            // In the box's own space the box is axis aligned.
            Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 d = transform.InverseTransformDirection(ray.direction);
            Vector3 s = transform.lossyScale;
            d = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = 0;
            for (int i = 0; i < 3; i++)
            {
                float half = size[i] * 0.5f;
                if (Mathf.Abs(d[i]) < 1e-9f) { if (o[i] < -half || o[i] > half) { normal = Vector3.zero; return -1f; } continue; }
                float t1 = (-half - o[i]) / d[i], t2 = (half - o[i]) / d[i];
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                if (t1 > tmin) { tmin = t1; axis = i; }
                tmax = Mathf.Min(tmax, t2);
            }
            normal = Vector3.zero;
            if (tmin > tmax || tmax < 0) return -1f;
            Vector3 n = Vector3.zero;
            n[axis] = d[axis] > 0 ? -1f : 1f;
            normal = transform.TransformDirection(n).normalized;
            // A ray that starts inside the box gives a hit at distance zero here, since tl is
            // clamped to 0. Unity's raycasts do not detect a collider that contains the ray's
            // origin.
            float tl = Mathf.Max(tmin, 0f);
            return Vector3.Distance(ray.origin, transform.TransformPoint(o + center + d * tl));
        }

        internal override bool Contains(Vector3 point)
        {
            Vector3 p = transform.InverseTransformPoint(point) - center;
            return Mathf.Abs(p.x) <= size.x / 2 && Mathf.Abs(p.y) <= size.y / 2 && Mathf.Abs(p.z) <= size.z / 2;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }

        internal override float Intersect(Ray ray, out Vector3 normal)
        {
            Vector3 c = transform.TransformPoint(center);
            float r = WorldRadius;
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), q = Vector3.Dot(oc, oc) - r * r;
            float disc = b * b - q;
            normal = Vector3.zero;
            if (disc < 0) return -1f;
            float t = -b - Mathf.Sqrt(disc);
            // From inside the sphere this takes the exit point as a hit, whereas Unity does not
            // report a collider that contains the origin.
            if (t < 0) t = -b + Mathf.Sqrt(disc);
            if (t < 0) return -1f;
            normal = (ray.GetPoint(t) - c).normalized;
            return t;
        }

        internal override bool Contains(Vector3 point) { return Vector3.Distance(point, transform.TransformPoint(center)) <= WorldRadius; }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        internal override float Intersect(Ray ray, out Vector3 normal)
        {
            normal = Vector3.zero;
            if (sharedMesh == null) return -1f;
            float best = -1f;
            Vector3[] v = sharedMesh.vertices;
            int[] tri = sharedMesh.triangles;
            Matrix4x4 m = transform.localToWorldMatrix;
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                Vector3 a = m.MultiplyPoint3x4(v[tri[i]]), b = m.MultiplyPoint3x4(v[tri[i + 1]]), c = m.MultiplyPoint3x4(v[tri[i + 2]]);
                float t = IntersectTriangle(ray, a, b, c);
                // Triangles facing away from the ray count as hits here, while Unity's mesh
                // collider raycasts skip back faces by default.
                if (t >= 0 && (best < 0 || t < best)) { best = t; normal = Vector3.Cross(b - a, c - a).normalized; }
            }
            return best;
        }

        /// <summary>Möller–Trumbore, both faces.</summary>
        static float IntersectTriangle(Ray ray, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(ray.direction, e2);
            float det = Vector3.Dot(e1, p);
            if (Mathf.Abs(det) < 1e-9f) return -1f;
            float inv = 1f / det;
            Vector3 s = ray.origin - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0 || u > 1) return -1f;
            Vector3 q = Vector3.Cross(s, e1);
            float w = Vector3.Dot(ray.direction, q) * inv;
            if (w < 0 || u + w > 1) return -1f;
            return Vector3.Dot(e2, q) * inv;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
        {
            var ray = new Ray(origin, direction);
            hitInfo = new RaycastHit();
            bool hit = false;
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Component comp in go.components)
                {
                    // Triggers are always skipped here, whereas Unity's raycasts hit triggers by
                    // default.
                    if (!(comp is Collider c) || !c.enabled || c.isTrigger) continue;
                    float t = c.Intersect(ray, out Vector3 normal);
                    if (t < 0 || t > distance || (hit && t >= hitInfo.distance)) continue;
                    hit = true;
                    hitInfo = new RaycastHit { point = ray.GetPoint(t), normal = normal, distance = t, collider = c };
                }
            }
            return hit;
        }

        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>Sends OnTriggerEnter to both sides when a collider's position comes inside a trigger.</summary>
        internal static void UpdateTriggers()
        {
            var colliders = new List<Collider>();
            foreach (GameObject go in Engine.SceneObjects())
                if (go.activeInHierarchy)
                    foreach (Component comp in go.components)
                        if (comp is Collider c && c.enabled) colliders.Add(c);
            var now = new HashSet<(Collider, Collider)>();
            foreach (Collider trigger in colliders)
            {
                if (!trigger.isTrigger) continue;
                foreach (Collider other in colliders)
                {
                    // Only the other collider's pivot is tested against the trigger's shape, and
                    // no Rigidbody is needed. Unity reports overlapping shapes only when one side
                    // has a Rigidbody, and it also reports two triggers meeting, which never
                    // happens here.
                    if (other == trigger || other.isTrigger || !trigger.Contains(other.transform.position)) continue;
                    now.Add((trigger, other));
                    if (touching.Contains((trigger, other))) continue;
                    // Only entry is reported; Unity also sends OnTriggerStay and OnTriggerExit.
                    trigger.gameObject.Message("OnTriggerEnter", other);
                    other.gameObject.Message("OnTriggerEnter", trigger);
                }
            }
            touching.Clear();
            touching.UnionWith(now);
        }
    }
}
