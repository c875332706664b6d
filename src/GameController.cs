using UnityEngine;

/// <summary>
/// The scene's main objects (the game camera and the "World" object) and the switching of the
/// menu panels through the scene's UIPanelManager.
/// </summary>
public class GameController : MonoBehaviour
{
    public static GameController instance = null;

    public Camera mainCamera;
    public Transform worldTransform;

    public UIPanelManager menuPanelManager;
    public UIPanelBase playLoginPanel;
    public UIPanelBase loginPanel;
    public UIPanelBase registrationPanel;
    public UIPanelBase mainMenuPanel;
    public UIPanelBase upgradePanel;
    public RegistrationHandler registrationHandler;
    public PlayerInfo playerInfo;

    void Awake()
    {
        instance = this;
        if (worldTransform == null)
        {
            worldTransform = GameObject.Find("World").transform;
        }
    }

    public void ShowPlayLoginMenu()
    {
        menuPanelManager.BringIn(playLoginPanel);
    }

    /// <summary>
    /// The screen shown while logging in with the saved credentials.
    /// </summary>
    public void ShowLoginScreen()
    {
        menuPanelManager.BringIn(loginPanel);
    }

    public void ShowLoginInputScreen()
    {
        menuPanelManager.BringIn(registrationPanel);
        registrationHandler.SetupAsLoginScreen();
    }

    public void ShowRegistrationScreen()
    {
        menuPanelManager.BringIn(registrationPanel);
        registrationHandler.SetupAsRegistrationScreen();
    }

    public void ShowChangeNameScreen()
    {
        menuPanelManager.BringIn(registrationPanel);
        registrationHandler.SetupAsChangeNameScreen();
    }

    public void ShowMainMenu()
    {
        menuPanelManager.BringIn(mainMenuPanel);
    }

    public void ShowUpgradeScreen()
    {
        menuPanelManager.BringIn(upgradePanel);
    }

    public void UpdatePlayerInfo()
    {
        if (playerInfo != null)
        {
            playerInfo.UpdateScreenName();
        }
    }
}
