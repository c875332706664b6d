/*
 * Toggles the game camera's invertY flag when the button is pressed and shows the current state as
 * button text; nothing changes if there is no GameCamera instance.
 */
using UnityEngine;

public class InvertY : MonoBehaviour
{
	public UIButton button;

	void Awake ()
	{
		button = GetComponent<UIButton>();
		UpdateButtonText();
	}

	public void ButtonPressed()
	{
		Debug.Log("Pressed");
		if (GameCamera.instance != null)
		{
			GameCamera.instance.invertY = !GameCamera.instance.invertY;
			UpdateButtonText();
		}
	}

	void UpdateButtonText()
	{
		if (GameCamera.instance != null)	
		{
			if (GameCamera.instance.invertY)
			{
				button.Text = "Invert Y: yes";
			}
			else
			{
				button.Text = "Invert Y: no";
			}
		}
	}
}
