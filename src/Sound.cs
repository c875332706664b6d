/*
 * Component sound player plus static one-shot helpers, both gated by the sounds option and loading
 * clips from Audio/Sfx/ through ResourceSystem. The component builds a separate AudioSource object
 * under GameController.instance.worldTransform in Start, then plays it at once, on loop, on
 * destroy or when Play is called. Each created object carries an AudioObjectManager, which
 * destroys it once its clip has played and stopped.
 */
using System;
using UnityEngine;

/*
----------------------------------

Sound/music component

Feautures:
- Three types of sounds: PlayOnStart, PlayOnDestroy, Looping
- Garbage collection
- Pitch
- Volume

Sound clip file is loaded from Audio/Sfx/

----------------------------------
*/

public class Sound : MonoBehaviour
{
    public enum Type
    {
        PlayOnStart = 0,
        PlayOnDestroy = 1,
        Looping = 2,
        PlayOnAction = 3
    }
    
    public Type type;
    public string clipName;
    public float volume;
    public float pitch;
    
    public const float _3D_AUDIO_MIN_DISTANCE = 0.5f;
    public const float _3D_AUDIO_MAX_DISTANCE = 22.0f;
    public bool audioReady;
    
    private GameObject audioSourceObject;
    private AudioSource audioSource;
    
    void Awake()
    {
        audioReady = false;
        // Awake runs during AddComponent and after serialized values load, so type and clipName
        // must be assigned after it and before Start; volume and pitch are not reset here.
        type = Type.PlayOnStart;
        clipName = String.Empty;
    }
    
    void Start()
    {
        // With sounds off no source is made and audioReady stays false, so later Play calls only
        // log an error.
        if(!PlatformOptions.instance.GetBoolean(PlatformOptions.OPTION_SOUNDS))	{ return; }

        GADebug.Log("Allocate audio: clipName="+clipName+" type="+type+" volume="+volume+" pitch="+pitch + " gametime=" + Time.time, GADebug.Set.Sounds);

        AudioClip audioClip = ResourceSystem.Load("Audio/Sfx/"+clipName) as AudioClip;
        if (audioClip == null) { GADebug.Error("Audio clip '" + clipName + "' not found!"); return; }
        
        audioSourceObject = new GameObject("Sound: " + audioClip.name);
        // The source copies this object's position once and is parented to the world transform
        // rather than to this object, so it does not follow it.
        audioSourceObject.transform.position = this.transform.position;
        audioSourceObject.transform.parent = GameController.instance.worldTransform;
        audioSource = audioSourceObject.AddComponent<AudioSource>();
        audioSource.clip = audioClip;
        audioSource.playOnAwake = false;
        audioSource.volume = volume;
        audioSource.pitch = pitch;
        audioSourceObject.AddComponent<AudioObjectManager>();
        
        if (this.type == Type.PlayOnStart) { Play(); }
        else if (this.type == Type.Looping) { PlayLoop(); }
        
        audioReady = true;
    }
    
    void OnDestroy()
    {
        // PlayOnDestroy works because the source object is not a child of this one and survives
        // its destruction.
        if (type == Type.PlayOnDestroy)
        {
            GADebug.Log("OnDestroy caused Play:" + clipName + " gametime=" + Time.time, GADebug.Set.Sounds);
            Play();
        }
        else if (type == Type.Looping)
        {
            GADebug.Log("OnDestroy caused Stop:" + clipName + " gametime=" + Time.time, GADebug.Set.Sounds);
            // Looping sources never stop on their own, so this Stop is what lets
            // AudioObjectManager destroy their object.
            if (audioSource != null) { audioSource.Stop(); }
        }
    }
    
    public void Play()
    {
        GADebug.Log("Play:" + clipName + " gametime=" + Time.time, GADebug.Set.Sounds);

        if (audioSource != null){ audioSource.Play(); }
        else { GADebug.Error("Unable to play sound " + clipName + ". Reason: audioClip==null"); }
    }
    
    public void PlayLoop()
    {
        GADebug.Log("PlayLoop:" + clipName + " gametime=" + Time.time, GADebug.Set.Sounds);
        
        if (audioSource != null) { audioSource.loop = true; audioSource.Play(); }
        else { GADebug.Error("Unable to play looped sound " + clipName + ". Reason: audioClip==null"); }
    }
    
    /* ===============
     * STATIC METHODS
     * =============== */
    
    public static void PlaySound(string clipName, float volume = 1.0f, float pitch = 1.0f, float delay = 0.0f)
    {
        // Plays at Vector3.zero with the same 3D settings as the overload below.
        PlaySound(clipName, Vector3.zero, volume, pitch, delay);
    }

    public static void PlaySound(string clipName, Vector3 position, float volume = 1.0f, float pitch = 1.0f, float delay = 0.0f)
    {
        if (!PlatformOptions.instance.GetBoolean(PlatformOptions.OPTION_SOUNDS))	{ return; }
        
        AudioClip audioClip = ResourceSystem.Load("Audio/Sfx/" + clipName) as AudioClip;
        if (audioClip == null) { GADebug.Error("Audio clip '" + clipName + "' not found!"); return; }
        
        GameObject audioSourceObject = new GameObject("Sound: " + audioClip.name);
        audioSourceObject.transform.position = position;
        audioSourceObject.transform.parent = GameController.instance.worldTransform;
        AudioSource source = audioSourceObject.AddComponent<AudioSource>();
        source.clip = audioClip;
        source.playOnAwake = true;
        source.volume = volume;
        source.pitch = pitch;
        // Unlike the component path, these sources use linear rolloff: full volume within 0.5
        // units, falling to silence at 22.
        source.minDistance = _3D_AUDIO_MIN_DISTANCE;
        source.maxDistance = _3D_AUDIO_MAX_DISTANCE;
        source.rolloffMode = AudioRolloffMode.Linear;
        audioSourceObject.AddComponent<AudioObjectManager>();
        // Play(ulong) takes its delay in samples, so seconds are multiplied by 44100: a delay of
        // 0.5 becomes 22050.
        source.Play((ulong)(44100.0f * delay));
    }
}
