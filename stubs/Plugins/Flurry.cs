// Stand-in for the Flurry analytics plug-in: events are not sent anywhere, only logged locally through
// UnityEngine.Debug.Log (a timed event with its duration when it ends). Written from src/MapLoading.cs.
using System.Collections.Generic;
using UnityEngine;

public static class Flurry
{
    public const string EV_MAP_LOADING = "Map Loading";

    static readonly Dictionary<string, float> timedEvents = new Dictionary<string, float>();

    public static void logEvent(string eventName) { logEvent(eventName, false); }

    public static void logEvent(string eventName, bool timed)
    {
        if (timed) timedEvents[eventName] = Time.realtimeSinceStartup;
        Debug.Log("Flurry: event " + eventName + (timed ? " (timed)" : ""));
    }

    public static void endTimedEvent(string eventName)
    {
        if (timedEvents.TryGetValue(eventName, out float start))
        {
            timedEvents.Remove(eventName);
            Debug.Log("Flurry: event " + eventName + " ended after " + (Time.realtimeSinceStartup - start).ToString("0.00") + " s");
        }
        else Debug.Log("Flurry: event " + eventName + " ended (it was not started)");
    }
}
