/*
 * Resizes a HUD mesh each frame from its parent's distance to the main camera, so nearer tanks
 * show larger labels within set bounds.
 */
using UnityEngine;

public class TankHUDScale : MonoBehaviour {
	MeshRenderer meshRenderer;
	
	// This defines the distance in which the HUD appears
	public float depthOffset = 0.25f;
	public float distanceScale = 0.04f;
	public float minSize = 0.75f;
	public float maxSize = 1.25f;
	
	void Start() {
		meshRenderer = GetComponent<MeshRenderer>();
		
		if(meshRenderer == null) {
			GADebug.Error("TankHUDScale failed to start: couldn't find MeshRenderer!");
			Destroy(this);
		}
	}
	
	void LateUpdate() {
		Camera cam = GameController.instance.mainCamera;
		Transform parent = transform.parent.transform;
		
		// This is the squared distance, so size falls off linearly in distance squared.
		float dist = (parent.position - cam.transform.position).sqrMagnitude;
		// Example with defaults: squared distance 10 gives 1.25 − 0.4 = 0.85. Squared distance 0
		// gives the 1.25 maximum, and 20 or more reaches the 0.75 minimum.
		float fixedSize = Mathf.Clamp(1 + depthOffset - dist*distanceScale, minSize, maxSize);
		
		// This is reachable only when minSize is set below 0.001, since the clamp keeps the size
		// at or above minSize.
		if(fixedSize < 0.001f) {
			if (renderer.enabled)
			{
				renderer.enabled = false;
				transform.localScale = new Vector3(0, 0, 0);
			}
		} else {
			transform.localScale = new Vector3(fixedSize, fixedSize, fixedSize);
		}
	}
}
