/*
 * Extends screen placement with an optional UI camera override, applied after waiting one frame,
 * and with an option to shift the screen position down by the height of the relative object's
 * SpriteText.
 */
using UnityEngine;
using System.Collections;

public class EZScreenPlacementExt : EZScreenPlacement {

	public bool applyHeight = false;
	public Camera forceUICamera;

	IEnumerator Start() {
		yield return null;
		if (forceUICamera != null) {
			renderCamera = forceUICamera;
			PositionOnScreenRecursively();
		}
	}

	public override Vector3 ScreenPosToWorldPos(Vector3 screenPos) {
		if (applyHeight && relativeObject != null) {
			SpriteText st = relativeObject.gameObject.GetComponent<SpriteText>();
			Vector2 size = Vector2.zero;
			if (st != null) {
				st.Text = st.Text;
				size = st.PixelSize;
			}
			// Without a SpriteText the size stays zero, so the position is unchanged.
			screenPos += new Vector3(0, -size.y, 0);
		}
		return base.ScreenPosToWorldPos (screenPos);
	}
}
