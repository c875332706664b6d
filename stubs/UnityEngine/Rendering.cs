// Stand-ins for Unity's meshes, materials, textures, renderers, lights and particles: plain objects that keep
// their state and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        /// <summary>
        /// These arrays are the mesh's own storage, so writing to an element of one changes the
        /// mesh. In Unity the vertices getter returns a copy, so the same write would leave the
        /// mesh untouched.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector4[] tangents = new Vector4[0];
        public Vector2[] uv = new Vector2[0];
        public Vector2[] uv2 = new Vector2[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];
        public Bounds bounds;

        public int vertexCount { get { return vertices.Length; } }
        /// <summary>
        /// The submesh index is ignored and every triangle comes back; Unity returns only that
        /// submesh's indices.
        /// </summary>
        public int[] GetTriangles(int submesh) { return triangles; }

        public void Clear()
        {
            vertices = new Vector3[0]; normals = new Vector3[0]; tangents = new Vector4[0];
            uv = new Vector2[0]; uv2 = new Vector2[0]; colors = new Color[0]; triangles = new int[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = vertices[triangles[i]], b = vertices[triangles[i + 1]], c = vertices[triangles[i + 2]];
                Vector3 face = Vector3.Cross(b - a, c - a);
                n[triangles[i]] += face; n[triangles[i + 1]] += face; n[triangles[i + 2]] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }

        /// <summary>
        /// Does nothing here; in Unity this may reorder the vertex and index data.
        /// </summary>
        public void Optimize() { }

        protected override Object CloneObject(Dictionary<Object, Object> map)
        {
            var m = (Mesh)base.CloneObject(map);
            m.vertices = (Vector3[])vertices.Clone(); m.normals = (Vector3[])normals.Clone(); m.tangents = (Vector4[])tangents.Clone();
            m.uv = (Vector2[])uv.Clone(); m.uv2 = (Vector2[])uv2.Clone(); m.colors = (Color[])colors.Clone(); m.triangles = (int[])triangles.Clone();
            return m;
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, float> globals = new Dictionary<string, float>();
        public static int globalMaximumLOD = int.MaxValue;
        /// <summary>
        /// This always makes a new shader, even for an unknown name, where Unity returns null.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static void SetGlobalFloat(string propertyName, float value) { globals[propertyName] = value; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Shader shader;
        public int renderQueue = 2000;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; name = source.name; properties = new Dictionary<string, object>(source.properties); }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

        T Get<T>(string key, T fallback) { return properties.TryGetValue(key, out object v) ? (T)v : fallback; }
        public Color GetColor(string name) { return Get(name, Color.white); }
        public void SetColor(string name, Color value) { properties[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        public void SetFloat(string name, float value) { properties[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
        public void SetMatrix(string name, Matrix4x4 value) { properties[name] = value; }
        public Vector2 GetTextureOffset(string name) { return Get(name + "_ST_offset", Vector2.zero); }
        public void SetTextureOffset(string name, Vector2 value) { properties[name + "_ST_offset"] = value; }

        protected override Object CloneObject(Dictionary<Object, Object> map) { return new Material(this); }
    }

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1 }

    public class Texture : Object
    {
        public int width, height;
        public FilterMode filterMode = FilterMode.Bilinear;
        public int anisoLevel = 1;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class RenderTexture : Texture
    {
        public bool isCubemap, useMipMap;
        public RenderTextureFormat format;
        public int depth;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width; this.height = height; this.depth = depth; this.format = format;
        }
        public bool Create() { return true; }
        public void Release() { }
        public void DiscardContents() { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        bool ownMaterial;

        /// <summary>The renderer's own copy of its material, made on first use as Unity does.</summary>
        public Material material
        {
            get
            {
                // The copy keeps the source's name, where Unity names the instance with an "
                // (Instance)" suffix.
                if (!ownMaterial && sharedMaterial != null) { sharedMaterial = new Material(sharedMaterial); ownMaterial = true; }
                return sharedMaterial;
            }
            set { sharedMaterial = value; ownMaterial = true; }
        }

    }

    public class MeshRenderer : Renderer { }

    public static class QualitySettings
    {
        public static int masterTextureLimit;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        bool ownMesh;

        /// <summary>The filter's own copy of its mesh, made on first use as Unity does.</summary>
        public Mesh mesh
        {
            get
            {
                // The copy is named with "(Clone)" through Instantiate, where Unity's instanced
                // mesh gets an " Instance" suffix.
                if (!ownMesh) { sharedMesh = sharedMesh == null ? new Mesh() : (Mesh)Instantiate(sharedMesh); ownMesh = true; }
                return sharedMesh;
            }
            set { sharedMesh = value; ownMesh = true; }
        }
    }

    public enum LightType { Spot, Directional, Point }

    public class Light : Behaviour
    {
        public float intensity = 1f;
        public float range = 10f;
        public Color color = Color.white;
        public LightType type = LightType.Point;
    }

    /// <summary>Plays from its creation (or Play) for its delay and duration, or on while it loops.</summary>
    public class ParticleSystem : Component
    {
        /// <summary>
        /// The system plays from creation even when playOnAwake is false, though Unity would not
        /// start it.
        /// </summary>
        bool playing = true;
        float playedAt = Time.time;
        public float startDelay;
        public Color startColor = Color.white;
        public float duration = 1f;
        public bool loop;
        public bool enableEmission = true;
        public bool playOnAwake = true;

        public bool isPlaying { get { return playing && (loop || Time.time < playedAt + startDelay + duration); } }
        public void Play() { if (!isPlaying) playedAt = Time.time; playing = true; }
        public void Stop() { playing = false; }
        /// <summary>
        /// Pause acts exactly like Stop. A later Play therefore restarts the timing instead of
        /// resuming it as in Unity.
        /// </summary>
        public void Pause() { playing = false; }
        public void Clear() { }
    }
}
