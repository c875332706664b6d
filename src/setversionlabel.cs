/*
 * Finds the SpriteText on the same object and sets it to the localized "Version: " prefix followed
 * by Constants.clientVersion.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteText))]
public class SetVersionLabel : MonoBehaviour {
	
	public SpriteText versionLabel;
	
	void Start () {
		versionLabel = GetComponent<SpriteText>();
		versionLabel.Text = GALocalization.Get("Version: ") + Constants.clientVersion;
	}
}
