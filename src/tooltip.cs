/*
 * Shows a tooltip object at an anchor while a UIButton is pressed, and hides it on release, tap,
 * release-off or move.
 */
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class Tooltip : MonoBehaviour {
	
	UIButton button = null;
	
	public GameObject tooltip;
	public Transform anchor;
	public Vector3 offset;
	Transform tr;
	SpriteText st;
	
	private bool visible= false;
	
	// Use this for initialization
	void Start ()
	{
		tr = tooltip.transform;
		// Expects the tooltip to have at least one child.
		st = tooltip.transform.GetChild(0).GetComponent<SpriteText>();
		
		button = GetComponent<UIButton>();
		button.AddInputDelegate( OnInput );
		
		// Starts hidden; visible tracks this state so SetActiveRecursively runs only when it
		// changes.
		tooltip.SetActiveRecursively(false);
	}

	public void OnInput (ref POINTER_INFO ptr)
	{
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS) {
			if(!visible) {		
				// Placement is taken once per press, at the anchor plus offset.
				tr.position = anchor.position + offset;
				visible = true;
				tooltip.SetActiveRecursively(true);
			}
		}
		
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || 
		   ptr.evt == POINTER_INFO.INPUT_EVENT.TAP ||
		   ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF || 
		   ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE){			
			// Any of these events ends the tooltip, so dragging on the button hides it too.
			if(visible) {
				visible = false;
				tooltip.SetActiveRecursively(false);
			}
		}
	}
}
