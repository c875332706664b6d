/*
 * Scales a UIButton's object so the button covers the whole screen plus a margin.
 */
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class ScaleToScreenSize : MonoBehaviour {
	
	public UIButton button;
	float margin = 10;

	void Start () {
		if(button != null) {
			// Dividing by lossyScale offsets the scale already applied. Example: screen width
			// 1024, margin 10, button width 100, lossyScale.x 1 gives 1034 / 100 = 10.34.
			float scalex = ( Screen.width  + margin ) / button.width  / transform.lossyScale.x;
			float scaley = ( Screen.height + margin ) / button.height / transform.lossyScale.y;
			transform.localScale = new Vector3(scalex, scaley, 1);
		}
		else {
			GADebug.Warning("No UIButton component found in GameObject");
		}
	}
}
