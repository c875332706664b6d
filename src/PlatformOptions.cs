using UnityEngine;

/// <summary>
/// The player's options, kept in PlayerPrefs under the keys that OptionsToggle and OptionsSlider
/// use, with the game's defaults while nothing is saved. A toggle stores 1 for on.
/// </summary>
public class PlatformOptions : MonoBehaviour
{
    public static PlatformOptions instance = null;

    public const string OPTION_SOUNDS = "OptionSounds";
    public const string OPTION_MUSIC = "OptionMusic";
    public const string OPTION_INVERT_X = "OptionInvertX";
    public const string OPTION_INVERT_Y = "OptionInvertY";
    public const string OPTION_SENSITIVITY = "OptionSensitivity";
    public const string OPTION_HIGH_SHADER_QUALITY = "OptionHighShaderQuality";
    public const string OPTION_HIGH_RENDER_QUALITY = "OptionHighRenderQuality";
    public const string OPTION_HIGH_QUALITY_TEXTURES = "OptionHighQualityTextures";
    public const string OPTION_BUILDING_LOD_LEVEL = "OptionBuildingLODLevel";
    public const string OPTION_BUILDING_DETAIL_LOD_LEVEL = "OptionBuildingDetailLODLevel";
    public const string OPTION_BUILDING_ROOF_LOD_LEVEL = "OptionBuildingRoofLODLevel";

    // Sensitivity 0.5, the slider's middle, gives GameCamera its default rotation sensitivity 1.5.
    private const float SENSITIVITY_SCALE = 3.0f;

    void Awake()
    {
        instance = this;
        // OptionsToggle shows an unsaved option as on, so the options that start off are saved.
        foreach (string option in new[] { OPTION_INVERT_X, OPTION_INVERT_Y })
        {
            if (!PlayerPrefs.HasKey(option))
            {
                SetInt(option, DefaultInt(option));
            }
        }
    }

    void Start()
    {
        SetShaderQuality();
        SetRenderCamera();
        SetTextureQuality();
    }

    public bool GetBoolean(string option)
    {
        return PlayerPrefs.GetInt(option, DefaultInt(option)) == 1;
    }

    public bool GetSoundsOn()
    {
        return GetBoolean(OPTION_SOUNDS);
    }

    public float GetFloat(string option)
    {
        return PlayerPrefs.GetFloat(option, DefaultFloat(option));
    }

    public void SetInt(string option, int value)
    {
        PlayerPrefs.SetInt(option, value);
    }

    public void SetSensitivity()
    {
        if (GameCamera.instance != null)
        {
            GameCamera.instance.rotationSensitivity = GetFloat(OPTION_SENSITIVITY) * SENSITIVITY_SCALE;
        }
    }

    /// <summary>
    /// Low quality caps the shader level, so that the shaders fall back to their simple versions.
    /// </summary>
    public void SetShaderQuality()
    {
        Shader.globalMaximumLOD = GetBoolean(OPTION_HIGH_SHADER_QUALITY) ? 1000 : 200;
    }

    /// <summary>
    /// HD rendering draws at the screen's size; otherwise RenderCamera draws at half size.
    /// </summary>
    public void SetRenderCamera()
    {
        RenderCamera renderCamera = (RenderCamera)FindObjectOfType(typeof(RenderCamera));
        if (renderCamera != null)
        {
            renderCamera.enabled = !GetBoolean(OPTION_HIGH_RENDER_QUALITY);
        }
    }

    /// <summary>
    /// Low quality textures are drawn from half-size mipmaps.
    /// </summary>
    public void SetTextureQuality()
    {
        QualitySettings.masterTextureLimit = GetBoolean(OPTION_HIGH_QUALITY_TEXTURES) ? 0 : 1;
    }

    private static int DefaultInt(string option)
    {
        switch (option)
        {
            case OPTION_INVERT_X:
            case OPTION_INVERT_Y:
                return 0;
            default:
                return 1;
        }
    }

    /// <summary>
    /// The building LOD levels are the material LOD levels that MapTileLOD compares against.
    /// </summary>
    private static float DefaultFloat(string option)
    {
        switch (option)
        {
            case OPTION_SENSITIVITY: return 0.5f;
            case OPTION_BUILDING_LOD_LEVEL: return 1.0f;
            case OPTION_BUILDING_DETAIL_LOD_LEVEL: return 2.0f;
            case OPTION_BUILDING_ROOF_LOD_LEVEL: return 1.0f;
            default: return 0.0f;
        }
    }
}
