/*
 * Drives one account screen in three modes (registration, login and name change), chosen by
 * screenType and applied by SetLayout. Start subscribes a result handler and an error handler for
 * each of the three FeralEvents, records where the fields start and lays the screen out; the
 * public SetupAs methods switch the mode later. A press of the main button checks the visible
 * fields, disables the buttons, sends the matching event through Talker and starts
 * WaitForResponse. The handlers report the outcome in pleaseWaitLabel and clear
 * waitingForResponse, which lets WaitForResponse refresh player info and re-enable the buttons.
 * Registration and login also keep the credentials in PlayerPrefs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class RegistrationHandler : MonoBehaviour {

	public enum ScreenType {
		Registration, Login, NameChange
	}
	
	/// <summary>
	/// Bounds are inclusive and checked only in NameChange mode: a 3-letter or 12-letter name
	/// passes, while "ab" (2) or a 13-letter name is rejected.
	/// </summary>
	private const int MIN_NAME_LENGTH = 3;
	private const int MAX_NAME_LENGTH = 12;
	/// <summary>
	/// Checked only in Registration mode; login sends whatever was typed.
	/// </summary>
	private const int MIN_PASSWORD_LENGTH = 4;

	private	const float MAX_RESPONSE_WAIT_TIME = 15.0f; // In seconds.
	
	/// <summary>
	/// Defaults to Registration, the enum's first value, until a SetupAs method or the type-change
	/// button sets it.
	/// </summary>
	private ScreenType screenType;
	
	public UIButton registrationButton;
	public SpriteText pleaseWaitLabel;
	
	public SpriteText titleLabel;
	public SpriteText textLabel;
	
	public UITextField fieldPlayerName;
	public UITextField fieldEmail;
	public UITextField fieldPassword;
	
	public SpriteText infoPlayerNameLabel;
	public SpriteText infoEmailLabel;
	public SpriteText infoPasswordLabel;
	
	public SpriteText inputPlayerNameLabel;
	public SpriteText inputEmailLabel;
	public SpriteText inputPasswordLabel;
	
	public UIButton passwordForgotButton;
	
	public UIButton typeChangeButton;
	
	public UIButton backButton;
	
	/// <summary>
	/// Each event is reused for every send, with its data replaced. Its ResultName and ErrorName
	/// are the event names Start subscribes the handlers to.
	/// </summary>
	private FeralEvent registerEvent = new FeralEvent("registration", "set");
	private FeralEvent loginEvent = new FeralEvent("newlogin", "set");
	private FeralEvent changeNameEvent = new FeralEvent("changename", "set");
	
	/// <summary>
	/// Set by the Send methods, cleared by any of the six result and error handlers, and polled
	/// each frame by WaitForResponse.
	/// </summary>
	private bool waitingForResponse = false;
	
	/// <summary>
	/// Captured once in Start. SetLayout moves the visible fields into these slots so they stack
	/// from the top slot down.
	/// </summary>
	Vector3 origPlayerNamePosition;
	Vector3 origEmailPosition;
	Vector3 origPasswordPosition;
	
	/// <summary>
	/// Kept from send time so RegistrationResponse stores the values that were actually sent, not
	/// whatever the fields hold when the reply arrives.
	/// </summary>
	private string emailName;
	private string hashedPassword;
	
	/// <summary>
	/// Positions must be read before SetLayout runs, because SetLayout moves the fields; read
	/// afterwards they would record the moved slots.
	/// </summary>
	private void Start() {
		EventManager.instance.AddListener(RegistrationResponse, registerEvent.ResultName());
		EventManager.instance.AddListener(RegistrationResponseError, registerEvent.ErrorName());

		EventManager.instance.AddListener(LoginResponse, loginEvent.ResultName());
		EventManager.instance.AddListener(LoginResponseError, loginEvent.ErrorName());
		
		EventManager.instance.AddListener(ChangeNameResponse, changeNameEvent.ResultName());
		EventManager.instance.AddListener(ChangeNameResponseError, changeNameEvent.ErrorName());
		
		origPlayerNamePosition = fieldPlayerName.transform.localPosition;
		origEmailPosition = fieldEmail.transform.localPosition;
		origPasswordPosition = fieldPassword.transform.localPosition;
		
		SetLayout();
	}
	
	/// <summary>
	/// Rebuilds the screen for the current screenType. Title and button texts come from the mode,
	/// then the switch shows, hides and moves fields. The calls after the switch hide the three
	/// info labels and the forgot button in every mode, which clears validation messages from a
	/// previous attempt.
	/// </summary>
	private void SetLayout() {
		pleaseWaitLabel.Hide(true);
		
		titleLabel.Text = screenType == ScreenType.Login ? GALocalization.Get("Login") :
			screenType == ScreenType.Registration ? GALocalization.Get("Register") :
			GALocalization.Get("Change Name");
		
		registrationButton.Text = screenType == ScreenType.Login ? GALocalization.Get("Login") :
			screenType == ScreenType.Registration ? GALocalization.Get("Register") :
			GALocalization.Get("Change");
		
		typeChangeButton.Text = screenType == ScreenType.Login ? GALocalization.Get("Create an account") :
			GALocalization.Get("Existing user");
		
		typeChangeButton.Hide(false);
		
		
		// Each delegate hides its field's info label as soon as the user interacts with that
		// field; OnDisable removes them.
		fieldPlayerName.AddInputDelegate(InputPlayerNameDelegate);
		fieldEmail.AddInputDelegate(InputEmailDelegate);
		fieldPassword.AddInputDelegate(InputPasswordDelegate);
		
		registrationButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);

		switch(screenType) {
		case ScreenType.Registration:
			fieldEmail.Hide(false);
			infoEmailLabel.Hide(false);
			inputEmailLabel.Hide(false);
			
			fieldPassword.Hide(false);
			infoPasswordLabel.Hide(false);
			inputPasswordLabel.Hide(false);
			
			fieldPlayerName.Hide(true);
			inputPlayerNameLabel.Hide(true);
			passwordForgotButton.Hide(true);
			
			// Email and password move up one slot each, into the player-name and email positions,
			// because the player-name field is hidden in this mode.
			fieldEmail.transform.localPosition = origPlayerNamePosition;
			fieldPassword.transform.localPosition = origEmailPosition;
			
			backButton.Hide(true);
			
			textLabel.Hide(false);
			break;
		
		case ScreenType.Login:
			fieldEmail.Hide(false);
			inputEmailLabel.Hide(false);
			fieldPassword.Hide(false);
			inputPasswordLabel.Hide(false);
			
			fieldPlayerName.Hide(true);
			inputPlayerNameLabel.Hide(true);
			passwordForgotButton.Hide(false);
			
			fieldEmail.transform.localPosition = origPlayerNamePosition;
			fieldPassword.transform.localPosition = origEmailPosition;
			
			backButton.Hide(false);
			
			textLabel.Hide(true);
			break;
		
		case ScreenType.NameChange:
			fieldPlayerName.Hide(false);
			inputPlayerNameLabel.Hide(false);
			// The name field takes the email slot, the second position, rather than its own.
			fieldPlayerName.transform.localPosition = origEmailPosition;
			
			typeChangeButton.Hide(true);
			passwordForgotButton.Hide(true);
			
			fieldEmail.Hide(true);
			infoEmailLabel.Hide(true);
			inputEmailLabel.Hide(true);
			
			fieldPassword.Hide(true);
			infoPasswordLabel.Hide(true);
			inputPasswordLabel.Hide(true);
			
			backButton.Hide(false);
			
			textLabel.Hide(true);
			break;
		}
		
		infoPlayerNameLabel.Hide(true);
		infoEmailLabel.Hide(true);
		infoPasswordLabel.Hide(true);
		passwordForgotButton.Hide(true);
		
		// typeChangeButton is laid out by its EZScreenPlacement, if it has one, before being
		// hidden.
		EZScreenPlacement screenPlacement = typeChangeButton.gameObject.GetComponent<EZScreenPlacement>();
		if(screenPlacement != null) {
			screenPlacement.PositionOnScreenRecursively();
		}
		typeChangeButton.Hide(true);
	}
	
	/// <summary>
	/// Public entry points: each sets the mode and rebuilds the layout at once.
	/// </summary>
	public void SetupAsRegistrationScreen() {
		GADebug.Log("SetupAsRegistrationScreen()");
		screenType = ScreenType.Registration;
		SetLayout();
	}
	
	public void SetupAsLoginScreen() {
		GADebug.Log("SetupAsLoginScreen()");
		screenType = ScreenType.Login;
		SetLayout();
	}
	
	public void SetupAsChangeNameScreen() {
		GADebug.Log("SetupAsChangeNameScreen()");
		screenType = ScreenType.NameChange;
		SetLayout();
	}
	
	/// <summary>
	/// Removes the delegates added by SetLayout so the fields stop calling into this component.
	/// </summary>
	private void OnDisable() {
		fieldPlayerName.RemoveInputDelegate(InputPlayerNameDelegate);
		fieldEmail.RemoveInputDelegate(InputEmailDelegate);
		fieldPassword.RemoveInputDelegate(InputPasswordDelegate);
	}
	
	/// <summary>
	/// Every check runs even after one fails, and ShowInfo overwrites the label, so the last
	/// failing check's message shows. For an empty password, length 0 &lt; 4 sets "Password too
	/// short.", then the empty check replaces it with "Password cannot be empty." Login mode has no
	/// checks here.
	/// </summary>
	private void RegistrationButtonPressed() {
		GADebug.Log("RegistrationButtonPressed()");
		
		infoPlayerNameLabel.Hide(true);
		infoEmailLabel.Hide(true);
		infoPasswordLabel.Hide(true);
		
		bool registrationIsInvalid = false;
		
		if(screenType == ScreenType.NameChange) {
			if(!Utils.IsValidPlayerName(fieldPlayerName.Content)) {
				ShowInfo(infoPlayerNameLabel, GALocalization.Get("Invalid characters in player name."));
				registrationIsInvalid = true;
			}
			if(fieldPlayerName.Content.Length < MIN_NAME_LENGTH) {
				ShowInfo(infoPlayerNameLabel, GALocalization.Get("Player name too short."));
				registrationIsInvalid = true;
			}
			if(fieldPlayerName.Content.Length > MAX_NAME_LENGTH) {
				ShowInfo(infoPlayerNameLabel, GALocalization.Get("Player name too long."));
				registrationIsInvalid = true;
			}
		}
		
		if(screenType == ScreenType.Registration) {
			if(!Utils.IsValidEmailAddress(fieldEmail.Content)) {
				ShowInfo(infoEmailLabel, GALocalization.Get("Please enter valid e-mail address."));
				registrationIsInvalid = true;
			}
			if(fieldPassword.Content.Length < MIN_PASSWORD_LENGTH) {
				ShowInfo(infoPasswordLabel, GALocalization.Get("Password too short."));
				registrationIsInvalid = true;
			}
			if(!Utils.IsStringAlphanumeric(fieldPassword.Content)) {
				ShowInfo(infoPasswordLabel, GALocalization.Get("Invalid characters in password."));
				registrationIsInvalid = true;
			}
			if(fieldPassword.Content.Equals(string.Empty)) {
				ShowInfo(infoPasswordLabel, GALocalization.Get("Password cannot be empty."));
				registrationIsInvalid = true;
			}
		}
		
		// Nothing is sent and the buttons stay enabled, so the user can correct the fields and
		// press again.
		if(registrationIsInvalid) {
			return;	
		}
		
		// The buttons stay disabled until WaitForResponse sees waitingForResponse cleared by a
		// result or error handler, or gives up waiting.
		registrationButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		typeChangeButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		passwordForgotButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		
		pleaseWaitLabel.Text = GALocalization.Get("Please wait...");
		pleaseWaitLabel.Hide(false);
		
		// The Send method sets waitingForResponse before WaitForResponse starts polling it.
		switch(screenType) {
		case ScreenType.Registration:
			SendRegistrationMessage();
			break;
			
		case ScreenType.Login:
			SendLoginMessage();
			break;
			
		case ScreenType.NameChange:
			SendChangeNameMessage();
			break;
		}
		
		// With no reply the wait ends after MAX_RESPONSE_WAIT_TIME.
		StartCoroutine(WaitForResponse());
	}
	
	/*------------------------------
	 * REGISTRATION
	 * -----------------------------*/
	
	private void SendRegistrationMessage() {
		// The password is hashed once; the same hash goes into the message and into hashedPassword
		// for storing on success.
		emailName = fieldEmail.Content;
		hashedPassword = FeralUtils.PasswordHash(fieldPassword.Content);
	
		Dictionary<object, object> dict = new Dictionary<object, object>();
	
		dict["email"] = fieldEmail.Content;
		dict["password"] = hashedPassword;
		
		registerEvent.data = dict;
		Talker.instance.SendMsg(registerEvent);
	
		waitingForResponse = true;
	}
	
	/// <summary>
	/// Credentials are saved only on success: the "user" key holds the email and the "pass" key
	/// holds the hash, not the typed password.
	/// </summary>
	private IEnumerator RegistrationResponse(IEvent ievent) {
		PlayerPrefs.SetString("user", emailName);
		PlayerPrefs.SetString("pass", hashedPassword);
		PlayerPrefs.Save();
		
		pleaseWaitLabel.Text = GALocalization.Get("Success.");
		ApplicationState.instance.canChangeScreenName = true;
		
		waitingForResponse = false;
		
		yield break;
	}
	
	/// <summary>
	/// The error reason replaces "Please wait..." only when it is a string; otherwise that text
	/// stays until WaitForResponse hides the label.
	/// </summary>
	private IEnumerator RegistrationResponseError(IEvent ievent) {
		FeralEvent fe = (FeralEvent)ievent;
		
		string reason = fe.data["reason"] as string;
		if(reason != null) {
			pleaseWaitLabel.Text = reason;
		}
		
		waitingForResponse = false;
		
		yield break;
	}
	
	/*------------------------------
	 * LOGIN
	 * -----------------------------*/
	
	private void SendLoginMessage() {
		// Login sends the hash mixed with Talker's current nonce, but PlayerPrefs stores the plain
		// hash. It is saved before any reply, so it is kept even if the login fails.
		Dictionary<object, object> dict = new Dictionary<object, object>();
		string passwd = FeralUtils.PasswordHash(fieldPassword.Content);
	
		dict["user"] = fieldEmail.Content;
		dict["passwd"] = FeralUtils.NoncedPassword(passwd, Talker.instance.nonce);

		PlayerPrefs.SetString("user", fieldEmail.Content);
		PlayerPrefs.SetString("pass", passwd);
		PlayerPrefs.Save();

		loginEvent.data = dict;
		Talker.instance.SendMsg(loginEvent);
		
		waitingForResponse = true;
	}
	
	/// <summary>
	/// The flag is cleared first; ApplicationState then receives the reply event for the screen
	/// name, is told auth is done and gets abortLogin set.
	/// </summary>
	private	IEnumerator LoginResponse(IEvent ievent) {
		pleaseWaitLabel.Text = GALocalization.Get("Success.");
		
		waitingForResponse = false;
		ApplicationState.instance.HandleScreenName((FeralEvent)ievent);
		ApplicationState.instance.AuthDone();
		
		ApplicationState.instance.abortLogin = true;
		
		yield break;
	}
	
	private IEnumerator LoginResponseError(IEvent ievent) {
		FeralEvent fe = (FeralEvent)ievent;
		
		string reason = fe.data["reason"] as string;
		if(reason != null) {
			pleaseWaitLabel.Text = reason;
		}
		
		waitingForResponse = false;
		
		yield break;
	}
	
	/*------------------------------
	 * NAME CHANGE
	 * -----------------------------*/
	
	private void SendChangeNameMessage() {
		// The account comes from the "user" key that a successful registration or any login
		// attempt saved.
		Dictionary<object, object> dict = new Dictionary<object, object>();
		
		dict["name"] = fieldPlayerName.Content;
		dict["user"] = PlayerPrefs.GetString("user");
		
		changeNameEvent.data = dict;
		Talker.instance.SendMsg(changeNameEvent);
		
		waitingForResponse = true;
	}
	
	/// <summary>
	/// The new name is read from the field when the reply arrives, so an edit made while waiting is
	/// what gets stored.
	/// </summary>
	private IEnumerator ChangeNameResponse(IEvent ievent) {
		pleaseWaitLabel.Text = GALocalization.Get("Success.");
		
		ApplicationState.instance.screenName = fieldPlayerName.Content;
		
		ApplicationState.instance.canChangeScreenName = false;

		waitingForResponse = false;
		
		yield break;
	}
	
	private IEnumerator ChangeNameResponseError(IEvent ievent) {
		FeralEvent fe = (FeralEvent)ievent;
		
		string reason = fe.data["reason"] as string;
		if(reason != null) {
			pleaseWaitLabel.Text = reason;
		}
		
		waitingForResponse = false;
		
		yield break;
	}
	
	/*------------------------------
	 * HELPERS
	 * -----------------------------*/
	
	private IEnumerator WaitForResponse() {
		// Polls once per frame. With no reply the loop ends after 15 seconds; either way player
		// info is refreshed, the label stays up 2 more seconds to be read, then it is hidden and
		// the buttons are re-enabled.
		float waitStart = Time.time;
		while(waitingForResponse && Time.time - waitStart < MAX_RESPONSE_WAIT_TIME) {
			yield return null;
		}
		
		GameController.instance.UpdatePlayerInfo();
		
		yield return new WaitForSeconds(2.0f);
		
		pleaseWaitLabel.Hide(true);
		registrationButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		typeChangeButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		passwordForgotButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
	}
	
	/// <summary>
	/// Shows the label before setting its text; calling it again on the same label replaces the
	/// message.
	/// </summary>
	private void ShowInfo(SpriteText infoLabel, string text) {
		infoLabel.Hide(false);
		infoLabel.Text = text;
	}
	
	/// <summary>
	/// Opens the password-recovery page in a web view titled with the localized text.
	/// </summary>
	private void ForgotButtonPressed() {
		GADebug.Log("ForgotButtonPressed()");
		
		Utils.ShowWebView(GALocalization.Get("Forgot password."), 
			"http://studio.example/?passwordForgot");
	}
	
	/// <summary>
	/// Toggles between Registration and Login. In NameChange mode screenType is left as is and only
	/// the layout is rebuilt.
	/// </summary>
	private void TypeChangeButtonPressed() {
		switch(screenType) {
		case ScreenType.Registration:
			screenType = ScreenType.Login;
			break;
		case ScreenType.Login:
			screenType = ScreenType.Registration;
			break;
		}
		
		SetLayout();
	}
	
	/// <summary>
	/// Only changes ApplicationState's play state; this screen's own mode is not touched here.
	/// </summary>
	private void ChangeNameButtonPressed() {
		ApplicationState.instance.playState = ApplicationState.PlayState.ChangeName;
	}
	
	/// <summary>
	/// The pointer info is ignored: any input event on the field hides its info label.
	/// </summary>
	private void InputPlayerNameDelegate(ref POINTER_INFO ptr) {
		infoPlayerNameLabel.Hide(true);
	}
	
	private void InputEmailDelegate(ref POINTER_INFO ptr) {
		infoEmailLabel.Hide(true);
	}
	
	private void InputPasswordDelegate(ref POINTER_INFO ptr) {
		infoPasswordLabel.Hide(true);
	}
}
