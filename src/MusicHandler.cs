/*
 * Background music player built on one AudioSource. Awake caches the source, seeds the state from
 * playOnAwake and publishes itself as instance, so setting state or clip needs Awake to have run
 * first. The state setter drives the source directly, with Play gated by the music option; the
 * clip setter swaps the track and keeps playing only if the state is Play and music is enabled,
 * otherwise it falls back to Stop.
 */
using UnityEngine;

// There should be only one instance of this class throughout the whole game (from menu to battle).

public class MusicHandler : MonoBehaviour
{
    public static MusicHandler instance;
    
    public enum State
    {
        Stop,
        Play,
        Pause,
    }
    
    private State _state;
    public State state
    {
        get { return _state; }
        set
        {
            _state = value;
            
            switch (_state)
            {
                case State.Stop:
                    audioSource.Stop();
                    break;
                
                case State.Pause:
                    audioSource.Pause();
                    break;
                
                case State.Play:
                    // With music off the state still reads Play while the source is silent; the
                    // next non-null clip then resets it to Stop.
                    if(PlatformOptions.instance.GetBoolean(PlatformOptions.OPTION_MUSIC))
                    {
                        audioSource.Play();
                    }
                    break;
            }
        }
    }
    
    private AudioSource audioSource;
    public AudioClip clip
    {
        get
        {
            return audioSource.clip;
        }
        
        set
        {
            if(value!=null)
            {
                GADebug.Log("MusicHandler clip change. New="+value.name);

                audioSource.clip = value;

                // Play the clip only when the options are enabled, else stop it
                if ((PlatformOptions.instance.GetBoolean(PlatformOptions.OPTION_MUSIC)) && (_state == State.Play))
                {
                    GADebug.Log("MusicHandler Play:" + clip.name, GADebug.Set.Sounds);
                    audioSource.Play();
                }
                else
                {
                    // Only the backing field changes, so the state setter's Stop() call is
                    // skipped.
                    _state = State.Stop;
                }
            }
            else
            {
                // Clip is null, meaning there is no music!
                if(_state == State.Play)
                {
                    _state = State.Stop;
                    audioSource.Stop();
                    audioSource.clip = null;
                }
            }
        }
    }
    
    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        _state = (audioSource.playOnAwake) ? State.Play : State.Stop;
        instance = this;
    }
}
