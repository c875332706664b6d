using UnityEngine;

public class FloatingCamera : MonoBehaviour {
	/**
	 * Moves the floating camera
	 */
	
	public Vector3 movementScale;
	public Vector3 movementSpeed;
	// second degree
	public Vector3 movementSpeed2;
	
	public Vector3 targetScale;
	public Vector3 targetSpeed;
	public Vector3 targetSpeed2;
	
	Vector3 origPosition;
	Vector3 origTarget;
			
	void Start () {
		// Must grab everything locally because we're relying on transform updated by PlayerControl's UpdateCamera
		origPosition = transform.localPosition;
		// Stored but not used by Update.
		origTarget = transform.localPosition + transform.forward;
	}
		
	void Update () {
		// Camera position
		transform.localPosition = 
			origPosition + Vector3.Scale(
				new Vector3(Mathf.Sin (Time.time*movementSpeed.x+Mathf.Sin (Time.time*movementSpeed2.x)),
				Mathf.Sin (Time.time*movementSpeed.y+Mathf.Sin (Time.time*movementSpeed2.y)),
				Mathf.Sin (Time.time*movementSpeed.z+Mathf.Sin (Time.time*movementSpeed2.z))),movementScale);
	}
}
