/*
 * Three frames after start, builds a regular polygon approximating a circle around the object's
 * position and adds its edges and the polygon itself to CollisionData.
 */
using UnityEngine;
using System.Collections;

public class CircleCollider : MonoBehaviour {
	
	public int numSegments = 6;
	
	public float radius = 1.0f;
	/// <summary>
	/// Degrees, measured relative to the object's yaw.
	/// </summary>
	public float rotation = 0;
	
	private float prevRadius = 0.0f;
	
	private IEnumerator Start()
	{
		// Wait a few frames for other things to be set up...
		yield return null;
		yield return null;
		yield return null;
		
		CreateColliderLines();
	}
	
	void Update () {
	}
	
	private void CreateColliderLines()
	{
		// Converts the rotation minus the object's yaw from degrees to radians.
		float baseRot = ((this.rotation - this.transform.eulerAngles.y) / 360.0f * Mathf.PI * 2.0f);
		
		PolygonCollider col = new PolygonCollider();
		
		for(int i=0; i<numSegments; i++)
		{		
			float rot = baseRot + ((float)i / (float)numSegments) * Mathf.PI * 2.0f;
			// The modulo sends the last edge back to the first vertex, which closes the shape.
			float nextRot = baseRot + ((float)((i+1) % numSegments) / (float)numSegments) * Mathf.PI * 2.0f;

			// With an angle of zero, the first vertex lies radius units along +Z from the object.
			float curX = this.radius * -Mathf.Sin(rot);
			float curZ = this.radius * Mathf.Cos(rot);
			float nextX = this.radius * -Mathf.Sin(nextRot);
			float nextZ = this.radius * Mathf.Cos(nextRot);
			
			Vector3 curVec = new Vector3(curX, 0, curZ) + this.transform.position;
			Vector3 nextVec = new Vector3(nextX, 0, nextZ) + this.transform.position;			
			
			DVector2 curLoc = Location.WorldToLoc(Location.UnityToWorld(new Vector3(curVec.x, 0, curVec.z)));
			DVector2 nextLoc = Location.WorldToLoc(Location.UnityToWorld(new Vector3(nextVec.x, 0, nextVec.z)));
			
			Vector2 curTilePos = MapTile.LatLngToTilePos(curLoc.x, nextLoc.y);
			Vector2 nextTilePos = MapTile.LatLngToTilePos(curLoc.x, nextLoc.y);
			
			CollisionData.AddLine(curVec.x, curVec.z, nextVec.x, nextVec.z, 5000, 5000, 1);
			// Polygon vertices are added in the same order as the edges.
			col.AddPoint(new Vector2(curVec.x, curVec.z));
		}
		
		CollisionData.AddPolygon(col, 5000, 5000);
	}
}
