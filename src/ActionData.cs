using UnityEngine;

/*
 * ActionData attribute is used for specifying an action that should
 * be played when the object with this component is loaded
 */
public class ActionData : MonoBehaviour {

    public enum ProcessPriority {
        DefaultQueued,
        ProcessImmediately, //process this animation NOW (e.g. load and delete events)
        ProcessImmediatelyAndClear, //process now and forget all previous
    }

    /// <summary>
    /// Milliseconds: ActionHandler divides by 1000 to get seconds and overwrites this when
    /// durationFromAnimation is set.
    /// </summary>
    public int duration; //the duration of the action
    public bool durationFromAnimation;

    public ProcessPriority processPriority;

    public float creationTime = 0;
    public bool processing = false;

    public ActionData() {
    }

    public void Awake() {
        // Real time is unaffected by Time.timeScale. ActionHandler logs it alongside the current
        // time to show queueing delay.
        this.creationTime = Time.realtimeSinceStartup;
        this.durationFromAnimation = false;
    }

    void Start() {
        // Sent to this object and its ancestors. A missing ActionDataAdded handler is not an
        // error.
        SendMessageUpwards("ActionDataAdded", this, SendMessageOptions.DontRequireReceiver);
    }
}
