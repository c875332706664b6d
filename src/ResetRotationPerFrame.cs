/*
 * Each frame, overwrites the world rotation with rot, which is captured from the starting rotation
 * when useInitialRotation is set.
 */
using UnityEngine;

public class ResetRotationPerFrame : MonoBehaviour
{
    public bool useInitialRotation = false;

    public Quaternion rot = Quaternion.identity;

    void Start()
    {
        if (useInitialRotation)
        {
            rot = transform.rotation;
        }
    }

    void Update()
    {
        transform.rotation = rot;
    }
}
