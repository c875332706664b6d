using UnityEngine;

public class MenuScrollList : UIScrollList
{
	// Should be the top of the list be aligned with the top of the screen
	public bool alignByTop = false;
	// Should the viewable area be equal to the entire screen
	public bool fullScreen = false;
	// Should the size be changed automatically depending on content size.
	public bool resizeAutomatically = false;
	
	private Vector3 origPosition;
	// How much was the object moved in Y because of alignment changes.
	private float yTranslate;

	void Start()
	{	
		ListHandler.instance.RegisterList(gameObject);

		if (fullScreen)
		{
			// Full screen keeps a 640 wide view and sizes the height to the screen aspect ratio.
			viewableArea = new Vector2(640f, Screen.height*(640f / Screen.width));
		}

		// Shift top of list downwards
		if (alignByTop)
		{
			// Offset the option list so the top of the list is aligned with the top of the window.
			yTranslate = -viewableArea.y/2f*transform.lossyScale.y;
			transform.Translate(0, yTranslate, 0);
		}

		// Position and view area are set before the base Start so the list is laid out with them.
		base.Start();

		DoResize();
		
	}

	/// <summary>
	/// Shrinks the view to the content plus 10 when the content is smaller; it never grows it back.
	/// </summary>
	void DoResize()
	{
		if (resizeAutomatically)
		{
			float extents = ContentExtents;

			// Add some for edges
			extents += 10;
			// Resize view area if it is too big for the content.
			if (orientation == ORIENTATION.HORIZONTAL)
			{
				if (extents < viewableArea.x)
				{
					viewableArea = new Vector2(extents, viewableArea.y);
					SetViewableAreaPixelDimensions(renderCamera, (int)extents, (int)viewableArea.y);
				}
			}
			else if (orientation == ORIENTATION.VERTICAL)
			{
				if (extents < viewableArea.y)
				{
					// Unlike the horizontal case, viewableArea is not updated here, only the pixel
					// dimensions.
					SetViewableAreaPixelDimensions(renderCamera, (int)viewableArea.x, (int)extents);
				}
			}
		}
	}

	// Insert item just after the game object 'go' if the gameobject exists, otherwise add to end.
	public void InsertItemAfterObject(GameObject item, GameObject go)
	{
		for (int i=0; i<Count; ++i)
		{
			if (GetItem(i).gameObject == go) 
			{
				IUIListObject childItem = (IUIListObject)item.GetComponent(typeof(IUIListObject));
				InsertItem(childItem, i+1, true);
				DoResize();
				return;
			}
		}
		// If go is not in the list the item is appended at the end.
		AddItem(item);
		DoResize();
	}

	public void InsertObject(GameObject item, int index)
	{
		IUIListObject childItem = (IUIListObject)item.GetComponent(typeof(IUIListObject));
		InsertItem(childItem, index, true);
		DoResize();
	}

	public void RemoveObject(GameObject item, bool destroy)
	{
		IUIListObject childItem = (IUIListObject)item.GetComponent(typeof(IUIListObject));
		RemoveItem(childItem, destroy, true);
		DoResize();
	}

	public Vector2 GetActualViewArea()
	{
		return viewableAreaActual;
	}
}
