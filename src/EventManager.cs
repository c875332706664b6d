using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands each event to the listeners registered under its name; every listener runs as a coroutine
/// on the main thread.
/// </summary>
public class EventManager : MonoBehaviour
{
    public static EventManager instance = null;

    private Dictionary<string, List<EventCallback>> listeners = new Dictionary<string, List<EventCallback>>();

    void Awake()
    {
        instance = this;
    }

    public void AddListener(EventCallback callback, string eventName)
    {
        if (!listeners.ContainsKey(eventName))
        {
            listeners[eventName] = new List<EventCallback>();
        }
        listeners[eventName].Add(callback);
    }

    public void TriggerEvent(IEvent ievent)
    {
        List<EventCallback> callbacks;
        if (!listeners.TryGetValue(ievent.Name(), out callbacks))
        {
            GADebug.Log("No listener for event " + ievent.Name(), GADebug.Set.Action);
            return;
        }

        foreach (EventCallback callback in callbacks.ToArray())
        {
            // A listener of a destroyed object is dropped.
            UnityEngine.Object owner = callback.Target as UnityEngine.Object;
            if (callback.Target is UnityEngine.Object && owner == null)
            {
                callbacks.Remove(callback);
                continue;
            }
            StartCoroutine(callback(ievent));
        }
    }
}
