using UnityEngine;
using System.Collections.Generic;

// Class that keeps track of cached game objects and of the modifications
// made to them in the map editor.
public class MapEditor : MonoBehaviour
{
    public static MapEditor instance = null;
	
	/// <summary>
	/// Snapshot of the modification keys, rebuilt only by UpdateVariables.
	/// </summary>
	public string[] changedObjects;
	
	public const string CMD_ADD = "add";
	public const string CMD_REMOVE = "remove";

	// Cached game objects in arbitrary load order.
	private Dictionary<string, GameObject> cachedObjects = new Dictionary<string, GameObject>();
	/// <summary>
	/// Keyed by object id; each entry holds a "cmd" and an "id" value.
	/// </summary>
	public Dictionary<string, Dictionary<object, object>> modifications = new Dictionary<string, Dictionary<object, object>>();

	void Awake()
	{
		if (instance != null)
		{
			GADebug.Error("Trying to instantiate multiple instances of MapEditor!");
		}
		else
		{
			instance = this;
		}
	}

	// Find the game object from the cache.
	public GameObject FindGameObject(string name)
	{
		if (cachedObjects.ContainsKey(name))
		{
			return cachedObjects[name];
		}
		else
		{
			return null;
		}
	}

	// Cache the game object.
	public void AddGameObject(GameObject go)
	{
		// Keyed by the object's name, so a second object with the same name replaces the first.
		cachedObjects[go.name] = go;
	}

	// Add modification data for the given id.
	public void AddData(string id, Dictionary<object, object> data)
	{
		// Replaces any earlier modification for the same id.
		modifications[id] = data;
	}

	// Remove data from the list.
	public void RemoveData(string id)
	{
		// Does not refresh changedObjects; use RemoveRemovableObject when that snapshot must
		// follow.
		modifications.Remove(id);
	}
	
	// Mark an object as removable.
	public void AddRemovableObject(string id)
	{
		Dictionary<object, object> data = new Dictionary<object, object>();
		data["cmd"] = CMD_REMOVE;
		data["id"] = id;
		AddData(id, data);
		UpdateVariables();
	}

	// Remove an object from the removable ones.
	public void RemoveRemovableObject(string id)
	{
		modifications.Remove(id);
		UpdateVariables();
	}

	private void UpdateVariables()
	{
		// Copies the keys into a new array so readers never see a partially updated one.
		changedObjects = new string[modifications.Keys.Count];
		modifications.Keys.CopyTo(changedObjects, 0);
	}

}
