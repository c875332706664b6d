using System;
using UnityEngine;

/*
 * ActionResponse sends a message to the parent that the action has been finished 
 */
[RequireComponent(typeof(ActionData))]
public class ActionResponse : MonoBehaviour {
    /// <summary>
    /// Runs when ActionHandler destroys the finished action object, or on any other destroy.
    /// Reports by object name.
    /// </summary>
    public void OnDestroy() {
        GADebug.Log("ActionResponse from " + gameObject.name, GADebug.Set.Action);

        GOMessageHandler handler = GOMessageHandler.instance;
        if (handler != null) {
            handler.ActionResponse(gameObject.name);
        } else {
            GADebug.Warning("GOMessageHandler.instance == null");
        }
    }
}
