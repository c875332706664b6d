/*
 * Makes the mesh break apart: each triangle tumbles about its own center and shrinks to nothing,
 * and the effect sweeps along x over time. Awake caches the original vertices and triangle
 * centers, and each Update rebuilds every vertex from them.
 */
using UnityEngine;

public class MeshExploder : MonoBehaviour
{
	MeshFilter filter;
	Vector3[] vertices;
	Vector3[] newVertices;

	Vector3[] faceCenters;
	Matrix4x4[] faceMatrices;

	void Awake() {
		filter = GetComponent<MeshFilter>();
		if(filter == null)
		{
			GADebug.Error ("VectorFontExploder requires MeshFilter component.");
			Destroy(this);
			return;
		}
		vertices = filter.mesh.vertices;
		newVertices = new Vector3[vertices.Length];
		faceCenters = new Vector3[filter.mesh.triangles.Length / 3];
		for(int i = 0; i < filter.mesh.triangles.Length / 3; i++) {
			// faceCenters starts at zero, so adding the three corners and dividing by 3 gives the
			// centroid; corners at x 0, 3 and 6 give x 3.
			faceCenters[i] += vertices[filter.mesh.triangles[i * 3]];
			faceCenters[i] += vertices[filter.mesh.triangles[i * 3 + 1]];
			faceCenters[i] += vertices[filter.mesh.triangles[i * 3 + 2]];
			faceCenters[i] /= 3;
		}
	}

	void Update() {
		int[] triangles = filter.mesh.triangles;
		for(int face = 0; face < triangles.Length / 3; face++) {
			for(int vertex = 0; vertex < 3; vertex++)
			{
				float offset = face * 5.865f;
				Vector3 baseVertex = vertices[triangles[face * 3 + vertex]];
				// The front sweeps along x: progress stays 0 until Time.time reaches (5 + x) / 4, so x =
				// 1 starts at 1.5 s, then grows 4 per second.
				float progress = Mathf.Max(-5 + Time.time * 4 - baseVertex.x * 1, 0);
				// The face shrinks toward its center and reaches zero size when progress hits 5.
				float faceScale = Mathf.Max(1 - progress * 0.2f, 0);
				// Rotation angles oscillate with time and with per-face phases, so each triangle
				// tumbles differently.
				Vector3 exploded = Quaternion.Euler(360 * new Vector3(
					Mathf.Sin (Time.time + offset * 1.1f),
					Mathf.Sin (Time.time * 0.9f + face * 1),
					Mathf.Sin (Time.time * 0.8f + face * 0.9f)
					)) * (baseVertex - faceCenters[face]);
				exploded.Scale(new Vector3(faceScale, faceScale, faceScale));
				exploded = faceCenters[face] + exploded;
				baseVertex = Utils.LerpVec3(baseVertex, exploded, progress);
				newVertices[triangles[face * 3 + vertex]] = baseVertex;
			}
		}

		// Each frame starts again from the cached original vertices, so the motion doesn't
		// compound across frames.
		filter.mesh.vertices = newVertices;
		filter.mesh.RecalculateNormals();
	}
}
