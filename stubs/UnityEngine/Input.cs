// Stand-in for Unity's Input: touches, mouse, keys and location, fed by the start (or a test) frame by frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public enum KeyCode { None = 0, O = 111, P = 112 }

    public static class Input
    {
        static readonly Queue<Touch[]> touchFrames = new Queue<Touch[]>();
        static readonly HashSet<string> keysDown = new HashSet<string>();
        static readonly Queue<string> queuedKeys = new Queue<string>();
        static Touch[] current = new Touch[0];

        public static LocationService location = new LocationService();

        /// <summary>Queues the touches of one coming frame (the start's tap, drag and pinch commands).</summary>
        public static void QueueTouches(params Touch[] frame) { touchFrames.Enqueue(frame); }
        /// <summary>Queues a key press for the next frame.</summary>
        public static void QueueKey(string key) { queuedKeys.Enqueue(key.ToLowerInvariant()); }

        internal static void BeginFrame()
        {
            current = touchFrames.Count > 0 ? touchFrames.Dequeue() : new Touch[0];
            keysDown.Clear();
            if (queuedKeys.Count > 0) keysDown.Add(queuedKeys.Dequeue());
        }

        internal static void Reset() { touchFrames.Clear(); queuedKeys.Clear(); keysDown.Clear(); current = new Touch[0]; location = new LocationService(); }

        public static int touchCount { get { return current.Length; } }
        public static Touch[] touches { get { return (Touch[])current.Clone(); } }
        public static Touch GetTouch(int index) { return current[index]; }

        /// <summary>The mouse follows the first touch.</summary>
        public static Vector3 mousePosition { get { return current.Length > 0 ? (Vector3)current[0].position : Vector3.zero; } }
        public static bool GetMouseButton(int button)
        {
            return button == 0 && current.Length > 0 && current[0].phase != TouchPhase.Ended && current[0].phase != TouchPhase.Canceled;
        }

        public static bool GetKeyDown(string name) { return keysDown.Contains(name.ToLowerInvariant()); }
        public static bool GetKeyDown(KeyCode key) { return GetKeyDown(key.ToString()); }
    }

    public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

    public struct LocationInfo
    {
        public float latitude, longitude, altitude, horizontalAccuracy;
        public double timestamp;
    }

    /// <summary>The device's GPS: once started, initializing until it has a position from the start, then running
    /// with the last position the start gave.</summary>
    public class LocationService
    {
        public LocationServiceStatus status = LocationServiceStatus.Stopped;
        public LocationInfo lastData;
        bool hasFix;

        public void Start() { status = hasFix ? LocationServiceStatus.Running : LocationServiceStatus.Initializing; }
        public void Stop() { status = LocationServiceStatus.Stopped; }

        /// <summary>A new position from the device (the start's GPS command).</summary>
        public void SetPosition(float latitude, float longitude, float altitude, float accuracy)
        {
            lastData = new LocationInfo { latitude = latitude, longitude = longitude, altitude = altitude, horizontalAccuracy = accuracy, timestamp = Time.realtimeSinceStartup };
            hasFix = true;
            if (status == LocationServiceStatus.Initializing) status = LocationServiceStatus.Running;
        }
    }
}
