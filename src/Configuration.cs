/*
 * Holds inspector-set settings on one scene object: debug flags, service addresses, building
 * materials and orientation. Once Awake runs, that object is reachable through the static cfg.
 * Awake picks the orientation from the screen aspect and records the render size, which
 * RenderCamera later halves and restores. Each frame, Update sets Time.timeScale from clientSpeed
 * and, when an FPS simulation level is chosen, stalls the main thread to lengthen the frame.
 */
using System;
using UnityEngine;
using System.Threading;

public class Configuration : MonoBehaviour
{
    /// <summary>
    /// Levels for the stall in Update: None adds nothing, and BadFPS, WorseFPS and HorribleFPS
    /// sleep the main thread 40, 60 or 80 ms on each Update call.
    /// </summary>
    public enum FPSSimulation
    {
        None,
        BadFPS,
        WorseFPS,
        HorribleFPS
    };

    public enum Orientation
    {
        Horizontal,
        Vertical
    };

    /// <summary>
    /// Each value maps to a Time.timeScale factor through GetClientSpeedMultiplier; for example,
    /// Quarter gives 0.25.
    /// </summary>
    public enum ClientSpeed
    {
        Normal,
        Half,
        Quarter,
        Tenth,
        Hundreth
    };

    public FPSSimulation fpsSimulation;
    public string AssetURL = "http://studio.example/assets";
    public string HelpURL = "http://othergame.example";
    public string MapServerURL = "http://203.0.113.10:8080/";
    public bool DebugCommon = true;
    public bool DebugDisplayWarnings = false;
    public bool DebugTCPEvents = false;
    public bool DebugGOMessageEvents = false;
    public bool DebugGOMessagePackages = false;
    public bool DebugGOMessagePackagesFull = false;
    public bool DebugGOMessageCache = false;
    public bool DebugActionHandler = false;
    public bool DebugAnimation = false;
    public bool DebugSounds = false;
    public bool DebugLocationServices = false;
    public bool DebugResourceSystem = false;
    public bool DebugListHandler = false;
    public bool DebugMap = false;
    public bool DebugMapMaterials = false;
    public bool DebugFontSystem = false;
    public bool DebugStateSync = false;
    public ClientSpeed clientSpeed = ClientSpeed.Normal;
    public bool enableDebugSerializationCache = false;
    public bool disableTileLOD = false;
    public bool enableMapEditMode = false;
    public bool skipTutorial = false;
    public bool enableMapCache = true;

    public Orientation orientation = Orientation.Horizontal;

    public Material[] buildingWallMaterials;
	public Material[] buildingBaseMaterials;
    public Material[] buildingRoofWallMaterials;
    public Material[] buildingRoofMaterials;

    public string CreditsURL = "http://studio.example/tank/credits.html";
    public string PrivacyPolicyURL = "http://studio.example/tank/privacypolicy.html";
    public string EULAURL = "http://studio.example/tank/EULA.html";
    public string HELPURL = "http://support.helpdesk.example";

    public string FEEDBACKURL = "http://support.helpdesk.example/anonymous_requests/new";

    /// <summary>
    /// Awake sets this to the last Configuration that awoke, and it stays null until then, so code
    /// reading it from its own Awake depends on script execution order.
    /// </summary>
    public static Configuration cfg = null;
    /// <summary>
    /// These static initializers read Screen when the type loads. Awake overwrites both, and
    /// RenderCamera replaces them with half the screen size while it is enabled.
    /// </summary>
    public static int renderWidth = Screen.width;
    public static int renderHeight = Screen.height;

    void Awake()
    {
        cfg = this;
        // Only a strictly wider screen counts as Horizontal, so a square screen is Vertical.
        orientation = Screen.width > Screen.height ? Orientation.Horizontal : Orientation.Vertical;

        renderWidth = Screen.width;
        renderHeight = Screen.height;
    }

    void Start()
    {
    }

    void Update()
    {
        // This runs every frame, so any other code that sets Time.timeScale is overwritten on the
        // next Update while this component is enabled.
        Time.timeScale = GetClientSpeedMultiplier(clientSpeed);

        if (fpsSimulation != FPSSimulation.None)
        {
            switch (fpsSimulation)
            {
                case FPSSimulation.BadFPS:
                    {
                        // Thread.Sleep blocks the main thread, so BadFPS adds at least 40 ms to
                        // every frame, which caps the rate at about 1000 / 40 = 25 fps or lower.
                        Thread.Sleep(40);
                        break;
                    }

                case FPSSimulation.WorseFPS:
                    {
                        Thread.Sleep(60);
                        break;
                    }

                case FPSSimulation.HorribleFPS:
                    {
                        Thread.Sleep(80);
                        break;
                    }
            }
        }
    }

    private float GetClientSpeedMultiplier(ClientSpeed speed)
    {
        switch (speed)
        {
            case ClientSpeed.Normal:
            {
                return 1.0f;
            }

            case ClientSpeed.Half:
            {
                return 0.5f;
            }

            case ClientSpeed.Quarter:
            {
                return 0.25f;
            }

            case ClientSpeed.Tenth:
            {
                return 0.1f;
            }

            case ClientSpeed.Hundreth:
            {
                 return 0.01f;
            }

            // This is reached only for a value outside the declared members, such as a cast
            // integer, and falls back to normal speed.
            default:
            {
                 return 1.0f;
            }
        }
    }
}
