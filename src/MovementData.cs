using System;
using UnityEngine;

/*
 * MovementData component is used for controlling the objects transform
 * This class is read by ActionHandler when creating new ActionObjects from
 * newly loaded objects
 */
[RequireComponent(typeof(ActionData))]
public class MovementData : MonoBehaviour {
    public enum Type {
        Stay,
        MoveTo,
        MoveCloseTo,
    }
    public Type type;
    /// <summary>
    /// Resolved through Utils.FindGameObjectFromHierarchyString each time a movement starts.
    /// </summary>
    public string targetId;

    public Vector3 velocity;

    /// Values updated at runtime ///
    public GameObject target;

    /// <summary>
    /// Start pose captured by StartMovement. Position and facing are interpolated from it.
    /// </summary>
    public Vector3 origPosition;
    public Vector3 origLookAt;
    public float origAngle;
}
