/*
 * Singleton for the on-screen target marker, hidden at Awake and shown and placed by screen
 * position on request.
 */
using UnityEngine;

public class TargetSelection : MonoBehaviour {

	public static TargetSelection instance;

	private EZScreenPlacement screenPlacement;
	
	private void Awake() {
		// The most recent Awake wins if several instances exist.
		instance = this;
		screenPlacement = GetComponent<EZScreenPlacement>();
		renderer.enabled = false;
	}
	
	public void SetVisible(bool visible) {
		// The collider is disabled whether showing or hiding, so the marker never takes input.
		collider.enabled = false;
		renderer.enabled = visible;
	}
	
	/// <summary>
	/// Needs an EZScreenPlacement on the same object, taken in Awake.
	/// </summary>
	public void SetPosition(Vector3 screenPos) {
		screenPlacement.screenPos = screenPos;
		screenPlacement.PositionOnScreen();
	}
}
