using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Helpers shared by the game's scripts: mesh tangents, interpolation, text checks and formatting,
/// and finding objects by name.
/// </summary>
public static class Utils
{
    /// <summary>
    /// Tangents from the triangles' uv directions, as normal-mapped shaders need them.
    /// </summary>
    public static void CalculateMeshTangents(Mesh mesh)
    {
        Vector3[] vertices = mesh.vertices;
        Vector2[] uv = mesh.uv;
        Vector3[] normals = mesh.normals;
        int[] triangles = mesh.triangles;
        Vector3[] tan1 = new Vector3[vertices.Length];
        Vector3[] tan2 = new Vector3[vertices.Length];

        for (int i = 0; i + 2 < triangles.Length && uv.Length == vertices.Length; i += 3)
        {
            int i1 = triangles[i], i2 = triangles[i + 1], i3 = triangles[i + 2];
            Vector3 e1 = vertices[i2] - vertices[i1];
            Vector3 e2 = vertices[i3] - vertices[i1];
            Vector2 d1 = uv[i2] - uv[i1];
            Vector2 d2 = uv[i3] - uv[i1];
            float det = d1.x * d2.y - d2.x * d1.y;
            float r = det == 0f ? 0f : 1f / det;
            Vector3 sdir = (e1 * d2.y - e2 * d1.y) * r;
            Vector3 tdir = (e2 * d1.x - e1 * d2.x) * r;
            tan1[i1] += sdir; tan1[i2] += sdir; tan1[i3] += sdir;
            tan2[i1] += tdir; tan2[i2] += tdir; tan2[i3] += tdir;
        }

        Vector4[] tangents = new Vector4[vertices.Length];
        for (int i = 0; i < vertices.Length; i++)
        {
            Vector3 n = i < normals.Length ? normals[i] : Vector3.up;
            Vector3 t = (tan1[i] - n * Vector3.Dot(n, tan1[i])).normalized;
            float w = Vector3.Dot(Vector3.Cross(n, t), tan2[i]) < 0f ? -1f : 1f;
            tangents[i] = new Vector4(t.x, t.y, t.z, w);
        }
        mesh.tangents = tangents;
    }

    /// <summary>
    /// Whether the target lies in front of the viewer's forward direction.
    /// </summary>
    public static bool IsInFront(Transform viewer, Transform target)
    {
        return Vector3.Dot(viewer.forward, target.position - viewer.position) > 0f;
    }

    /// <summary>
    /// Tints every renderer of the tank with the colour given as red, green and blue.
    /// </summary>
    public static void SetTankColors(GameObject tank, Vector3 color)
    {
        foreach (Renderer r in tank.GetComponentsInChildren<Renderer>(true))
        {
            if (r.sharedMaterial != null)
            {
                r.material.color = new Color(color.x, color.y, color.z, 1f);
            }
        }
    }

    /// <summary>
    /// The first object named <paramref name="name"/> below <paramref name="parent"/>, at any depth.
    /// </summary>
    public static GameObject FindFromChild(GameObject parent, string name)
    {
        foreach (Transform t in parent.GetComponentsInChildren<Transform>(true))
        {
            if (t != parent.transform && t.name == name)
            {
                return t.gameObject;
            }
        }
        return null;
    }

    public static Vector3 LerpVec3(Vector3 from, Vector3 to, float t)
    {
        return from + (to - from) * Mathf.Clamp01(t);
    }

    /// <summary>
    /// Eases in and out: slow at both ends.
    /// </summary>
    public static Vector3 SmoothLerpVec3(Vector3 from, Vector3 to, float t)
    {
        return LerpVec3(from, to, Mathf.SmoothStep(0f, 1f, t));
    }

    public static Quaternion SmoothLerpQuaternion(Quaternion from, Quaternion to, float t)
    {
        return Quaternion.Lerp(from, to, Mathf.SmoothStep(0f, 1f, t));
    }

    /// <summary>
    /// Seconds as two-digit parts joined by ':', e.g. 75 with minutes and seconds gives "01:15".
    /// </summary>
    public static string FormatTime(float time, bool hours, bool minutes, bool seconds)
    {
        int total = Mathf.Max(0, (int)time);
        string text = string.Empty;
        if (hours)
        {
            text += (total / 3600).ToString("00");
        }
        if (minutes)
        {
            text += (text.Length > 0 ? ":" : "") + (hours ? total / 60 % 60 : total / 60).ToString("00");
        }
        if (seconds)
        {
            text += (text.Length > 0 ? ":" : "") + (hours || minutes ? total % 60 : total).ToString("00");
        }
        return text;
    }

    /// <summary>
    /// offset + amplitude * cos(angle in degrees); e.g. (angle, 0.5, 0.5) runs from 0 to 1.
    /// </summary>
    public static float CosineValue(float angle, float offset, float amplitude)
    {
        return offset + amplitude * Mathf.Cos(angle * Mathf.Deg2Rad);
    }

    /// <summary>
    /// Letters, digits and underscores; the length is checked by the caller.
    /// </summary>
    public static bool IsValidPlayerName(string name)
    {
        return Regex.IsMatch(name, "^[A-Za-z0-9_]*$");
    }

    public static bool IsValidEmailAddress(string address)
    {
        return Regex.IsMatch(address, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    }

    public static bool IsStringAlphanumeric(string text)
    {
        return Regex.IsMatch(text, "^[A-Za-z0-9]*$");
    }

    /// <summary>
    /// Opens the page in the browser that the BROWSER setting names; without one, the log says so.
    /// </summary>
    public static void ShowWebView(string title, string url)
    {
        string browser = Environment.GetEnvironmentVariable("BROWSER");
        if (string.IsNullOrEmpty(browser))
        {
            GADebug.Log("No browser is set to show " + title + ": " + url);
            return;
        }
        Process.Start(browser, url);
    }

    /// <summary>
    /// An object by its path of names, "A/B/C": A found in the scene, then B and C below it.
    /// </summary>
    public static GameObject FindGameObjectFromHierarchyString(string hierarchy)
    {
        string[] names = hierarchy.Split('/');
        GameObject root = GameObject.Find(names[0]);
        if (root == null || names.Length == 1)
        {
            return root;
        }
        Transform child = root.transform.Find(hierarchy.Substring(names[0].Length + 1));
        return child == null ? null : child.gameObject;
    }
}
