/*
 * Small standalone helpers: a constant spinner, a one-time position copier, a singleton marker
 * object, and a function that extracts one submesh into its own Mesh.
 */
using UnityEngine;

public class ConstantRotation : MonoBehaviour
{
    public Vector3 rotateAroundVector = new Vector3(0.0f, 0.0f, 1.0f);
    public float rotationSpeed = 1.0f;

    void Update()
    {
        // rotationSpeed is in degrees per second, applied around the axis in local space.
        transform.Rotate(rotateAroundVector, rotationSpeed * Time.deltaTime);
    }
}

public class CopyPosition : MonoBehaviour
{
    public GameObject target
    {
        // Copies the position once, when assigned; the object does not follow the target
        // afterwards.
        set
        {
            if (value != null)
            {
                transform.position = value.transform.position;
            }
            else
            {
                GADebug.Error("Target to copy position from is null!");
            }
        }
    }
}

public class DummyContainer : MonoBehaviour
{
    public static DummyContainer instance = null;

    void Awake()
    {
        if (instance != null)
        {
            GADebug.Error("Tried to instantiate multiple instances of DummyContainer!");
            return;
        }

        instance = this;
    }
}

public static class MeshCreationHelper
{
    /// <summary>
    /// Builds a Mesh from submesh subIndex that holds only the vertices it references, kept in
    /// their original order, with indices remapped: if the submesh uses vertices 4, 7 and 9, they
    /// become 0, 1 and 2. Only positions and UVs are copied; bounds and normals are recalculated.
    /// </summary>
    public static Mesh CreateMesh(Mesh oldMesh, int subIndex)
    {
        Mesh mesh = new Mesh();

        var subIndices = new System.Collections.Generic.List<int>();
        subIndices.AddRange(oldMesh.GetTriangles(subIndex));

        var vertices = new System.Collections.Generic.List<Vector3>();
        var uvs = new System.Collections.Generic.List<Vector2>();
        var vertexTable = new System.Collections.Generic.Dictionary<int, int>();

        int newIndex = 0;
        for (int i = 0; i < oldMesh.vertices.Length; i++)
        {
            if (subIndices.Contains(i))
            {
                vertices.Add(oldMesh.vertices[i]);
                uvs.Add(oldMesh.uv[i]);
                vertexTable.Add(i, newIndex);

                newIndex++;
            }
        }

        int[] triangles = new int[subIndices.Count];
        for (int i = 0; i < triangles.Length; i++)
        {
            triangles[i] = vertexTable[subIndices[i]];
        }

        mesh.vertices = vertices.ToArray();
        mesh.uv = uvs.ToArray();
        mesh.triangles = triangles;
        mesh.RecalculateBounds();
        mesh.RecalculateNormals();

        return mesh;
    }
}
