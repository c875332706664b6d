/*
 * Runs in edit mode too and, each frame, sets orthographic size to half the screen height (768 px
 * gives 384), so one unit spans one pixel.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class OrthoCameraSetup : MonoBehaviour {
	public bool automaticOrthoSize;
  public Camera orthoCamera;
	
	void Awake () {
    SetOrtho();
  }
	
	void Update () {
    SetOrtho();
  }
  
  void SetOrtho () {
    if ( automaticOrthoSize && orthoCamera != null && orthoCamera.isOrthoGraphic ) {
      orthoCamera.orthographicSize = Screen.height / 2.0f;
    }
  }
}
