/*
 * Keeps one object's place both as latitude/longitude and as a projected world position, and keeps
 * the object's transform at that place relative to the map origin. Setting either loc or pos
 * recomputes the other through the static projection pair and refreshes the float mirrors. Awake
 * seeds the location from the float mirror, Start places the transform, and a coroutine then keeps
 * moving it while updateTransform is set.
 */
using UnityEngine;
using System.Collections;

public class Location : MonoBehaviour {
    /// <summary>
    /// Latitude is held in x and longitude in y; write it through loc or SetLocation so that _pos
    /// is recomputed.
    /// </summary>
    public DVector2 _loc;
    /// <summary>
    /// Float copy of _loc for inspection; Awake reads it back as the starting location, so a value
    /// entered here becomes the initial position.
    /// </summary>
    public Vector2 _debugLoc;
    public DVector2 _pos;
    public Vector2 _debugPos;
    public bool updateTransform;
    VehicleController vehicleController;
    public bool updateDuringStart = true;

    public DVector2 loc
    {
        get { return _loc; }
        set
        {
            _loc = value;
            _pos = LocToWorld();
            _debugLoc = _loc.ToVector2();
            _debugPos = _pos.ToVector2();
        }
    }

    public DVector2 pos
    {
        get { return _pos; }
        set
        {
            _pos = value;
            _loc = WorldToLoc();
            _debugLoc = _loc.ToVector2();
            _debugPos = _pos.ToVector2();
        }
    }

    public double x { get { return pos.x; } }
    public double y { get { return pos.y; } }
    public double lat { get { return loc.x; } }
    public double lng { get { return loc.y; } }

    public DVector2 Add(Location other)
    {
        return pos + other.pos;
    }

    public DVector2 Sub(Location other)
    {
        return pos - other.pos;
    }

    void Awake()
    {
        loc = new DVector2(_debugLoc.x, _debugLoc.y);
        vehicleController = GetComponent<VehicleController>();
    }

    void Start()
    {
        if (updateDuringStart)
            transform.localPosition = ToUnityCoordinates();
        StartCoroutine(LazyLocationUpdate());
    }

    IEnumerator LazyLocationUpdate()
    {
        while (true)
        {
            // While updateTransform is off, the flag is checked again after a random pause of 0.25
            // to 0.75 seconds, so many instances do not all wake in the same frame.
            if (updateTransform)
            {
                transform.localPosition = ToUnityCoordinates();
                yield return null;
            }
            else
            {
                yield return new WaitForSeconds(0.25f + Random.value * 0.5f);
            }
        }
    }

    public void SetLocation(double lat, double lng)
    {
        loc = new DVector2(lat, lng);
    }

    public void SetPosition(double x, double y)
    {
        pos = new DVector2(x, y);
    }

    public DVector2 LocToWorld()
    {
        return LocToWorld(loc);
    }

    public static DVector2 LocToWorld(DVector2 loc)
    {
        double latitude = loc.x;
        double longitude = loc.y;
        double latRad = latitude * System.Math.PI / 180.0;
        DVector2 world = new DVector2();
        world.x = longitude * 1000.0;
        // This is a Mercator projection. Latitude 0 gives ln(tan 0 + sec 0) = 0, so y = -(1 - 0)/2
        // * 360000 = -180000. Northern latitudes give larger y. Longitude 10 gives x = 10000.
        world.y = -((1.0 - System.Math.Log(System.Math.Tan(latRad) + 1.0 / System.Math.Cos(latRad)) / System.Math.PI) / 2.0) * 360000.0;
        return world;
    }

    public DVector2 WorldToLoc()
    {
        return WorldToLoc(pos);
    }

    public static DVector2 WorldToLoc(DVector2 pos)
    {
        DVector2 result = new DVector2();
        result.y = pos.x / 1000.0;
        // Inverse of LocToWorld: y = -180000 gives n = π - 2π * 0.5 = 0, and atan(sinh 0) gives
        // back latitude 0.
        double n = System.Math.PI - 2.0 * System.Math.PI * -pos.y / 360000.0;
        result.x = 180.0 / System.Math.PI * System.Math.Atan(0.5 * (System.Math.Exp(n) - System.Math.Exp(-n)));
        return result;
    }

    public static DVector2 UnityToWorld(Vector3 pos)
    {
        DVector2 world = new DVector2(pos.x, pos.z);
        if (!MapPopulator.instance.initialized)
            return world;
        // Unity space is measured from origo, so adding its position turns Unity x and z into
        // absolute world x and y.
        world += MapPopulator.instance.origo.pos;
        return world;
    }

    public static Vector3 WorldToUnity(DVector2 world)
    {
        DVector2 local = new DVector2(world.x, world.y);
        if (!MapPopulator.instance.initialized)
            return Vector3.zero;
        local -= MapPopulator.instance.origo.pos;
        return new Vector3((float)local.x, 0f, (float)local.y);
    }

    public Vector3 ToUnityCoordinates()
    {
        if (!MapPopulator.instance.initialized)
            return new Vector3(0f, 0f, 0f);
        // The subtraction is done in double before the result becomes float, so the small offset
        // keeps its precision even though absolute world values reach hundreds of thousands.
        Vector2 offset = Sub(MapPopulator.instance.origo).ToVector2();
        return new Vector3(offset.x, 0f, offset.y);
    }
}
