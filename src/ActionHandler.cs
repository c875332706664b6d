/*
 * Plays queued or immediate actions (animation, movement toward a target, sound) for game objects
 * that carry an ActionData component. Each frame Update calls CheckActionData, which enqueues the
 * handler's own object once and moves it under a shared playlist container. Queued actions run one
 * at a time from the head of actionObjects, each through a ProcessAction coroutine that starts
 * animation, movement and sound, drives UpdateMovement with a 0..1 progress value until the
 * duration ends, and then destroys the action's object. Immediate priorities bypass the queue, and
 * the clearing priority first stops every coroutine and destroys everything queued.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
 * ActionHandler class is used for handling actions in the locations. It plays
 * animations, movements and sounds for new objects. Each asset must have an
 * ActionData -component and may have AnimationData, MovementData and Sound
 * -components. When an object with an ActionData -component is found, an
 * action is queued or started for it.
 * 
 * The ActionHandler only searches for action components directly attached to
 * the asset, not within child components.
 */
public class ActionHandler : MonoBehaviour {
    /// <summary>
    /// Set once the handler's own object has been enqueued, so CheckActionData adds it only one
    /// time even though it runs every frame.
    /// </summary>
    bool actionStarted = false;

    protected class ActionObject {
        public bool processing;
        public bool finished;

        public GameObject go;
        public GameObject parent;

        public ActionData actionData;
        public MovementData movementData;
        public AnimationData animationData;
        public Sound soundData;

        public ActionObject() {
            this.processing = false;
            this.finished = false;
        }
    }

    /// <summary>
    /// FIFO queue of DefaultQueued actions; only index 0 is ever processed, and immediate-priority
    /// actions never enter it.
    /// </summary>
    protected List<ActionObject> actionObjects = new List<ActionObject>();
    /// <summary>
    /// Lets a subclass turn off the per-frame self check in CheckActionData.
    /// </summary>
    protected bool checkActionData = true;

    /*
    * Destroy all allocated actions
    */
    protected void DestroyAllActions() {
        // This also destroys the head action while it is running; callers stop coroutines first so
        // it does not keep touching the destroyed object.
        foreach (ActionObject ao in this.actionObjects) {
            Destroy(ao.go);
        }
        this.actionObjects.Clear();
    }

    // Cached reference to a parent container for spawned actions
    protected static GameObject actionPlaylistContainer = null;

    void Start() {
        // The container is static, so it is looked up once and shared by all handlers; if none is
        // found, objects are later parented to the scene root.
        if (actionPlaylistContainer == null) {
            actionPlaylistContainer = GameObject.Find("Action Playlist Container");
        }

        CheckActionData();
    }

    void OnDisable() {
        //check if script is disabled. Cancel all ongoing processes
        StopAllCoroutines();
        // Queued objects are destroyed here, so an action interrupted by disabling never sets
        // finished and never plays.
        DestroyAllActions();
    }

	/**
     * Check if this gameobject has any ActionData
     * 
     * We expect only small number of ActionHandler components (less than 10
     * at a time) as this code is run during each update
     */
    protected void CheckActionData() {
        if (this.checkActionData && !this.actionStarted && GetComponent<ActionData>() != null) {
            AddObject(this.gameObject, this.gameObject);
            // Reparenting happens after AddObject, which has already read the Animation from this
            // object's own hierarchy.
            this.transform.parent = actionPlaylistContainer == null ? null : actionPlaylistContainer.transform;
            this.actionStarted = true;
        }
    }

    protected virtual void Update() {
        CheckActionData();

        //handle objects in the queue
        if (this.actionObjects.Count > 0) {

            // A finished head is removed and the next one is started in the same frame, so queued
            // actions follow each other without a one-frame gap.
            if (this.actionObjects[0].finished) { //remove finished objects
                this.actionObjects.RemoveAt(0);

                //start processing next action
                if (this.actionObjects.Count > 0) {
                    StartCoroutine(ProcessAction(this.actionObjects[0]));
                }
            }
            else if (!this.actionObjects[0].processing) {
                // Starts the head action only once; ProcessAction sets processing right away,
                // which keeps later frames from starting it again.
                StartCoroutine(ProcessAction(this.actionObjects[0]));
            }
        }
    }

    protected void AddObject(GameObject go, GameObject parent) {
        if (parent == null) {
            GADebug.Error("Adding action with null parent. Maybe the parent was not set correctly?");
        }

        ActionObject ao = new ActionObject();
        ao.go = go;
        ao.parent = parent;
        ao.actionData = go.GetComponent<ActionData>();
        ao.movementData = go.GetComponent<MovementData>();
        ao.animationData = go.GetComponent<AnimationData>();
        ao.soundData = go.GetComponent<Sound>();

        // Duration is kept in milliseconds, so a 2.5 s clip gives 2500. It is reset to 0 first, so
        // a missing AnimationData or clip leaves no wait at all.
        if (ao.actionData.durationFromAnimation) {
            ao.actionData.duration = 0;

            if(ao.animationData == null) {
                GADebug.Error("ActionData.durationFromAnimation set to true, but no AnimationData component attached! Setting duration to zero.");

            } else {
                // The Animation is looked up under the parent, not the action object, and is
                // assumed to exist there.
                Animation anim = ao.parent.GetComponentInChildren<Animation>();
                AnimationState state = anim[ao.animationData.animationName];
                if (state == null) {
                    GADebug.Warning("Failed to get duration from animation data. Reason: Animation doesn't exist! parent=" + parent.name +
                        " animName=" + ao.animationData.animationName + ". Setting duration to zero.");
                } else {
                    ao.actionData.duration = (int)(state.length * 1000f);
                }
            }
        }

        GADebug.Log("Add action: "+ 
            " parent=" + parent.name +
            " action=" + go.name + 
            " priority=" + ao.actionData.processPriority +
            " queueSize=" + this.actionObjects.Count +
            " duration=" + ao.actionData.duration +
            " ..fromAnim=" + ao.actionData.durationFromAnimation +
            " time=" + go.GetComponent<ActionData>().creationTime +
            " curTime=" + Time.realtimeSinceStartup
            , GADebug.Set.ActionHandler);

        //process instantly if this action is not to be queued
        ActionData.ProcessPriority priority = ao.actionData.processPriority;
        if(priority == ActionData.ProcessPriority.ProcessImmediately) {
            // Runs alongside whatever the queue is doing; this action is not tracked in
            // actionObjects, so DestroyAllActions does not reach it.
            StartCoroutine(ProcessAction(ao));

        } else if (priority == ActionData.ProcessPriority.ProcessImmediatelyAndClear) {
            // Stops the current head action, any immediate actions and pending sound waits before
            // the queue is emptied.
            StopAllCoroutines();
            DestroyAllActions();
            StartCoroutine(ProcessAction(ao));

        } else {
            this.actionObjects.Add(ao); 
        }
    }

    protected IEnumerator ProcessAction(ActionObject ao) {
        GADebug.Log("Start Action: " + 
            " parent=" + ao.parent.name +
            " action=" + ao.go.name +
            " time=" + Time.realtimeSinceStartup +
            " duration=" + ao.actionData.duration / 1000f
            , GADebug.Set.ActionHandler);

        // Setting processing right away keeps Update from starting this head action a second time
        // while the coroutine is still running.
        ao.processing = true;
        StartAnimation(ao);
        StartMovement(ao);
        StartSound(ao);

        //wait till duration passed
        if (ao.actionData.duration > 0) {
            // Progress advances with the scaled Time.deltaTime, so pausing or scaling time
            // stretches the action.
            float timePassed = 0;
            float realDuration = ao.actionData.duration / 1000f;
            while (timePassed < realDuration) {
                // n is the fraction of the duration that has passed. With 1000 ms and frames of
                // 0.25 s, the loop passes 0, 0.25, 0.5 and 0.75.
                float n = timePassed / realDuration;
                UpdateMovement(ao, n);

                timePassed += Time.deltaTime;
                yield return null;
            }
            // The loop exits before n reaches 1, so this final call puts the movement at its end
            // pose.
            UpdateMovement(ao, 1);
        }

        GADebug.Log("Action finished: parent=" + ao.parent.name + " action=" + ao.go.name + " time=" + Time.realtimeSinceStartup, GADebug.Set.ActionHandler);

        // When the action is the handler's own object, this removes the handler as well. finished
        // is what lets Update dequeue a queued action.
        Destroy(ao.go);
        ao.finished = true;
        yield break;
    }

    protected void StartAnimation(ActionObject ao) {
        if (ao.animationData == null) {
            return;
        }

        Animation animation = ao.parent.GetComponentInChildren<Animation>();
        AnimationData ad = ao.animationData;
        string animationName = ad.animationName;

        GADebug.Log("Attempt to play animation: '" + animationName + "' for object " + ao.parent.name + ". PlayType=" + ad.playType + " WrapType=" + ad.wrapType, GADebug.Set.Animation);

        // An animation that is already playing is left alone and keeps its current speed and wrap
        // settings.
        if (animation.IsPlaying(animationName)) {
            return;
        }

        AnimationState state = animation[animationName];		

        if (state == null) {
            GADebug.Warning("Couldn't find animation named " + animationName + " from object " + ao.parent.name, GADebug.Set.Animation);
            return;
        }

        state.speed = 1;
        if (ad.normalizeSpeed) {
            // Stretches the clip to the action duration. A 3 s clip with a 1500 ms duration plays
            // at speed 2.
            state.speed = state.length / (ao.actionData.duration / 1000f);
        }

        switch (ad.wrapType) {
            case AnimationData.WrapType.Default:
                state.wrapMode = WrapMode.Default;
                break;
            case AnimationData.WrapType.Once:
                state.wrapMode = WrapMode.Once;
                break;
            case AnimationData.WrapType.PingPong:
                state.wrapMode = WrapMode.PingPong;
                break;
            case AnimationData.WrapType.Loop:
                state.wrapMode = WrapMode.Loop;
                break;
            case AnimationData.WrapType.Clamp: 
                // Clamp maps to ClampForever, so the last frame is held after the clip ends.
                state.wrapMode = WrapMode.ClampForever;
                break;
        }

        switch (ad.playType) {
            case AnimationData.PlayType.Cut:
                animation.Play(animationName);
                break;
            case AnimationData.PlayType.Smooth:
                animation.CrossFade(animationName);
                break;
            case AnimationData.PlayType.Blend:
                animation.Blend(animationName);
                break;
        }
    }

    protected void StartMovement(ActionObject ao) {
        MovementData md = ao.movementData;
        if(md == null) {
            return;
        }

        // The target is resolved again each time an action starts and is stored on MovementData
        // for UpdateMovement to use.
        md.target = Utils.FindGameObjectFromHierarchyString(md.targetId);
        if (md.target == null)
        {
            GADebug.Warning("Cannot start movement, no target found. TargetId='" + md.targetId + "'", GADebug.Set.ActionHandler);
            return;
        }
      
        switch (md.type) {
            case MovementData.Type.Stay:
                if (ao.actionData.duration == 0) {
                    // With no duration, UpdateMovement never runs, so the parent is turned to face
                    // the target at once.
                    ao.parent.transform.LookAt(md.target.transform);
                }else{
                    // The starting pose is saved so that each UpdateMovement frame can measure
                    // direction and position from the same origin.
                    md.origPosition = ao.parent.transform.position;
                    md.origLookAt = ao.parent.transform.forward;
                    md.origAngle = ao.parent.transform.eulerAngles.y;
                }
                break;
            case MovementData.Type.MoveTo:
            case MovementData.Type.MoveCloseTo:
                md.origPosition = ao.parent.transform.position;
                md.origLookAt = ao.parent.transform.forward;
                md.origAngle = ao.parent.transform.eulerAngles.y;
                break;
        }
    }

    protected void UpdateMovement(ActionObject ao, float n) {
        MovementData md = ao.movementData;
        // A null target means StartMovement failed or returned early, so there is nothing to move
        // toward.
        if (md == null || md.target == null) {
            return;
        }

        //always smoothly turn the shape towards the target. Faster then we move there
        float t = n;
        if(md.type != MovementData.Type.Stay) {
            // Moving types finish turning by the halfway point. At n = 0.25, t = 0.5.
            t = Mathf.Min(n * 2, 1);
        }

        Vector3 toTarget = Vector3.Normalize(md.target.transform.position - md.origPosition);
        // The slerp starts from the current facing each frame, so turning builds on itself and
        // runs ahead of t alone. The goal direction is measured from origPosition, not from where
        // the parent is now.
        Vector3 dir = Vector3.Slerp(ao.parent.transform.forward, toTarget, t);
        // A zero vector is never assigned as the facing.
        if (dir != Vector3.zero) {
            ao.parent.transform.forward = dir;
        }

        switch (md.type) {
            case MovementData.Type.Stay:
                break;

            case MovementData.Type.MoveTo:
            case MovementData.Type.MoveCloseTo:
                    Vector3 origPos = md.origPosition;
                    // The target's position is read each frame, so a moving target is followed.
                    Vector3 targetPos = md.target.transform.position;

                    //calculate targetPos as close to the target as possible
                    if (md.type == MovementData.Type.MoveCloseTo) {
                        Vector3 direction = Vector3.Normalize(targetPos - origPos);
                        // Stops short by 1.5 times the target's x world scale, e.g. 3 units for a
                        // scale of 2. The target must have a BoxCollider.
                        float dist = 1.5f * md.target.GetComponent<BoxCollider>().transform.lossyScale.x;
                        targetPos -= Vector3.Scale(direction, new Vector3(dist, dist, dist));
                    }

                    // The position is always computed from the saved origin with the current
                    // fraction, not added step by step, so it does not depend on frame rate.
                    ao.parent.transform.position = Utils.SmoothLerpVec3(origPos, targetPos, n);
                break;
        }
    }
        
    protected void StartSound(ActionObject ao) {
        if(ao.soundData == null) {
            return;
        }

        if (ao.soundData.type == Sound.Type.PlayOnAction) {
            // The coroutine runs on this handler, so StopAllCoroutines or disabling the handler
            // cancels a sound that is still waiting to load.
            StartCoroutine(AttemptSoundPlay(ao.soundData)); //synced with object
        }
    }
    
    private IEnumerator AttemptSoundPlay(Sound snd) {
        GADebug.Log("ActionHandler: Attempt to play sound " + snd.clipName + ". Sound ready=" + snd.audioReady, GADebug.Set.Sounds);

        // Wait till the sound is no longer loading
        while(snd != null && !snd.audioReady) {
            yield return null;
        }

        if(snd != null) {
            snd.Play();
        }
    }
}
