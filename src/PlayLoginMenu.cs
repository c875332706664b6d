/*
 * Play opens the login screen and sets continueLogin; Login opens the login input screen.
 */
using UnityEngine;

public class PlayLoginMenu : MonoBehaviour {
	
	void PlayButtonPressed () {
    GameController.instance.ShowLoginScreen();
    ApplicationState.instance.continueLogin = true;
  }
	
	void LoginButtonPressed () {
    GameController.instance.ShowLoginInputScreen();
  }
}
