using UnityEngine;
using System.Collections.Generic;
/**
 * AIManager keeps track of things that can be targeted by AI
 */
public class AIManager : MonoBehaviour {
	/**
	 * AIManager singleton
 	 */
	public static AIManager instance = null;
	
	/// <summary>
	/// Keyed by GameObject name, so two objects with the same name share one entry and the later
	/// one replaces the earlier.
	/// </summary>
	Dictionary<string,GameObject> aiTargetables = new Dictionary<string,GameObject>();
	
	void Awake() {
		// Make an instance only if there isn't one already.
		if(instance != null) {
			GADebug.Error("Multiple AIManager instances!");
			return;
		}
		instance = this;
	}
	
	void OnDestroy() {
		// Cleared so scripts destroyed after this one see null and skip unregistering; a second
		// manager that never became the instance leaves it alone.
		if(instance == this) {
			instance = null;
		}
	}
	
	/**
	 * Adds an AI Targetable GameObject to aiTargetables for AIManager to keep track.
	 * 
	 * GameObject name is used as an id used so make sure the name is unique.
	 */
	public void AddAITargetable(GameObject go) {
		if (go == null) {
			GADebug.Error("AddAITargetable: go==null!");
			return;
		}
		aiTargetables[go.name] = go;
	}
	
	/**
	 * Removes an AI Targetable GameObject from the list of aiTargetables.
	 */
	public void RemoveAITargetable(GameObject go) {
		// Removes by name, so removing one object also drops a different object registered under
		// the same name.
		aiTargetables.Remove(go.name);
	}
	
	/**
	 * Gets the GameObject with the same name as the given game object.
	 */
	public GameObject GetAITargetable(GameObject go) {
		if (go == null) {
			return null;
		}
		return GetAITargetable(go.name);
	}
	
	/**
	 * Gets the GameObject with the same name as the string given.
	 */
	public GameObject GetAITargetable(string goName) {
		// Missing names give null instead of throwing, so callers treat unknown ids as absent.
		if(aiTargetables.ContainsKey(goName)) {
			return aiTargetables[goName];
		}
		return null;
	}
	
}
