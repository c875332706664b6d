using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Runs the flow from start to play: once the server's nonce has come the Play/Login menu shows;
/// Play logs in with the saved credentials, or shows the registration screen when none are saved;
/// a successful login starts the map loading, and the loaded map starts the play.
/// </summary>
public class ApplicationState : MonoBehaviour
{
    /// <summary>
    /// Ordered: LocationService waits until the state is at least Play, and a name change happens
    /// during play.
    /// </summary>
    public enum PlayState
    {
        Connecting,
        LoginMenu,
        LoggingIn,
        Loading,
        Play,
        ChangeName
    }

    public static ApplicationState instance = null;

    public PlayState playState = PlayState.Connecting;
    public bool continueLogin = false;
    public bool abortLogin = false;
    public bool canChangeScreenName = false;
    public string screenName = string.Empty;

    private PlayState stateBeforeNameChange = PlayState.Play;
    private FeralEvent loginEvent = new FeralEvent("newlogin", "set");

    void Awake()
    {
        instance = this;
    }

    IEnumerator Start()
    {
        EventManager.instance.AddListener(LoginError, loginEvent.ErrorName());

        while (Talker.instance.nonce == null)
        {
            yield return null;
        }

        playState = PlayState.LoginMenu;
        GameController.instance.ShowPlayLoginMenu();

        // A manual login through the login screen ends this flow.
        while (!continueLogin)
        {
            if (abortLogin)
            {
                yield break;
            }
            yield return null;
        }

        // Without saved credentials the player registers first; the registration saves them.
        if (!HasCredentials())
        {
            GameController.instance.ShowRegistrationScreen();
            while (!HasCredentials())
            {
                if (abortLogin)
                {
                    yield break;
                }
                yield return null;
            }
            GameController.instance.ShowLoginScreen();
        }

        playState = PlayState.LoggingIn;
        Dictionary<object, object> dict = new Dictionary<object, object>();
        dict["user"] = PlayerPrefs.GetString("user");
        dict["passwd"] = FeralUtils.NoncedPassword(PlayerPrefs.GetString("pass"), Talker.instance.nonce);
        loginEvent.data = dict;
        Talker.instance.SendMsg(loginEvent);
    }

    private bool HasCredentials()
    {
        return PlayerPrefs.GetString("user") != string.Empty && PlayerPrefs.GetString("pass") != string.Empty;
    }

    void Update()
    {
        if (playState == PlayState.ChangeName)
        {
            GameController.instance.ShowChangeNameScreen();
            playState = stateBeforeNameChange;
        }
        else
        {
            stateBeforeNameChange = playState;
        }
    }

    /// <summary>
    /// A refused login with the saved credentials leads to the login screen, which shows the reason.
    /// </summary>
    private IEnumerator LoginError(IEvent ievent)
    {
        if (playState == PlayState.LoggingIn)
        {
            string reason = ((FeralEvent)ievent).data["reason"] as string;
            GADebug.Warning("Login with the saved credentials failed: " + reason);
            playState = PlayState.LoginMenu;
            GameController.instance.ShowLoginInputScreen();
            if (reason != null)
            {
                GameController.instance.registrationHandler.pleaseWaitLabel.Text = reason;
                GameController.instance.registrationHandler.pleaseWaitLabel.Hide(false);
            }
        }
        yield break;
    }

    /// <summary>
    /// The login result names the player and tells whether the name may still be changed.
    /// </summary>
    public void HandleScreenName(FeralEvent ev)
    {
        screenName = ev.data.ContainsKey("screen_name") ? (string)ev.data["screen_name"] : string.Empty;
        canChangeScreenName = ev.data.ContainsKey("can_change_name") && (bool)ev.data["can_change_name"];
        GameController.instance.UpdatePlayerInfo();
    }

    public void AuthDone()
    {
        playState = PlayState.Loading;
        GameController.instance.ShowMainMenu();
        MapLoading.instance.StartMapLoading();
        DeviceInfo.SendDeviceInfoToServer();
    }

    public void PlayerReady(bool ready)
    {
        if (ready)
        {
            playState = PlayState.Play;
        }
        else if (playState == PlayState.Play)
        {
            playState = PlayState.Loading;
        }
    }
}
