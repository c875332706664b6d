/*
 * Snaps the object's local position to a screen edge once at start, counting screen pixels from an
 * origin at the screen's center.
 */
#region Using Directives


using UnityEngine;

#endregion

public class CustomAlign : MonoBehaviour
{

	#region Variables and Properties

	public VerticalAlignment verticalAligment = VerticalAlignment.Top;
	public bool doVertical = false;
	public HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left;
	public bool doHorizontal = false;

	public enum VerticalAlignment
	{
		Top,
		Center,
		Bottom
	}
	
	public enum HorizontalAlignment
	{
		Left,
		Center,
		Right
	}
	#endregion

		#region Unity Methods
			
	/// <summary>
	/// An axis changes only when its do flag is set, and Center on either axis leaves that
	/// coordinate as it was.
	/// </summary>
	private void Start()
	{
		float xPos = transform.localPosition.x;
		float yPos = transform.localPosition.y;
		
		if (doVertical)
		{
			switch (verticalAligment)
			{
				case VerticalAlignment.Bottom:
					// A screen 960 pixels tall gives -480 here and 480 for Top.
					yPos = -Screen.height*0.5f;
					break;
				case VerticalAlignment.Top:
					yPos = Screen.height*0.5f;
					break;
				default:
					break;
			}
		}
		if (doHorizontal)
		{
			switch (horizontalAlignment)
			{
				case HorizontalAlignment.Left:
					xPos = -Screen.width*0.5f;
					break;
				case HorizontalAlignment.Right:
					xPos = Screen.width*0.5f;
					break;
			}
		}
		// z is carried over so the object's depth is unchanged.
		transform.localPosition = new Vector3(xPos, yPos, transform.localPosition.z);
					
	}
	#endregion
}
