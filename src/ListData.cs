using UnityEngine;

public class ListData : MonoBehaviour 
{

	public enum ListType
	{
		GenericList,
		ScrollList
	}
	
	public string listName;
	public string afterItemName;
	/// <summary>
	/// Set in Awake, before Start sends the notification, so receivers see a valid value.
	/// </summary>
	public float creationTime;
	public ListType type;
	
	
	// Use this for initialization
	void Awake () 
	{
		// Real time since startup ignores Time.timeScale.
		creationTime = Time.realtimeSinceStartup;
	}
	
	// Use this for initialization
	void Start () 
	{
		// SendMessageUpwards reaches this object and every ancestor with a ListDataAdded method.
		SendMessageUpwards("ListDataAdded", gameObject);
	}
	
}
