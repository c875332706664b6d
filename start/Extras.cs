using UnityEngine;

/// <summary>
/// The rest of the Main level: the sun, sky, shadow and render cameras round the game camera, the
/// audio listener, the version label, the FPS counter, the typewriter message, the UI layout
/// helpers, and the prefabs that the server's components load. Art is blank.
/// </summary>
public static class Extras
{
    public static void Build(GameController controller)
    {
        Register();
        Camera gameCamera = controller.mainCamera;
        Transform world = controller.worldTransform;
        Transform cameras = gameCamera.transform.parent;
        Transform ui = Ui.camera.transform.parent;

        // The game camera hears for the level, unless another scene already has a listener.
        gameCamera.gameObject.AddComponent<AudioListener>();
        gameCamera.gameObject.AddComponent<AudioListenerChecker>();

        Quaternion sunRotation = Quaternion.Euler(60f, -30f, 0f);
        Light sun = Ui.Add<Light>("Sun", world);
        sun.type = LightType.Directional;
        sun.transform.rotation = sunRotation;

        // The sky follows the game camera over the ground; its fog draws after the map.
        GameObject sky = Inactive("Skybox", world);
        sky.AddComponent<MeshFilter>();
        sky.AddComponent<MeshRenderer>();
        Skybox skybox = sky.AddComponent<Skybox>();
        skybox.attachedObject = gameCamera.transform;
        skybox.fogMaterial = (Material)Resources.Load("Materials/Fog");
        sky.SetActive(true);

        // The shadow map is drawn from the sun's side before the game camera renders.
        GameObject shadow = Inactive("Shadow Camera", cameras);
        shadow.transform.localPosition = sunRotation * new Vector3(0f, 0f, -100f);
        shadow.transform.rotation = sunRotation;
        Camera shadowView = shadow.AddComponent<Camera>();
        shadowView.orthographic = true;
        shadowView.orthographicSize = 40f;
        shadowView.enabled = false;
        ShadowCamera shadowCamera = shadow.AddComponent<ShadowCamera>();
        shadowCamera.shadowCamera = shadowView;
        shadowCamera.lightTransform = sun.transform;
        shadowCamera.shadowMapShader = Shader.Find("Custom/ShadowMap");
        gameCamera.GetComponent<GameCamera>().shadowCamera = shadowCamera;
        shadow.SetActive(true);

        // Draws the game camera at half size, unless the options ask for high render quality.
        GameObject render = Inactive("Render Camera", cameras);
        Camera renderView = render.AddComponent<Camera>();
        renderView.cullingMask = 0;
        renderView.depth = 10f;
        RenderCamera renderCamera = render.AddComponent<RenderCamera>();
        renderCamera.gameCameras = new Camera[] { gameCamera };
        renderCamera.postProcessShader = Shader.Find("Custom/PostProcess");
        render.SetActive(true);

        foreach (Camera uiCamera in new[] { Ui.camera, ui.Find("Loading Camera").GetComponent<Camera>() })
        {
            OrthoCameraSetup ortho = uiCamera.gameObject.AddComponent<OrthoCameraSetup>();
            ortho.orthoCamera = uiCamera;
            ortho.automaticOrthoSize = true;
        }
        ui.Find("Ingame GUI Panel").gameObject.AddComponent<HorizontalScale>();
        GameObject background = Ui.Add<AutoSprite>("Loading Background", ui.Find("Loading Screen")).gameObject;
        background.transform.localPosition = new Vector3(0f, 0f, 10f);
        background.AddComponent<SetFullScreenScale>();

        SpriteText version = Ui.Label("Version Label", Corner("Version Corner", controller.mainMenuPanel.transform, CustomAlign.HorizontalAlignment.Right, CustomAlign.VerticalAlignment.Bottom), -90f, 16f);
        version.gameObject.AddComponent<SetVersionLabel>();

        FPSCounter fps = Corner("FPS Counter", ui, CustomAlign.HorizontalAlignment.Left, CustomAlign.VerticalAlignment.Top).gameObject.AddComponent<FPSCounter>();
        fps.fpsAvgText = Ui.Label("FPS Label", fps.transform, 40f, -12f);

        TypewriterText typewriter = Ui.Add<TypewriterText>("Typewriter", ui);
        typewriter.label = Ui.Label("Typewriter Label", typewriter.transform, 0f, 150f);
    }

    /// <summary>The prefabs that the components load, or that the server names for them.</summary>
    static void Register()
    {
        Resources.RegisterPrefab("Prefabs/Effects/APS Effect", go =>
        {
            go.AddComponent<ParticleSystem>().loop = true;
            go.AddComponent<MeshRenderer>();
        });
        // A row of the PvP scores, its labels set before PlayerScore wakes.
        Resources.RegisterPrefab("Prefabs/GUI/Player Score", go =>
        {
            PlayerScore score = go.AddComponent<PlayerScore>();
            score.nameLabel = Ui.Label("Name Label", go.transform, -100f, 0f);
            score.scoreLabel = Ui.Label("Score Label", go.transform, 100f, 0f);
        });
    }

    static GameObject Inactive(string name, Transform parent)
    {
        GameObject go = Ui.Node(name, parent);
        go.SetActive(false);
        return go;
    }

    /// <summary>A node that CustomAlign pins to a corner of the screen, for what sits beside it.</summary>
    static Transform Corner(string name, Transform parent, CustomAlign.HorizontalAlignment horizontal, CustomAlign.VerticalAlignment vertical)
    {
        CustomAlign align = Ui.Add<CustomAlign>(name, parent);
        align.horizontalAlignment = horizontal;
        align.verticalAligment = vertical;
        align.doHorizontal = true;
        align.doVertical = true;
        return align.transform;
    }
}
