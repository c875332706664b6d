/*
 * Replaces a prop when a vehicle enters its trigger. FlattenMesh props are squashed: a copy
 * already named "Instantiated" is flattened in place, and otherwise a fresh copy of the asset is
 * spawned at the same transform and flattened, while the original goes back to the pool and leaves
 * the LOD grid. Fall props are swapped the same way for a copy with no collision that ObjectFall
 * tips over, based on the vehicle's orientation.
 */
using UnityEngine;

public class PropsCollider : MonoBehaviour {
	
	public enum CollideType {
		FlattenMesh,
		Fall
	};
	
	public CollideType collideType;
	public bool ignoreCollision;
		
	void Start() {
		// There is no collider attached
		if (collider == null) {
			GADebug.Error("PropsCollider couldn't find attached Collider!");
			// Without a collider no trigger can fire, so the component removes itself.
			Destroy(this);
		}
	}
	
	void OnTriggerEnter(Collider other) {
		// Only vehicles can trigger collision events, for now.
		if (other.gameObject.GetComponent<VehicleController>() == null) {
			return;	
		}
		
		// A fresh copy spawns where the vehicle already overlaps it, so its first trigger is
		// swallowed and only later hits count.
		if (ignoreCollision) {
			ignoreCollision = false;
			return;
		}
		
		HandleCollisionEvent(other);
	}
	
	void HandleCollisionEvent(Collider other) {
		switch (collideType) {
			case CollideType.FlattenMesh:
				// First check if the object is instantiated (is new)
				if (gameObject.name.StartsWith("Instantiated")) {
					FlattenMesh(gameObject);	
				}
				else {
					// Get LODObject
					LODObject lodObject = gameObject.GetComponent<LODObject>();
					// If the object does not have LODObject, abort.
					if (lodObject == null) { return; }
				
					// Create new version, flattened
					Object prefab = ResourceSystem.Load(lodObject.assetName);
					if (prefab != null) {
						GameObject go = Instantiate(prefab) as GameObject;
						go.name = "Instantiated " + go.name;
						
						PropsCollider pc = go.GetComponent<PropsCollider>();
						if (pc != null) {
							pc.ignoreCollision = true;	
						}
						
						LODObject newObject = go.AddComponent<LODObject>();
						newObject.assetName = lodObject.assetName;
						
						go.transform.parent = GameController.instance.worldTransform;
						go.transform.position = transform.position;
						go.transform.rotation = transform.rotation;
						go.transform.localScale = transform.localScale;
						
						FlattenMesh(go);
					}
					
					// Runs even when the prefab failed to load, so the prop then vanishes without
					// a replacement.
					PropsObjectPool.instance.ReleaseProp(gameObject);
					LODGrid.instance.RemoveProp(lodObject.id);					
				}
				break;
			case CollideType.Fall: {
				LODObject lodObject = gameObject.GetComponent<LODObject>();
				
				// Create fallen version of the mesh
				Object prefab = ResourceSystem.Load(lodObject.assetName);
				if (prefab != null ) {
					GameObject go = Instantiate(prefab) as GameObject;
					// The fallen copy loses its PropsCollider and box collider, so it cannot be
					// hit again.
					Destroy(go.GetComponent<PropsCollider>());
					BoxCollider bc = go.GetComponent<BoxCollider>();
					if (bc != null) {
						bc.enabled = false;	
					}
					
					go.name = "Instantiated " + go.name;
					go.transform.parent = GameController.instance.worldTransform;		
					go.transform.position = transform.position;
					go.transform.rotation = transform.rotation;
					go.transform.localScale = transform.localScale;
				
					ObjectFall fall = go.AddComponent<ObjectFall>();
					// The target rotation looks along the vehicle's negative up axis.
					fall.targetRotation = Quaternion.LookRotation(-other.gameObject.transform.up);
				}
				
				PropsObjectPool.instance.ReleaseProp(gameObject);
				LODGrid.instance.RemoveProp(lodObject.id);
				
				break;
			}
		}
	}
	
	void FlattenMesh(GameObject go) {
		// Flatten mesh
		MeshFilter[] meshes = go.GetComponentsInChildren<MeshFilter>();
		
		for (int m = 0; m < meshes.Length; ++m) {
			MeshFilter mf = meshes[m];
			// Reading mf.mesh gives this object its own mesh instance, so other objects sharing
			// the mesh keep their shape.
			Vector3[] vertices = mf.mesh.vertices;
			for (int i = 0; i < vertices.Length; ++i) {
				// Each height is scaled by 1 - u² for a uniform u, which leans toward light
				// squashing: u = 0.5 keeps 75% and u = 0.9 keeps 19%.
				vertices[i].y *= 1-Mathf.Pow(Random.value, 2);
			}
			mf.mesh.vertices = vertices;
		}
	}
}
