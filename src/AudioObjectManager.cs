using UnityEngine;

// Destroy gameObject when it has finished playing the clip it has
public class AudioObjectManager : MonoBehaviour
{
    private AudioSource audioSource;
    private bool hasPlayed;
    
	void Start()
	{
        hasPlayed = false;
	    audioSource = GetComponent<AudioSource>();
	}

	void Update()
	{
        // Wait until playback has started at least once, so a source with a delayed start is not
        // destroyed before it plays.
        bool isPlaying = audioSource.isPlaying;
        
        if(isPlaying)
        {
            hasPlayed = true;
        }
        
        if(hasPlayed && !isPlaying)
        {
            Destroy(gameObject);
        }
	}
}
