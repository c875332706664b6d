/*
 * Every frame after other updates, turns the object so its forward axis points along world +Z,
 * with world up as up.
 */
using UnityEngine;

public class RotateTowardsUICamera : MonoBehaviour {
	
	private void LateUpdate () {
		transform.LookAt(transform.position + new Vector3(0, 0, 1));
	}
}
