/*
 * Builds the "Main" level in code. LoadFirstScene registers Build as the "Main" level and creates
 * the loader that asks for it. Build makes four inactive roots (world, managers, camera centre,
 * UI) and fills each one: the map, the manager components, the game camera, the UI camera, the
 * menus, the HUD and the loading screen. It then wakes the roots together, hides every menu panel,
 * switches map loading off and calls Extras.Build last. The order matters: BuildMenus sets the
 * panel manager and main menu panel on GameController, and Menus.Build and Extras.Build read them
 * later.
 */
using UnityEngine;

/// <summary>
/// Builds the "Main" level as the game's scene held it: the managers, the objects the scripts find
/// by name, the cameras, and the menu panels and HUD with their controls wired to their handlers.
/// Art is blank.
/// </summary>
public static class MainLevel
{
    /// <summary>
    /// Both addresses are public statics, so they can be changed before Build runs; Build copies
    /// them into Configuration.
    /// </summary>
    public static string mapServerUrl = "http://127.0.0.1:8080/";
    public static string assetUrl = "http://127.0.0.1:8080/assets/";

    /// <summary>The first scene: its loader asks for the "Main" level, which Build makes.</summary>
    public static void LoadFirstScene()
    {
        // Engine.levels maps the level name to this method, so when MainSceneLoader asks for
        // "Main", Build runs.
        Engine.levels["Main"] = Build;
        new GameObject("Main Scene Loader").AddComponent<MainSceneLoader>();
    }

    public static void Build()
    {
        // Prefabs are registered first, before any component that loads them can wake.
        Prefabs.Register();

        // Roots are filled while inactive and woken together at the end, as a loaded scene is.
        GameObject world = Root("World");
        GameObject game = Root("Game");
        GameObject cameras = Root("Camera Center");
        GameObject ui = Root("UI");

        // World: the map and what lies on it.
        GameObject map = Ui.Node("Map", world.transform);
        // The map populator fills the map around whatever it follows; it is given the camera
        // centre below.
        map.AddComponent<MapServerNotifier>();
        MapPopulator populator = map.AddComponent<MapPopulator>();
        Ui.Node("MoveTarget", world.transform).AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse")) { name = "MoveTarget" };
        Ui.Node("Action Playlist Container", world.transform);

        // Managers.
        Configuration configuration = game.AddComponent<Configuration>();
        configuration.MapServerURL = mapServerUrl;
        configuration.AssetURL = assetUrl;
        configuration.DebugCommon = false;
        game.AddComponent<EventManager>();
        game.AddComponent<Talker>();
        game.AddComponent<PlatformOptions>();
        game.AddComponent<ApplicationState>();
        GameController controller = game.AddComponent<GameController>();
        controller.worldTransform = world.transform;
        game.AddComponent<GOMessageHandler>();
        game.AddComponent<ClientValueQuery>();
        game.AddComponent<ListHandler>();
        game.AddComponent<MaterialManager>();
        game.AddComponent<AIManager>();
        game.AddComponent<ShootTargets>();
        game.AddComponent<Shooting>();
        game.AddComponent<PathFinder>();
        game.AddComponent<CollisionData>();
        game.AddComponent<AssetBundleManager>();
        game.AddComponent<LODMeshManager>();
        game.AddComponent<PropsObjectPool>();
        game.AddComponent<LODGrid>();
        game.AddComponent<LocationService>();
        game.AddComponent<Pointer>();
        Ui.Node("Device", game.transform).AddComponent<DeviceInfo>();
        GameObject music = Ui.Node("Music", game.transform);
        AudioSource musicSource = music.AddComponent<AudioSource>();
        musicSource.clip = (AudioClip)Resources.Load("Audio/Music/Ambient");
        musicSource.loop = true;
        music.AddComponent<MusicHandler>();

        // The game camera looks down at the camera centre from behind and above.
        GameObject mainCamera = Ui.Node("Main Camera", cameras.transform);
        mainCamera.tag = "MainCamera";
        // The camera sits 20 up and 20 back and is pitched 45 degrees down, so its line of sight
        // passes through the camera centre at local (0,0,0).
        mainCamera.transform.localPosition = new Vector3(0f, 20f, -20f);
        mainCamera.transform.localRotation = Quaternion.Euler(45f, 0f, 0f);
        Camera gameCamera = mainCamera.AddComponent<Camera>();
        // GameCamera gets its cameraCenter before it wakes; it cannot wake until the "Camera
        // Center" root is activated at the end of Build.
        mainCamera.SetActive(false);
        GameCamera gameCameraScript = mainCamera.AddComponent<GameCamera>();
        gameCameraScript.cameraCenter = cameras.transform;
        mainCamera.SetActive(true);
        controller.mainCamera = gameCamera;
        populator.followObject = cameras;

        // UI: one camera for the menus and HUD, another for the loading screen.
        Ui.camera = Ui.Add<Camera>("UI Camera", ui.transform);
        Ui.camera.orthographic = true;
        // An orthographic size is half the view's height in world units, so one unit is one pixel.
        // On a 768-pixel-high screen the size is 384 and the view spans -384 to 384.
        Ui.camera.orthographicSize = Screen.height / 2.0f;
        Ui.camera.transform.localPosition = new Vector3(0f, 0f, -100f);
        // Ui.camera must be set here, because the menu, HUD and loading builders read it when they
        // create their widgets.
        Ui.camera.gameObject.AddComponent<UIManager>();

        // BuildMenus must come first: it sets controller.menuPanelManager and
        // controller.mainMenuPanel, and Menus.Build receives and reads them.
        BuildMenus(ui.transform, controller);
        Menus.Build(controller.menuPanelManager, controller);
        Hud.Build(ui.transform, world.transform);
        BuildLoadingScreen(ui.transform, gameCamera);

        // Components on these roots first wake here, after every reference between them has been
        // set.
        foreach (GameObject root in new[] { world, game, cameras, ui })
        {
            root.SetActive(true);
        }
        // Panels are hidden only after the UI root has woken, so each panel's components get their
        // wake with the rest and the menus still start hidden.
        foreach (UIPanelBase panel in controller.menuPanelManager.Panels)
        {
            panel.gameObject.SetActive(false);
        }
        // MapLoading.instance is read only after the UI root, which holds the loading screen, has
        // been activated.
        MapLoading.instance.SetMapLoading(false);
        // Extras.Build runs last because it finds "Loading Camera" and "Ingame GUI Panel" by name
        // and reads the GameCamera component, and all of them exist only by this point.
        Extras.Build(controller);
    }

    static GameObject Root(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    static void BuildMenus(Transform ui, GameController controller)
    {
        UIPanelManager menus = Ui.Add<UIPanelManager>("Menus", ui);
        // Build later walks this manager's Panels to hide them, and Menus.Build adds more panels
        // to it.
        controller.menuPanelManager = menus;

        UIPanel playLogin = Ui.Panel("Play Login Panel", menus);
        PlayLoginMenu playLoginMenu = playLogin.gameObject.AddComponent<PlayLoginMenu>();
        Ui.Button("Play Button", playLogin.transform, 0f, 40f, "PLAY", playLoginMenu, "PlayButtonPressed");
        Ui.Button("Login Button", playLogin.transform, 0f, -40f, "LOGIN", playLoginMenu, "LoginButtonPressed");
        controller.playLoginPanel = playLogin;

        UIPanel login = Ui.Panel("Login Panel", menus);
        Ui.Label("Logging In Label", login.transform, 0f, 0f, "Logging in...");
        controller.loginPanel = login;

        // Registration is built before the player info, because the Change Name Button below
        // targets controller.registrationHandler, which BuildRegistration sets.
        controller.registrationPanel = BuildRegistration(menus, controller);

        UIPanel mainMenu = Ui.Panel("Main Menu Panel", menus);
        controller.mainMenuPanel = mainMenu;

        // Player info shows on the main menu; its handler lives outside the panels so it runs always.
        PlayerInfo playerInfo = Ui.Add<PlayerInfo>("Player Info", ui);
        playerInfo.menuPanelManager = menus;
        playerInfo.infoRootObject = Ui.Node("Player Info Block", mainMenu.transform);
        // The player info block shows only while the main menu panel is the current one.
        playerInfo.infoEnabledPanels = new UIPanelBase[] { mainMenu };
        Transform info = playerInfo.infoRootObject.transform;
        // The title label hangs directly under the UI root, not inside the info block, so it stays
        // out of the block that PlayerInfo shows and hides.
        playerInfo.menuTitleLabel = Ui.Label("Menu Title Label", ui, 0f, 290f);
        playerInfo.moneyAmountLabel = Ui.Label("Money Label", info, -300f, 250f);
        playerInfo.killAmountLabel = Ui.Label("Kills Label", info, 0f, 250f);
        playerInfo.screenNameLabel = Ui.Label("Screen Name Label", info, 300f, 250f);
        playerInfo.changeableNameColor = Color.white;
        playerInfo.unchangeableNameColor = Color.grey;
        playerInfo.screenNameChangebutton = Ui.Button("Change Name Button", info, 300f, 200f, "CHANGE NAME",
            controller.registrationHandler, "ChangeNameButtonPressed");
        controller.playerInfo = playerInfo;
    }

    /// <summary>
    /// One panel serves registration, login and name change; RegistrationHandler sits beside the
    /// panels, so that it listens for the server's answers whichever panel is shown.
    /// </summary>
    static UIPanel BuildRegistration(UIPanelManager menus, GameController controller)
    {
        UIPanel panel = Ui.Panel("Registration Panel", menus);
        Transform p = panel.transform;
        // The handler's parent is the UI root, the parent of the "Menus" node.
        RegistrationHandler handler = Ui.Add<RegistrationHandler>("Registration", menus.transform.parent);
        controller.registrationHandler = handler;

        handler.titleLabel = Ui.Label("Title Label", p, 0f, 260f);
        handler.textLabel = Ui.Label("Text Label", p, 0f, 220f, "Create an account to save your progress.");
        handler.inputPlayerNameLabel = Ui.Label("Player Name Input Label", p, -250f, 120f, "Player name");
        handler.fieldPlayerName = Ui.Field("Player Name Field", p, 0f, 120f);
        handler.infoPlayerNameLabel = Ui.Label("Player Name Info Label", p, 0f, 90f);
        handler.inputEmailLabel = Ui.Label("Email Input Label", p, -250f, 40f, "E-mail");
        handler.fieldEmail = Ui.Field("Email Field", p, 0f, 40f);
        handler.infoEmailLabel = Ui.Label("Email Info Label", p, 0f, 10f);
        handler.inputPasswordLabel = Ui.Label("Password Input Label", p, -250f, -40f, "Password");
        // The trailing true marks this field as the password field; the other two fields leave it
        // unset.
        handler.fieldPassword = Ui.Field("Password Field", p, 0f, -40f, true);
        handler.infoPasswordLabel = Ui.Label("Password Info Label", p, 0f, -70f);
        handler.pleaseWaitLabel = Ui.Label("Please Wait Label", p, 0f, -110f);
        handler.registrationButton = Ui.Button("Registration Button", p, 0f, -160f, "", handler, "RegistrationButtonPressed");
        handler.passwordForgotButton = Ui.Button("Forgot Button", p, 200f, -160f, "Forgot password?", handler, "ForgotButtonPressed");
        handler.typeChangeButton = Ui.Button("Type Change Button", p, 0f, -210f, "", handler, "TypeChangeButtonPressed");
        // Back calls the panel manager's MoveBack, which returns to the panel shown before this
        // one.
        handler.backButton = Ui.Button("Back Button", p, -380f, -280f, "BACK", menus, "MoveBack");
        return panel;
    }

    static void BuildLoadingScreen(Transform ui, Camera gameCamera)
    {
        GameObject screen = Ui.Node("Loading Screen", ui);
        MapLoading loading = screen.AddComponent<MapLoading>();
        loading.uiCamera = Ui.Add<Camera>("Loading Camera", ui);
        loading.uiCamera.orthographic = true;
        loading.uiCamera.orthographicSize = Screen.height / 2.0f;
        loading.uiCamera.transform.localPosition = new Vector3(0f, 0f, -100f);
        Camera menuCamera = Ui.camera;
        // Ui.camera is switched to the loading camera for the widgets made here, so anything that
        // reads Ui.camera gets the loading camera.
        Ui.camera = loading.uiCamera;
        loading.mainGameCamera = gameCamera;
        loading.mainUiCamera = menuCamera;
        loading.progressBar = Ui.Bar("Loading Bar", screen.transform, 0f, -200f, 600f, 20f);
        loading.debugLoadingLabel = Ui.Label("Loading Debug Text", screen.transform, 0f, -160f);
        loading.destinationLabel = Ui.Label("Destination Label", screen.transform, 0f, -250f);
        Ui.Label("Loading Label", screen.transform, 0f, 0f, "Loading map...");
        // The menu camera is put back so later builders, such as Hud.Build and Extras.Build, see
        // it again as Ui.camera.
        Ui.camera = menuCamera;
    }
}
