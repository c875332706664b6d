/*
 * Sets the local x and y scale at start, and also in the editor, from the screen size measured in
 * units where the screen height is 960.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SetFullScreenScale : MonoBehaviour
{
	// Should we scale relative to the screen width and height?
	public bool relative = false;

	public float xScale = 1f;
	public float yScale = 1f;
	public bool scaleX = true;
	public bool scaleY = true;

	void Start()
	{
		float screenPixRatio = 960f / Screen.height;
		
		float xPixelScale = 1;
		if (scaleX)
			xPixelScale = Screen.width*xScale * screenPixRatio;
		
		float yPixelScale = 1;
		if (scaleY)
			yPixelScale = Screen.height*yScale * screenPixRatio;

		// Without relative mode, y always becomes 960 times yScale. Relative mode divides the
		// screen size back out, leaving 960 times the scale over the height; e.g. on a 480-tall
		// screen, yScale 1 gives 2.
		if (relative)
		{
			if (scaleX)
				xPixelScale /= Screen.width;
			if (scaleY)
				yPixelScale /= Screen.height;
		}
		transform.localScale = new Vector3(xPixelScale, yPixelScale, 1);

	}
}
