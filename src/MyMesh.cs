/*
 * Holds mesh data as plain public arrays. The constructor starts them empty, while Clear and the
 * finalizer set them to null.
 */
using UnityEngine;

public class MyMesh
{
    public MyMesh()
    {
        vertices = new Vector3[0];
        triangles = new int[0];
        uv = new Vector2[0];
        normals = new Vector3[0];
    }
    public Vector3[] vertices;

    public int[] triangles;

    public int vertexCount
    {
        // Reports zero after Clear, when vertices is null.
        get { return vertices == null ? 0 : vertices.Length; }
    }

    public string name;

    public Vector2[] uv;

    public Vector3[] normals;

    ~MyMesh()
    {
        Clear();
    }
    public void RecalculateNormals()
    {
    }

    public void Clear()
    {
        vertices = null;
        triangles = null;
        uv = null;
        normals = null;
    }
}
