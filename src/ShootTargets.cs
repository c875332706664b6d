/*
 * Keeps one shared list of game objects the gun can target, behind static methods. Awake creates
 * the list and sets the instance, so before that GetGameObjects returns null, AddObject only warns
 * and RemoveObject returns false.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShootTargets : MonoBehaviour
{
    // Holds all game objects that the gun can possibly target
    private List<GameObject> gameObjects;

    private static ShootTargets instance;

	// Use this for initialization
	void Awake ()
    {
        gameObjects = new List<GameObject>();
        instance = this;
	}

    public static List<GameObject> GetGameObjects()
    {
        if (instance != null)
        {
            // Returns the live list itself, so callers' changes alter the targets.
            return instance.gameObjects;
        }
        else
        {
            return null;
        }
    }

    public static void AddObject(GameObject go)
    {
        if (instance != null)
        {
            instance.gameObjects.Add(go);
        }
        else
        {
            GADebug.Warning("Couldn't add " + go.name + " to shoot targets. Object not initialized!");
        }
    }

    public static bool RemoveObject(GameObject go)
    {
        if (instance != null)
        {
            // List.Remove drops only the first match if an object was added twice.
            return instance.gameObjects.Remove(go);
        }
        else
        {
            return false;
        }
    }
}
