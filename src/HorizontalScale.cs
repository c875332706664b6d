/*
 * Scales the object uniformly by screen width against a reference width of 640 pixels in portrait
 * or 960 pixels in landscape.
 */
using UnityEngine;

public class HorizontalScale : MonoBehaviour
{
	void Start()
	{		
		float scale = 1f;

		if(Configuration.cfg.orientation == Configuration.Orientation.Vertical)
		{
			scale = Screen.width / 640f;
		}
		else // Horizontal
		{
			scale = Screen.width / 960f;	
		}
		
		transform.localScale = new Vector3(scale, scale, 1);

	}
}
