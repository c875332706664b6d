using UnityEngine;

public class ThreeDAnchor : MonoBehaviour
{
	public float attachementPoint; // Distance from camera in meters?
	public Camera cam; // Camera wich the anchor should follow.
	public float xPosition = -170; // Horizontal position on screen
	public float yOffs = -10; // Offset on screen

	private void Start ()
	{
		if(cam == null)
		{
			GADebug.Error("cam can not be null");
		}
	}

	private void LateUpdate ()
	{
		// position speed difficulty-gui-element at place
		Vector3 camdir = cam.transform.forward; // Camera direction
		// The height component is replaced by yOffs before normalizing, which tilts the direction
		// up or down.
		camdir.y = yOffs;
		camdir.Normalize();
		// The point is taken relative to the world origin, not offset by the camera position.
		camdir *= attachementPoint;
		Vector3 pos = cam.WorldToScreenPoint(camdir);

		// Screen is 640x960, with origin in the center of the screen
		pos -= new Vector3(Screen.width/2, Screen.height/2);
		// Vertical position is rescaled to a 960 high layout; x is replaced by the fixed
		// xPosition.
		pos.y *= 960f / Screen.height; //remove stretch from the camera
		pos.z = this.transform.position.z;
		pos.x = xPosition;

		this.transform.localPosition = pos;
	}
}
