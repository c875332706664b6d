using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Extrudes the outline of a flat mesh into walls.
/// </summary>
public static class MeshExtrusion
{
    /// <summary>
    /// Sweeps the outline of srcMesh (its boundary edges: those used by one triangle only) through
    /// the matrices into extrudedMesh, walls only. There is one ring of vertices per matrix, ring
    /// after ring, so with two matrices the first half of the vertices is the bottom and the second
    /// half the top. uv.x runs along the outline's length, uv.y from 0 at the first ring to 1 at
    /// the last. The walls face outward when the source triangles face against the extrusion, as a
    /// bottom cap does; invertFaces flips them, for a source that faces along it. With splitEdges
    /// every outline edge has vertices of its own, for sharp corners; otherwise neighbouring edges
    /// share them.
    /// </summary>
    public static void ExtrudeMesh(MyMesh srcMesh, MyMesh extrudedMesh, Matrix4x4[] extrusion, bool invertFaces, bool splitEdges)
    {
        Vector3[] srcVertices = srcMesh.vertices;
        int[] srcTriangles = srcMesh.triangles;

        // Counts the triangles on each undirected edge, keyed by its lower and higher index.
        Dictionary<long, int> edgeUses = new Dictionary<long, int>();
        for (int i = 0; i < srcTriangles.Length; i++)
        {
            long key = EdgeKey(srcTriangles[i], srcTriangles[i % 3 == 2 ? i - 2 : i + 1]);
            int uses;
            edgeUses.TryGetValue(key, out uses);
            edgeUses[key] = uses + 1;
        }

        // The outline edges keep the direction of their triangle, so each outline runs one way
        // round; they are listed by the vertex they start from, to be walked in order.
        List<int> edgeFrom = new List<int>();
        List<int> edgeTo = new List<int>();
        Dictionary<int, List<int>> edgesFrom = new Dictionary<int, List<int>>();
        for (int i = 0; i < srcTriangles.Length; i++)
        {
            int from = srcTriangles[i];
            int to = srcTriangles[i % 3 == 2 ? i - 2 : i + 1];
            if (edgeUses[EdgeKey(from, to)] != 1)
            {
                continue;
            }
            if (!edgesFrom.ContainsKey(from))
            {
                edgesFrom[from] = new List<int>();
            }
            edgesFrom[from].Add(edgeFrom.Count);
            edgeFrom.Add(from);
            edgeTo.Add(to);
        }

        // One ring of points along the outlines, with the length walked so far at each point, and
        // the ring index where each wall quad starts; its other side is the next point.
        List<Vector3> ring = new List<Vector3>();
        List<float> ringLength = new List<float>();
        List<int> quadStarts = new List<int>();
        bool[] used = new bool[edgeFrom.Count];
        for (int first = 0; first < edgeFrom.Count; first++)
        {
            if (used[first])
            {
                continue;
            }

            float length = 0f;
            if (!splitEdges)
            {
                ring.Add(srcVertices[edgeFrom[first]]);
                ringLength.Add(length);
            }

            // Walks on from edge to edge until the outline closes. Shared points end with the
            // first point again, so the uv.x seam there has a vertex for either length.
            int edge = first;
            while (edge >= 0)
            {
                used[edge] = true;
                Vector3 a = srcVertices[edgeFrom[edge]];
                Vector3 b = srcVertices[edgeTo[edge]];
                if (splitEdges)
                {
                    ring.Add(a);
                    ringLength.Add(length);
                }
                quadStarts.Add(ring.Count - 1);
                length += Vector3.Distance(a, b);
                ring.Add(b);
                ringLength.Add(length);

                // The next unused edge from where this one ends; none when the outline closes.
                List<int> nextEdges;
                edgesFrom.TryGetValue(edgeTo[edge], out nextEdges);
                edge = -1;
                if (nextEdges != null)
                {
                    foreach (int next in nextEdges)
                    {
                        if (!used[next])
                        {
                            edge = next;
                            break;
                        }
                    }
                }
            }
        }

        int ringSize = ring.Count;
        Vector3[] vertices = new Vector3[ringSize * extrusion.Length];
        Vector2[] uvs = new Vector2[vertices.Length];
        for (int k = 0; k < extrusion.Length; k++)
        {
            float v = extrusion.Length > 1 ? (float)k / (extrusion.Length - 1) : 0f;
            for (int j = 0; j < ringSize; j++)
            {
                vertices[k * ringSize + j] = extrusion[k].MultiplyPoint3x4(ring[j]);
                uvs[k * ringSize + j] = new Vector2(ringLength[j], v);
            }
        }

        // Two triangles per quad between each ring and the next. Unflipped, they face away from
        // the side the source triangles face.
        int[] triangles = new int[quadStarts.Count * Mathf.Max(extrusion.Length - 1, 0) * 6];
        int t = 0;
        for (int k = 0; k < extrusion.Length - 1; k++)
        {
            foreach (int start in quadStarts)
            {
                int bottomA = k * ringSize + start;
                int bottomB = bottomA + 1;
                int topA = bottomA + ringSize;
                int topB = bottomB + ringSize;
                if (invertFaces)
                {
                    triangles[t++] = bottomA; triangles[t++] = bottomB; triangles[t++] = topB;
                    triangles[t++] = bottomA; triangles[t++] = topB; triangles[t++] = topA;
                }
                else
                {
                    triangles[t++] = bottomA; triangles[t++] = topB; triangles[t++] = bottomB;
                    triangles[t++] = bottomA; triangles[t++] = topA; triangles[t++] = topB;
                }
            }
        }

        extrudedMesh.vertices = vertices;
        extrudedMesh.uv = uvs;
        extrudedMesh.triangles = triangles;
    }

    private static long EdgeKey(int a, int b)
    {
        return a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
    }
}
