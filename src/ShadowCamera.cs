/*
 * Owns the shadow-map render texture and the light camera that fills it. GameCamera calls
 * RenderShadowMap before it renders, which draws the scene with the replacement shader and stores
 * the light camera's projection and view matrices for ShadowMaterialConfigurator.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ShadowCamera : MonoBehaviour
{
    public static ShadowCamera instance = null;
    
    public Camera shadowCamera;
    public Transform lightTransform;
    public Shader shadowMapShader;
    public RenderTexture shadowMapTexture;
    public int shadowXRes = 512;
    public int shadowYRes = 512;

    public Matrix4x4 projectionMatrix;
    public Matrix4x4 worldToCameraMatrix;

    void Awake()
    {
        // Only the first instance creates a texture; later instances return early and create none.
        if (instance != null)
        {
            return;
        }

        instance = this;

        shadowMapTexture = new RenderTexture(shadowXRes, shadowYRes, 16, RenderTextureFormat.ARGB32);
        shadowMapTexture.filterMode = FilterMode.Bilinear;
        shadowMapTexture.useMipMap = false;
        shadowMapTexture.isCubemap = false;
        shadowMapTexture.anisoLevel = 0;
        shadowMapTexture.Create();
    }

    void OnDestroy()
    {
        if (shadowMapTexture != null)
        {
            shadowMapTexture.Release();
            // DestroyImmediate is used because the component also runs in edit mode, where Destroy
            // cannot be called.
            DestroyImmediate(shadowMapTexture);
        }
    }

    void Start()
    {
        shadowCamera.targetTexture = shadowMapTexture;
    }

    public void RenderShadowMap()
    {
        // An empty replacement tag renders every object with shadowMapShader.
        shadowCamera.RenderWithShader(shadowMapShader, string.Empty);
        projectionMatrix = shadowCamera.projectionMatrix;
        worldToCameraMatrix = shadowCamera.worldToCameraMatrix;
    }

    public RenderTexture GetShadowMapTexture()
    {
        return shadowMapTexture;
    }
}
