using UnityEngine;

// Placeholder until the extrusion is written.
public static class MeshExtrusion
{
    public static void ExtrudeMesh(MyMesh srcMesh, MyMesh extrudedMesh, Matrix4x4[] extrusion, bool invertFaces, bool splitEdges)
    {
    }
}
