/*
 * Tells ancestor objects, passing itself, when this item starts or is destroyed, and shows or
 * hides its object with all children.
 */
using UnityEngine;

public class FeedbackItem : MonoBehaviour {
	public string feedbackItemType = "Feedback Item";
	
	// Use this for initialization
	void Start () {
		GADebug.Log("FeedbackItem Start ");
		// Ancestors without a FeedbackItemAdded method raise no error.
		SendMessageUpwards("FeedbackItemAdded",this,SendMessageOptions.DontRequireReceiver);
	}
	void OnDestroy() {
		GADebug.Log("FeedbackItem OnDestroy ");
		SendMessageUpwards("FeedbackItemRemoved",this,SendMessageOptions.DontRequireReceiver);
	}
	public void Hide() {
		gameObject.SetActiveRecursively(false);
	}
	public void Show() {
		gameObject.SetActiveRecursively(true);
	}
}
