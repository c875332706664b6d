using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

/**
 * Handles drawing for the feed items
 */
public class ListHandler : MonoBehaviour {
	// GameObjects for each feed
	private Dictionary<string, GameObject> goCache = new Dictionary<string, GameObject>();

	// Constructor ============================================================

	public static ListHandler instance = null;

	/// <summary>
	/// Only the first instance becomes the singleton; a later one logs an error but stays alive and
	/// is never used through instance.
	/// </summary>
	void Awake() {
		if (instance == null) {
			instance = this;
		}
		else {
			GADebug.Error("Multiple instances of ListHandler!");
		}
	}
 
	// Registration ===========================================================

	public void RegisterList(GameObject go) {
		GADebug.Log("ListHandler: "+go.name+" registered itself as list.", GADebug.Set.ListHandler);

		// Keyed by the GameObject name, so a second list with the same name replaces the first in
		// the cache.
		goCache[go.name] = go;
	}

	// Misc internal functions ================================================

	/**
	 * Clear all elements from a list
	 */
	public void ClearList(string listName) {
		// Unknown names only warn, so clearing a list that never registered is harmless.
		if (goCache.ContainsKey(listName)) {
			GameObject go = goCache[listName];

			MenuScrollList scrollList = go.GetComponent<MenuScrollList>();
			if (scrollList != null) {
				// Clear games list
				scrollList.ClearList(true);
			}
			else {
				GADebug.Error("List '"+listName+"' in ListHandler has no MenuScrollList component");
			}
		}
		else {
			GADebug.Warning("List '"+listName+"' not found in ListHandler");
		}
	}


	// Event handling ==========================================================	

    /**
     * Called when a new object is added to a list
     */
	private void ListDataAdded(object o) {
		GADebug.Log("ListHandler add "+o);

		// The payload must be a GameObject carrying a ListData component; any other object throws
		// here.
		GameObject go = (GameObject)o;

		ProcessItem(go);
	}

	/**
	 * Puts one list item to right place on scene
	 */
	private void ProcessItem(GameObject go) {
		// Get feed message from object
		ListData data = go.GetComponent<ListData>();

		// Check if destination object was given in the format of GameObject:Component:member.
		// This will tell us that the list is actually a member of an another object.
		string listName = data.listName;

		bool arrays = false;
		string component = null;
		string member = null;

		// A name like "Go:Comp:member" targets a List<GameObject> field on a component; a plain
		// name targets a MenuScrollList.
		if (listName.Contains(":")) {
			// String tokenizing
			string[] tokens = listName.Split(':');
			// Exactly three tokens are required, so "a:b" or "a:b:c:d" is rejected and the item is
			// left untouched.
			if (tokens.Length != 3) {
				GADebug.Error("Tried to access a member array with invalid number of parameters! listName="+listName);
				return;
			}
			else {
				listName = tokens[0];
				component = tokens[1];
				member = tokens[2];
				GADebug.Log("ListHandler.ProcessItem: "+listName+" "+component+" "+member, GADebug.Set.ListHandler);
				arrays = true;
			}
		}
		
		// Get feed object to which the list item is added
		GameObject listGo;
		// TryGetValue leaves listGo null on a miss, which the next check catches.
		goCache.TryGetValue(listName, out listGo);
		if (listGo == null) {
			GADebug.Warning("Couldn't find parent feed object for "+name+". List object: "+listName, GADebug.Set.ListHandler);
			return;
		}

		// Disable for Inactive instance Start() not triggered
		go.SetActiveRecursively(false);


		// Add item to the list
		if (arrays) {
			// If we push items to an member array...

			MemberInfo mi = GOMessageHandler.instance.GetMemberInfo(component, member);
			// Only fields are handled; a property or a field of another type falls through without
			// adding the item, and ListData is still destroyed.
			if (mi.MemberType == MemberTypes.Field) {
				FieldInfo fi = (FieldInfo)mi;
				if (fi.FieldType == typeof(List<GameObject>)) {

					object o = listGo.GetComponent(component); // Component e.g. MenuGUI
					List<GameObject> array = (List<GameObject>)fi.GetValue(o); // Variable e.g. gameObjects

					GADebug.Log("Putting "+go+" to "+listGo.name+":"+component+":"+member, GADebug.Set.ListHandler);

					// If no item with afterItemName is in the list, the loop ends without
					// inserting, so the item is added at the end.
					if (!string.IsNullOrEmpty(data.afterItemName)) {
						int i = 0;
						foreach (GameObject listItemGo in array) {
							if (listItemGo.name == data.afterItemName) {
								// Insert the msg after the item
								array.Insert(i + 1, go);
								break;
							}

							i++;
						}
						if (i == array.Count) {
							array.Add(go);
						}
					}
					else {
						// No position specified. Add at the end
						array.Add(go);
					}
				}
			}
		}
		// ...or when we add items to MenuScrollList
		else {
			GADebug.Log("Putting "+go+" to MenuScrollList of "+listGo.name, GADebug.Set.ListHandler);

			MenuScrollList scrollList = listGo.GetComponent<MenuScrollList>();
			if (scrollList == null) {
				GADebug.Error("Tried to add feed message to an object ("+listGo.name+") that doesn't have MenuScrollList component!");
				return;
			}

			if (!string.IsNullOrEmpty(data.afterItemName)) {
				// Add message after specific list item
				GameObject afterItemGo = GameObject.Find(data.afterItemName);
				if (afterItemGo == null) {
					GADebug.Error("Tried to add feed message after an object that doesn't exist. Object name: "+data.afterItemName);
					return;
				}
                
				scrollList.InsertItemAfterObject(go, afterItemGo);
			}
			else {
				// No position specific. Add to the end
				scrollList.AddItem(go);
			}
		}

		// Destroy component
		Destroy(data);
	}
}
