/*
 * Gives a vehicle a one-time distortion. Start takes the turret and body meshes from its
 * VehicleController and moves each vertex by up to distortAmount per axis, using sines of its
 * position and the current time. It then recalculates normals and removes itself. Without a
 * VehicleController it logs an error and stays attached, doing nothing more.
 */
using UnityEngine;

public class TankDeformer : MonoBehaviour {
	
	private VehicleController vehicle;
	public float distortAmount = 0.005f;
		
	void Start () {
		vehicle = GetComponent<VehicleController>();
		if (vehicle == null) {
			GADebug.Error("TankDeformer can only be applied to GameObjects with VehicleController attached.");
			return;
		}
		
		Mesh turretMesh = GetMesh(vehicle.turretMesh);
		if (turretMesh != null) { DeformMesh(turretMesh); }
		
		Mesh bodyMesh = GetMesh(vehicle.bodyMesh);
		if (bodyMesh != null) { DeformMesh(bodyMesh); }
		
		Destroy(this);
	}
	
	Mesh GetMesh(GameObject go) {
		MeshFilter mf = go.GetComponent<MeshFilter>();
		if (mf == null) { return null;}
		
		// Returns the renderer's own mesh instance, so other vehicles sharing the asset are not
		// deformed.
		return mf.mesh;
	}
	
	void DeformMesh(Mesh m) {
		Vector3[] vertices = new Vector3[m.vertexCount];
		
		for (int i = 0; i < m.vertexCount; ++i) {
			vertices[i] = m.vertices[i];
			
			Vector3 distort;
			
			// Positions are scaled by 50 before the sines so that small mesh-space differences
			// give very different phases, and Time.time makes each deformation differ.
			float vx = vertices[i].x*50f;
			float vy = vertices[i].y*50f;
			float vz = vertices[i].z*50f;
			
			distort.x = distortAmount * Mathf.Sin(Time.time * 1.384f + (vx)*13.2f + (vy)*11.2f + (vz)*10.3f );
			distort.y = distortAmount * Mathf.Sin(Time.time * 2.282f + (vy)*12.3f + (vy)*14.2f + (vz)*15.3f );
			distort.z = distortAmount * Mathf.Sin(Time.time * 3.283f + (vz)*12.7f + (vy)*04.2f + (vz)*7.5f );
			
			vertices[i] += distort;
		}
		
		m.vertices = vertices;
		m.RecalculateNormals();
	}
}
