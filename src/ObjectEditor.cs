using UnityEngine;

// Script that stores the name of its game object as the id.
public class ObjectEditor : MonoBehaviour
{
	public string id;

    /// <summary>
    /// Reads the name in Start, so renaming the object afterwards does not change the id.
    /// </summary>
    void Start()
    {
		// Use the name of the game object as the id.
		id = gameObject.name;
    }
}
