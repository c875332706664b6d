/*
 * Types an upper-cased message into a label one character at a time, then clears and hides the
 * label after leaveOnScreen seconds.
 */
using UnityEngine;
using System.Collections;

public class TypewriterText : MonoBehaviour {

	public SpriteText label;
	public int index = 0;
	
	private string _message = string.Empty;
	public float leaveOnScreen = 10;
	
	public string message {
		get { return _message; }
		// Assigning a message restarts the whole sequence, cancelling any typing or pending
		// removal.
		set { 
			_message = value;
			
			// Change text to upper case.
			_message = _message.ToUpper();
			index = 0;
			label.gameObject.active = true;
			label.Text = string.Empty;
			// Stopping by name works because both coroutines are started by name.
			StopCoroutine("RemoveText");
			StopCoroutine("TypeText");
			StartCoroutine("TypeText");
			GADebug.Log("TypewriterText Message received " + _message);
		}	
	}
	
	private void Start() {
		label.gameObject.active = false;
		label.Text = string.Empty;
	}
	
	IEnumerator TypeText() {
		// Example: "HI, YOU" is 7 characters with one comma, taking 6 × 0.08 + 2 = 2.48 seconds to
		// type.
		while(index < message.Length) {
			label.Text += message[index];
			
			// Custom delay for some characters.
			if(message[index] == '.' || message[index] == '?' || message[index] == '!' || message[index] == ',') {
				yield return new WaitForSeconds(2.0f);
			}
			else {
				yield return new WaitForSeconds(0.08f);
			}

			index++;
		}
		StartCoroutine("RemoveText");
	}
	
	IEnumerator RemoveText() {
		// If a new message arrives during this wait, the setter stops it and the new text is not
		// cleared early.
		yield return new WaitForSeconds(leaveOnScreen);
		index = 0;
		label.Text = string.Empty;
		label.gameObject.active = false;
	}
}
