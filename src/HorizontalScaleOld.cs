/*
 * Multiplies the object's existing scale by width/640 times 960/height; e.g. a 1280x1920 screen
 * gives 2 times 0.5, which leaves the scale unchanged.
 */
using UnityEngine;

public class HorizontalScaleOld : MonoBehaviour
{
	void Start()
	{		
		float scale = Screen.width / 640f;
		float heightRatio = 960f / Screen.height;
		scale *= heightRatio;
		
		Debug.Log("Scaling " + scale + " swidth=" + Screen.width + " lossyscale=" + transform.lossyScale 
				+ " localscale=" + transform.localScale + " realLossy=" + heightRatio);
		
		transform.localScale = Vector3.Scale(transform.localScale, new Vector3(scale, scale, 1));
	}
}
