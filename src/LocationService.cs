/*
 * Polls the device location on a repeating cycle and broadcasts each result as a location_update
 * event through Talker. Each cycle starts the service, waits for it to leave Initializing, takes a
 * few readings, waits for the Play state, sends the last reading, stops the service and sleeps. A
 * startup timeout or a Failed status is reported once, and then the loop ends for good.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LocationService : MonoBehaviour {
    /// <summary>
    /// Step of the startup wait, in seconds; secondsWaited grows by this much on each pass.
    /// </summary>
    const float waitInterval = 1;
    public float latitude;
    public float longitude;
    public float altitude;
    public float horizontalAccuracy;
    public double timestamp;
    public bool locationServiceDenied;
    public bool locationServiceFailedToStart;
    public float secondsToWaitForStart = 30;
    public float updateInterval = 5;
    public float shortUpdateInterval = 1;
    public int shortUpdateCount = 3;

    public float desiredAccuracyInMeters = 10;
    public float updateDistanceInMeters = 10;

    public void Start()
    {
        StartCoroutine(LocationQuery());
    }

    void OnDisable()
    {
    }

	IEnumerator LocationQuery()
    {
        while (true)
        {
            // The service is started anew each cycle and stopped after the report, so location
            // tracking is off between cycles.
            Input.location.Start();
            GADebug.Log("Starting location services...", GADebug.Set.Location);
            float secondsWaited = 0;
            // The loop ends early once the status leaves Initializing.
            while (Input.location.status == LocationServiceStatus.Initializing && secondsWaited < secondsToWaitForStart)
            {
                yield return new WaitForSeconds(waitInterval);
                secondsWaited += waitInterval;
            }
            // With the defaults, this triggers after thirty one-second waits. A single update
            // carries the flag, and then the coroutine ends without retrying.
            if (secondsWaited >= secondsToWaitForStart)
            {
                GADebug.Warning("Location services failed to start.", GADebug.Set.Location);
                locationServiceFailedToStart = true;
                SendLocationUpdate();
                break;
            }
            locationServiceDenied = false;
            if (Input.location.status == LocationServiceStatus.Failed)
            {
                GADebug.Warning("User denied access to location services.", GADebug.Set.Location);
                locationServiceDenied = true;
                SendLocationUpdate();
                break;
            }
            GADebug.Log("Location services started successfully in " + secondsWaited + " seconds.", GADebug.Set.Location);
            int loopTimes = 0;
            // Takes up to shortUpdateCount readings, shortUpdateInterval apart, and keeps only the
            // last one; with the defaults that is three readings over about three seconds. If the
            // status is not Running, the loop is skipped and the previous values are sent again.
            while (Input.location.status == LocationServiceStatus.Running && loopTimes<shortUpdateCount)
            {
                latitude = Input.location.lastData.latitude;
                longitude = Input.location.lastData.longitude;
                altitude = Input.location.lastData.altitude;
                horizontalAccuracy = Input.location.lastData.horizontalAccuracy;
                timestamp = Input.location.lastData.timestamp;
                GADebug.Log("Location update: lat=" + latitude + " lng=" + longitude + " alt=" + altitude + " accuracy=" + horizontalAccuracy + " timestamp=" + timestamp, GADebug.Set.Location);
                yield return new WaitForSeconds(shortUpdateInterval);
                loopTimes ++;
            }
            // Holds the report until the application reaches Play; the service keeps running
            // during this wait, because Stop comes after it.
            while (ApplicationState.instance.playState < ApplicationState.PlayState.Play)
                yield return null;
            SendLocationUpdate();

            GADebug.Log("Stopping location services.", GADebug.Set.Location);
            Input.location.Stop();
            // Before the next restart, a full cycle lasts the startup wait, then the readings,
            // then updateInterval, which is five seconds by default.
            yield return new WaitForSeconds(updateInterval);
        }
        // Reached only through the timeout or denial breaks above.
        yield break;
    }
    void SendLocationUpdate()
    {
        // Every report carries the reading together with both failure flags, so a receiver learns
        // of a failure from the same message. On failure, the reading fields hold whatever an
        // earlier cycle stored, or zero if no cycle has stored anything.
        FeralEvent e = new FeralEvent("location_update", "cast");
        Dictionary<object, object> d = new Dictionary<object, object>();
        d["latitude"] = latitude;
        d["longitude"] = longitude;
        d["altitude"] = altitude;
        d["horizontalAccuracy"] = horizontalAccuracy;
        d["timestamp"] = timestamp;
        d["locationDenied"] = locationServiceDenied;
        d["locationFailedToStart"] = locationServiceFailedToStart;
        e.data = d;
        GADebug.Log("Sending location update. Datasize=" + d.Count + " data=" + d);
        Talker.instance.SendMsg(e);
    }
}
