// Stand-in for the Vectrosity line-drawing plug-in: VectorLine, the static Vector class, LineType and Joins.
// Written from how src/ calls them (EdgeLineRenderer, PlayerController). A line keeps its points, colour,
// material and width; its vectorObject is a game object whose mesh DrawLine3D fills with one quad per
// segment, lineWidth pixels wide as seen from the 3D camera. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public enum LineType { Continuous, Discrete }

public enum Joins { Fill, Weld, None }

public class VectorLine
{
    /// <summary>Whether new lines get their vectorObject.</summary>
    public static bool createObject = true;

    public string name;
    public Vector3[] points3;
    public Color color = Color.white;
    public Material material;
    public float lineWidth;
    public LineType lineType;
    public Joins joins;
    public float textureScale;
    public GameObject vectorObject;

    public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType, Joins joins)
        : this(name, points, Color.white, material, width, lineType, joins) { }

    public VectorLine(string name, Vector3[] points, Color color, Material material, float width, LineType lineType, Joins joins)
    {
        this.name = name;
        points3 = points ?? new Vector3[0];
        this.color = color;
        this.material = material;
        lineWidth = width;
        this.lineType = lineType;
        this.joins = joins;
        if (createObject)
        {
            vectorObject = new GameObject("Vector " + name, typeof(MeshFilter), typeof(MeshRenderer));
            vectorObject.GetComponent<MeshFilter>().sharedMesh = new Mesh { name = name };
            vectorObject.renderer.sharedMaterial = material;
        }
    }
}

public static class Vector
{
    static Camera cam3D;

    public static void SetCamera3D() { SetCamera3D(Camera.main); }
    public static void SetCamera3D(Camera camera) { cam3D = camera; }

    /// <summary>Builds the line's mesh: a quad for each segment (each pair of points for a discrete line).</summary>
    public static void DrawLine3D(VectorLine line)
    {
        if (line == null) return;
        if (line.vectorObject == null) return;
        Camera cam = cam3D != null ? cam3D : Camera.main;
        Transform t = line.vectorObject.transform;
        var vertices = new List<Vector3>();
        var uvs = new List<Vector2>();
        var triangles = new List<int>();
        Vector3[] p = line.points3;
        int step = line.lineType == LineType.Discrete ? 2 : 1;
        float along = 0f;
        for (int i = 0; i + 1 < p.Length; i += step)
        {
            Vector3 a = t.TransformPoint(p[i]), b = t.TransformPoint(p[i + 1]);
            Vector3 view = cam != null ? cam.transform.forward : Vector3.forward;
            Vector3 side = Vector3.Cross(b - a, view).normalized;
            float half = line.lineWidth * 0.5f * SpriteRoot.WorldUnitsPerPixel(cam, (a + b) * 0.5f);
            int v = vertices.Count;
            vertices.Add(t.InverseTransformPoint(a + side * half));
            vertices.Add(t.InverseTransformPoint(a - side * half));
            vertices.Add(t.InverseTransformPoint(b + side * half));
            vertices.Add(t.InverseTransformPoint(b - side * half));
            float length = Vector3.Distance(a, b) * (line.textureScale > 0f ? 1f / (line.textureScale * half * 2f) : 0f);
            uvs.Add(new Vector2(along, 1f)); uvs.Add(new Vector2(along, 0f));
            uvs.Add(new Vector2(along + length, 1f)); uvs.Add(new Vector2(along + length, 0f));
            along += length;
            triangles.AddRange(new[] { v, v + 2, v + 1, v + 2, v + 3, v + 1 });
        }
        Mesh mesh = line.vectorObject.GetComponent<MeshFilter>().mesh;
        mesh.Clear();
        mesh.vertices = vertices.ToArray();
        mesh.uv = uvs.ToArray();
        var colors = new Color[vertices.Count];
        for (int i = 0; i < colors.Length; i++) colors[i] = line.color;
        mesh.colors = colors;
        mesh.triangles = triangles.ToArray();
        mesh.RecalculateBounds();
    }

    /// <summary>Destroys the line's object and sets the reference to null.</summary>
    public static void DestroyLine(ref VectorLine line)
    {
        if (line != null && line.vectorObject != null) Object.Destroy(line.vectorObject);
        line = null;
    }

    /// <summary>The texture repeats every textureScale line widths along the line, from the next DrawLine3D on.</summary>
    public static void SetTextureScale(VectorLine line, float textureScale)
    {
        if (line != null) line.textureScale = textureScale;
    }
}
