// Stand-in for the EZ GUI plug-in's sprites: SpriteRoot (the base of every EZ GUI element here), AutoSprite
// and SpriteText. Written from how src/ calls them. Each keeps its size, colour, text and hidden state and
// builds a plain quad mesh (one quad per character for text) so that code reading the mesh finds vertices;
// nothing is drawn.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class SpriteRoot : MonoBehaviour
{
    /// <summary>Size in local units, centred on the object (EZ GUI's MIDDLE_CENTER anchor).</summary>
    public float width = 1f;
    public float height = 1f;
    public Color color = Color.white;
    public Camera renderCamera;
    [SerializeField] bool m_hidden;

    protected virtual void Awake()
    {
        MeshFilter mf = GetComponent<MeshFilter>();
        if (mf != null) mf.sharedMesh = new Mesh { name = name + " mesh" };
        Renderer r = GetComponent<Renderer>();
        if (r != null && r.sharedMaterial == null) r.sharedMaterial = new Material(Shader.Find("Sprite"));
        if (r != null && m_hidden) r.enabled = false;
        UpdateMesh();
    }

    /// <summary>The element's text, for the controls and SpriteText; null for a plain sprite.</summary>
    public virtual string Text { get { return null; } set { } }

    public virtual void Hide(bool tf)
    {
        m_hidden = tf;
        Renderer r = GetComponent<Renderer>();
        if (r != null) r.enabled = !tf;
    }

    public bool IsHidden() { return m_hidden; }

    /// <summary>On screen: active in the hierarchy, not hidden and its renderer on.</summary>
    public bool IsShown
    {
        get
        {
            if (this == null || !gameObject.activeInHierarchy || m_hidden) return false;
            Renderer r = GetComponent<Renderer>();
            return r == null || r.enabled;
        }
    }

    public virtual void SetColor(Color c) { color = c; UpdateMesh(); }

    public virtual void Setup(float w, float h) { width = w; height = h; UpdateMesh(); }

    public Camera RenderCameraOrMain { get { return renderCamera != null ? renderCamera : Camera.main; } }

    /// <summary>The element's rectangle in screen pixels through its camera; false when there is no camera
    /// or the element is behind it.</summary>
    public bool GetScreenRect(out Rect rect)
    {
        rect = new Rect();
        Camera cam = RenderCameraOrMain;
        if (cam == null) return false;
        float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
        for (int i = 0; i < 4; i++)
        {
            Vector3 corner = new Vector3((i % 2 == 0 ? -0.5f : 0.5f) * width, (i < 2 ? -0.5f : 0.5f) * height, 0f);
            Vector3 p = cam.WorldToScreenPoint(transform.TransformPoint(corner));
            if (p.z <= 0f) return false;
            xMin = Mathf.Min(xMin, p.x); xMax = Mathf.Max(xMax, p.x);
            yMin = Mathf.Min(yMin, p.y); yMax = Mathf.Max(yMax, p.y);
        }
        rect = new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
        return true;
    }

    /// <summary>World units covered by one screen pixel at this object's distance from the camera.</summary>
    public static float WorldUnitsPerPixel(Camera cam, Vector3 position)
    {
        if (cam == null || cam.pixelHeight == 0) return 1f;
        if (cam.orthographic) return 2f * cam.orthographicSize / cam.pixelHeight;
        float distance = Mathf.Abs(cam.transform.InverseTransformPoint(position).z);
        return 2f * distance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) / cam.pixelHeight;
    }

    /// <summary>The quads of the mesh, in local units.</summary>
    protected virtual IEnumerable<Rect> Quads()
    {
        yield return new Rect(-width * 0.5f, -height * 0.5f, width, height);
    }

    protected void UpdateMesh()
    {
        MeshFilter mf = GetComponent<MeshFilter>();
        if (mf == null || mf.sharedMesh == null) return;
        var vertices = new List<Vector3>();
        var uvs = new List<Vector2>();
        var triangles = new List<int>();
        foreach (Rect q in Quads())
        {
            int b = vertices.Count;
            vertices.Add(new Vector3(q.x, q.y + q.height, 0f)); uvs.Add(new Vector2(0f, 1f));
            vertices.Add(new Vector3(q.x, q.y, 0f)); uvs.Add(new Vector2(0f, 0f));
            vertices.Add(new Vector3(q.x + q.width, q.y, 0f)); uvs.Add(new Vector2(1f, 0f));
            vertices.Add(new Vector3(q.x + q.width, q.y + q.height, 0f)); uvs.Add(new Vector2(1f, 1f));
            triangles.AddRange(new[] { b, b + 3, b + 1, b + 3, b + 2, b + 1 });
        }
        Mesh mesh = mf.sharedMesh;
        mesh.Clear();
        mesh.vertices = vertices.ToArray();
        mesh.uv = uvs.ToArray();
        var colors = new Color[vertices.Count];
        for (int i = 0; i < colors.Length; i++) colors[i] = color;
        mesh.colors = colors;
        mesh.triangles = triangles.ToArray();
        mesh.RecalculateBounds();
    }
}

/// <summary>Stand-in for EZ GUI's AutoSprite: a plain sprite; Setup sets its size.</summary>
public class AutoSprite : SpriteRoot { }

/// <summary>Stand-in for EZ GUI's SpriteText: a text label. Characters are characterSize high and half as
/// wide; EZ GUI colour tags such as [#ff0000] take no room.</summary>
public class SpriteText : SpriteRoot
{
    public float characterSize = 20f;
    [SerializeField] string text = "";

    static readonly Regex colorTag = new Regex(@"\[#[0-9a-fA-F]{6,8}\]");

    protected override void Awake()
    {
        base.Awake();
        UpdateSize();
    }

    public override string Text
    {
        get { return text; }
        set { text = value ?? ""; UpdateSize(); }
    }

    /// <summary>The text's colour (the same as the field color).</summary>
    public Color Color { get { return color; } set { SetColor(value); } }

    string[] Lines { get { return text.Length == 0 ? new string[0] : colorTag.Replace(text, "").Split('\n'); } }

    /// <summary>The text's width and height in screen pixels through its camera (world units when there is none).</summary>
    public Vector2 PixelSize
    {
        get
        {
            float perPixel = WorldUnitsPerPixel(RenderCameraOrMain, transform.position);
            Vector3 scale = transform.lossyScale;
            return new Vector2(width * Mathf.Abs(scale.x) / perPixel, height * Mathf.Abs(scale.y) / perPixel);
        }
    }

    void UpdateSize()
    {
        int longest = 0;
        string[] lines = Lines;
        foreach (string line in lines) longest = Mathf.Max(longest, line.Length);
        width = longest * characterSize * 0.5f;
        height = lines.Length * characterSize;
        UpdateMesh();
    }

    protected override IEnumerable<Rect> Quads()
    {
        string[] lines = Lines;
        float cw = characterSize * 0.5f;
        for (int l = 0; l < lines.Length; l++)
            for (int c = 0; c < lines[l].Length; c++)
                if (!char.IsWhiteSpace(lines[l][c]))
                    yield return new Rect(-width * 0.5f + c * cw, height * 0.5f - (l + 1) * characterSize, cw, characterSize);
    }

    public override string ToString() { return name + " (SpriteText \"" + text + "\")"; }
}
