/*
 * Draws the wireframe of this object's mesh as a 3D vector line that follows the object's
 * transform. Start reads the shared mesh, lists three edges per triangle, then builds one discrete
 * segment per edge and parents the line here, hidden until EnableLineRenderer is called.
 * EnableLineRenderer and DisableLineRenderer need the line that Start builds; before that, line is
 * null and they would throw.
 */
using UnityEngine;
using System.Collections.Generic;

public class EdgeLineRenderer : MonoBehaviour {

	Mesh mesh;
	struct Edge {
		public int a, b, c;
		public int index;
	}
	List<Edge> edges = new List<Edge>();

	public float autoDestroyDelay = 10.0f;
	float lastEnableTime;

	VectorLine line;

	// Use this for initialization
	public void Start () {
		MeshFilter meshFilter = GetComponent<MeshFilter>();
		if(meshFilter == null) {
			GADebug.Error ("Tried to attach EdgeLineRenderer to a GameObject without MeshFilter.");
			// Destroy(this) removes only this component and leaves the GameObject in place.
			Destroy(this);
			return;
		}
		mesh = meshFilter.sharedMesh;
		if(mesh == null) {
			GADebug.Error ("EdgeLineRenderer got null Mesh from MeshFilter.");
			Destroy (this);
			return;
		}
		CreateEdges();
		CreateLines();
	}

	void AddEdge(int a, int b, int index) {
		Edge e = new Edge();
		e.a = a;
		e.b = b;
		e.index = index;
		edges.Add(e);
	}

	void CreateEdges() {
		Vector3[] normals = new Vector3[mesh.triangles.Length / 3];
		for(int i = 0; i < normals.Length; i++) {
			Vector3 q1 = mesh.vertices[mesh.triangles[i * 3]];
			Vector3 q2 = mesh.vertices[mesh.triangles[i * 3 + 1]];
			Vector3 q3 = mesh.vertices[mesh.triangles[i * 3 + 2]];
			normals[i] = Vector3.Cross(q2 - q1, q3 - q1).normalized;
		}
		
		for(int i = 0; i < mesh.triangles.Length; i += 3)
		{
			// An edge shared by two triangles is added once for each of them, so a quad made of
			// two triangles yields six edges, not five, and its diagonal is drawn twice.
			AddEdge(mesh.triangles[i], mesh.triangles[i + 1], i / 3);
			AddEdge(mesh.triangles[i + 1], mesh.triangles[i + 2], i / 3);
			AddEdge(mesh.triangles[i + 2], mesh.triangles[i], i / 3);
		}
	}

	void CreateLines() {
		// Two points per edge, in mesh-local coordinates, each pair drawn as its own segment.
		Vector3[] linePoints = new Vector3[edges.Count * 2];
		int li = 0;
		foreach(Edge e in edges) {
			Vector3 v1 = mesh.vertices[e.a];
			Vector3 v2 = mesh.vertices[e.b];
			linePoints[li++] = v1;
			linePoints[li++] = v2;
		}
		line = new VectorLine("line", linePoints, null, 2.0f, LineType.Discrete, Joins.None);
		Vector.SetCamera3D(GameController.instance.mainCamera);
		Vector.DrawLine3D(line);
		// Parenting with identity local position, rotation and scale keeps the mesh-local points
		// lined up with the object as it moves.
		line.vectorObject.transform.parent = gameObject.transform;
		line.vectorObject.transform.localPosition = Vector3.zero;
		line.vectorObject.transform.localRotation = Quaternion.identity;
		line.vectorObject.transform.localScale = Vector3.one;

		DisableLineRenderer();
	}

	public void EnableLineRenderer() {
		lastEnableTime = Time.time;
		line.vectorObject.renderer.enabled = true;
	}

	public void DisableLineRenderer() {
		line.vectorObject.renderer.enabled = false;
	}

	void Update() {
		if(autoDestroyDelay > 0) {
			if(line.vectorObject == null)
				return;
			if(!line.vectorObject.renderer.enabled && (Time.time - lastEnableTime) >= autoDestroyDelay) {
			}
		}
	}

}
