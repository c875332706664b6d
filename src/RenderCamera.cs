/*
 * Renders the listed game cameras into a half-resolution texture and blits it to the screen in
 * place of this camera's image. While enabled, it publishes the reduced size through
 * Configuration.renderWidth and renderHeight.
 */
using UnityEngine;

public class RenderCamera : MonoBehaviour
{
    public RenderTexture renderTexture;
    public RenderTextureFormat textureFormat;
    public Camera[] gameCameras;
    public Shader postProcessShader;

    public float fxBrightness = 1.0f;
    public float fxContrast;

    private Material m_postProcessMaterial;
    private Material postProcessMaterial
    {
        get
        {
            if (m_postProcessMaterial == null)
            {
                m_postProcessMaterial = new Material(postProcessShader);
                m_postProcessMaterial.hideFlags = HideFlags.DontSave;
            }

            return m_postProcessMaterial;
        }
    }

    void OnEnable()
    {
        // Only a null array is rejected; in that case the component removes itself instead of
        // rendering.
        if (gameCameras == null)
        {
            GADebug.Error("No game cameras set for RenderCamera.");
            Destroy(this);
            return;
        }

        // Integer division halves each side, so 1280×720 becomes 640×360, with a 16-bit depth
        // buffer.
        int width = Screen.width / 2;
        int height = Screen.height / 2;

        Configuration.renderWidth = width;
        Configuration.renderHeight = height;

        renderTexture = new RenderTexture(width, height, 16, textureFormat);
        
        foreach (Camera cam in gameCameras)
        {
            cam.targetTexture = renderTexture;
        }
    }

    void OnDisable()
    {
        if (renderTexture != null)
        {
            renderTexture.DiscardContents();
            Destroy(renderTexture);
        }

        foreach (Camera cam in gameCameras)
        {
            if (cam != null)
            {
                cam.targetTexture = null;
            }
        }

        // Restores the full screen size for code that reads these statics.
        Configuration.renderWidth = Screen.width;
        Configuration.renderHeight = Screen.height;
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // source is ignored; the shared texture the game cameras drew into is what reaches the
        // screen.
        Graphics.Blit(renderTexture, destination);
    }
}
