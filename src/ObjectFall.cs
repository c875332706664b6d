using UnityEngine;
using System.Collections;

public class ObjectFall : MonoBehaviour {

	public float fallTime = 2.5f;
	public Quaternion targetRotation;
	
	void Start() {
		if (fallTime > 0) {
			StartCoroutine(DoFall());	
		}
	}
	
	IEnumerator DoFall() {
		float t = 0.0f;
		Quaternion origRotation = transform.localRotation;
		
		while (t < fallTime) {
			t += Time.deltaTime;
			float progress = t / fallTime;
			
			float phase = progress*3;
			// Bouncing ease. lt is 0 at the start and hits 1 at progress = 1/6 and 1/2, swinging back
			// between. The swing is damped by (1-progress)^3, so it settles at 1.
			float lt = 1 - Mathf.Abs(Mathf.Sin((0.5f - phase) * Mathf.PI)) * Mathf.Pow((1-progress), 3);
			
			transform.localRotation = Quaternion.Lerp(origRotation, targetRotation, lt);
			yield return null;
		}
		
		// Removes only this component; the fallen object stays in place.
		Destroy (this);
	}
}
