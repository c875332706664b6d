using UnityEngine;

// Script for objects that are added on clients. It creates a Location script for the
// given object and keeps the Location's position in sync with the object's transform.
public class ObjectAdder : MonoBehaviour
{
    public Location location;
    public string id;

    void Start()
    {
        // Create a Location script but don't update the position from the script.
        location = gameObject.AddComponent<Location>();
        location.updateDuringStart = false;
        location.updateTransform = false;
    }

    /// <summary>
    /// The Location follows the transform, not the other way round, since updateTransform is off.
    /// </summary>
    void Update()
    {
        // Rewritten every frame from the Unity position.
        location.pos = Location.UnityToWorld(transform.position);
    }
}
