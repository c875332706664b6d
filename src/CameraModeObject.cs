/*
 * Shows its GameObject only while the main GameCamera is in the matching mode. It registers upward
 * at Start so a parent can switch it later.
 */
using UnityEngine;

public class CameraModeObject : MonoBehaviour {
	
	public GameCamera.CameraMode mode;
	
	void Start () {
		SendMessageUpwards("RegisterCameraModeObject",this,
			SendMessageOptions.DontRequireReceiver);
		
		SwitchCameraMode(GameController.instance.mainCamera.GetComponent<GameCamera>().GetCameraMode());
	}
		
	public void SwitchCameraMode(GameCamera.CameraMode cameraMode) {
		gameObject.SetActiveRecursively(cameraMode == mode);
	}
}
