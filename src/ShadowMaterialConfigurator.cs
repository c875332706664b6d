/*
 * Finds this object's child renderers whose material uses the Custom/Building ShadowMap shader and
 * binds the shared shadow map to them. Each frame it pushes them the matrix that maps world
 * positions to shadow-map texture coordinates.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShadowMaterialConfigurator : MonoBehaviour
{
    public ShadowCamera shadowCamera;

    private Matrix4x4 texMatrix;
    private List<Material> materials = new List<Material>();

    void Start()
    {
        // ShadowCamera.instance is read once here, after the Awake calls that set it have run.
        shadowCamera = ShadowCamera.instance;
        Renderer[] renderers = GetComponentsInChildren<Renderer>();

        foreach (Renderer renderer in renderers)
        {
            // renderer.material returns a per-renderer instance, so these edits touch only this
            // object's copies.
            if (renderer.material != null && renderer.material.shader.name == "Custom/Building ShadowMap")
            {
                materials.Add(renderer.material);
                renderer.material.SetTexture("_ShadowMap", shadowCamera.shadowMapTexture);
            }
        }

        // This bias matrix maps clip space -1..1 to 0..1 on each axis as v' = 0.5·v + 0.5, so -1
        // becomes 0.
        texMatrix = Matrix4x4.identity;
        texMatrix[0, 0] = 0.5f;
        texMatrix[1, 1] = 0.5f;
        texMatrix[2, 2] = 0.5f;
        texMatrix[0, 3] = 0.5f;
        texMatrix[1, 3] = 0.5f;
        texMatrix[2, 3] = 0.5f;
    }

    void Update()
    {
        if (shadowCamera == null)
        {
            return;
        }

        // The product applies the view matrix first, then the projection, then the bias to a
        // world-space point.
        Matrix4x4 shadowMatrix = texMatrix * shadowCamera.projectionMatrix * shadowCamera.worldToCameraMatrix;

        foreach (Material material in materials)
        {
            material.SetMatrix("ShadowMatrix", shadowMatrix);
        }
    }
}
