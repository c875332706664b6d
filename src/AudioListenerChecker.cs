/*
 * Disables this object's AudioListener in Awake whenever more than one AudioListener is found in
 * the scene, leaving the others running.
 */
using UnityEngine;


public class AudioListenerChecker : MonoBehaviour
{
	public AudioListenerChecker()
	{
	}
	
	void Awake()
	{
		AudioListener[] listeners = FindObjectsOfType(typeof(AudioListener)) as AudioListener[];
		
		if(listeners.Length>1)
		{
			GADebug.Log("AudioListenerChecker: There is already an AudioListener. Disabling the one in battle scene.");
			gameObject.GetComponent<AudioListener>().enabled = false;
		}
	}
}
