/*
 * Plays an intro on the camera. It starts 500 units above its local position, looking straight
 * down with a wide field of view, then eases back to its original pose over introTime seconds.
 */
using UnityEngine;
using System.Collections;

[RequireComponent (typeof(Camera))]
public class CameraIntro : MonoBehaviour {
	Camera cam;
	float fov;
	Vector3 origPos;
	Quaternion origRot;
	Vector3 newPos;
	Quaternion newRot;
	
	public float introTime = 3.0f;
	public float initialFov = 178.0f;
	
	float time = 0;
		
	void Awake () {
		cam = GetComponent<Camera>();
		if(cam==null) {
			Destroy(this);
		}
	}
	
	void Start () {
		fov = cam.fov;
		origPos = transform.localPosition;
		origRot = transform.localRotation;
		
		// Generate new positions and rotations
		newPos = transform.localPosition + new Vector3(0,500.0f,0.0f);
		
		newRot = Quaternion.LookRotation(new Vector3(0,-1.0f,0));
		
		StartCoroutine(IntroAnimation());
	}
		
	IEnumerator IntroAnimation() {
		cam.fov = initialFov;
		transform.localPosition = newPos;
		transform.localRotation = newRot;
		// Position finishes at two thirds of introTime (t*1.5 capped at 1). Rotation and fov hold
		// for the first half, then ease in over the second half (2t-1 floored at 0). At t=0.75,
		// position is done and rotation and fov are halfway along their parameter.
		while(time<introTime) {
			float t = time/introTime;
			float delayedT = Mathf.Max(-1 + t*2.0f,0.0f);
			
			transform.localPosition = Utils.SmoothLerpVec3(newPos,origPos,Mathf.Min(t*1.5f,1.0f));
			transform.localRotation = Utils.SmoothLerpQuaternion(newRot,origRot,delayedT);
			cam.fov = Mathf.SmoothStep (initialFov,fov,Mathf.Max((-1+2*t),0));
			time+=Time.deltaTime;
			yield return null;
		}
		// The last frame's t stays below 1, so the originals are set exactly here.
		cam.fov = fov;
		transform.localRotation = origRot;
		transform.localPosition = origPos;
	}
	
}
