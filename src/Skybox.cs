/*
 * Keeps the skybox under the attached object in X and Z at height 0, and sets the fog material's
 * render queue at start.
 */
using UnityEngine;

public class Skybox : MonoBehaviour
{
    public Transform attachedObject;
    public Material fogMaterial;
	public int fogRenderQueue = 2900;

    void Start()
    {
        if (attachedObject == null)
        {
            GADebug.Error("Skybox doesn't have any object attached!");
            // Disabling the component stops LateUpdate, which would otherwise read the missing
            // transform.
            enabled = false;
        }

		if (fogMaterial != null)
		{
			fogMaterial.renderQueue = fogRenderQueue;
		}
    }

    void LateUpdate()
    {
        // Scaling by (1, 0, 1) drops the height, so (5, 3, -2) becomes (5, 0, -2).
        transform.position = Vector3.Scale(attachedObject.position, new Vector3(1.0f, 0.0f, 1.0f));
    }
}
