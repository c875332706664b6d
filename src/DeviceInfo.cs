/*
 * Copies hardware, display, platform and cache facts into public fields when the component awakes,
 * and keeps the first such component as the static instance. SendDeviceInfoToServer later stamps
 * the elapsed real time and builds one key per field, prefixed with the object name and the
 * component name. It hands that dictionary to ClientValueQuery, then casts the returned dictionary
 * to the server as a device_info event through Talker. Awake must therefore run before the send.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading;

public class DeviceInfo : MonoBehaviour
{
    public static DeviceInfo instance = null;

    // Data
    // http://unity3d.com/support/documentation/ScriptReference/SystemInfo.html
    public string operatingSystem; 	    // 10.6.5 (10H354)
    public string processorType;        // Intel(R) Core(TM)2 Duo CPU P9700 @ 2.80GHz
    public int processorCount;          // Number of processor cores. 
    public int systemMemorySize;        // 8192
    public int graphicsMemorySize;      // 256
    public string graphicsDeviceName;   // NVIDIA GeForce GT 330M OpenGL Engine
    public int graphicsPixelFillrate;   // 1000 (no supported)
    public int supportedRenderTargetCount;
    public int xResolution;             // 1280
    public int yResolution;             // 960

    public string deviceUniqueIdentifier;
    public string deviceName; 			// user visible device name
    public string deviceModel; 			// "MacBook5,2"
    public bool isGenuine;
    public bool isGenuineAvailable;     // Has Unity's iOS genuine check of runtime been performed?

    public int cacheSpaceUsed;
    public float startupTimeUntilDeviceInfo; 		    // Time to load game.
    public int networkReachability;
    public string systemLanguage;
    public int availableThreads;
    public string clientVersion;

    void Awake()
    {
        // Only the first DeviceInfo to awake becomes the instance. Later ones still fill their own
        // fields, but the send never uses them.
        if(instance == null)
        {
            instance = this;
        }

        operatingSystem = SystemInfo.operatingSystem;
        processorType = SystemInfo.processorType;
        processorCount = SystemInfo.processorCount;
        systemMemorySize = SystemInfo.systemMemorySize;
        graphicsMemorySize = SystemInfo.graphicsMemorySize;
        graphicsDeviceName = SystemInfo.graphicsDeviceName;
        graphicsPixelFillrate = SystemInfo.graphicsPixelFillrate;
        supportedRenderTargetCount = SystemInfo.supportedRenderTargetCount;
        xResolution = Screen.width;
        yResolution = Screen.height;
        deviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier;
        deviceName = SystemInfo.deviceName;
        deviceModel = SystemInfo.deviceModel;
        isGenuine = Application.genuine;
        isGenuineAvailable = Application.genuineCheckAvailable;
        // The cache size is read once here, so space used later in the session is not reflected in
        // what gets sent.
        cacheSpaceUsed = ResourceCache.GetCacheSize();
        networkReachability = (int)Application.internetReachability;
        systemLanguage = Application.systemLanguage.ToString();
        clientVersion = Constants.clientVersion;
        
        // GetMaxThreads returns both the worker and the completion-port maximums, and only the
        // worker count is kept.
        int fakeVar;
        ThreadPool.GetMaxThreads(out availableThreads, out fakeVar);
    }

    public static void SendDeviceInfoToServer()
    {
        if(instance == null)
        {
            GADebug.Error("SendDeviceInfoToServer() failed because DeviceInfo instance doesn't exist.");
            return;
        }

        // This is set at send time rather than in Awake, so it records seconds since startup up to
        // this call.
        instance.startupTimeUntilDeviceInfo = Time.realtimeSinceStartup;
        // The 21 names match the 21 public data fields of this class one for one,
        // startupTimeUntilDeviceInfo included.
        string[] requestKeys = { "operatingSystem", "processorType", "processorCount", "systemMemorySize", 
                                 "graphicsMemorySize", "graphicsDeviceName", "graphicsPixelFillrate", "supportedRenderTargetCount", 
                                 "xResolution", "yResolution", "deviceUniqueIdentifier", "deviceName", "deviceModel", 
                                 "isGenuine", "isGenuineAvailable", "cacheSpaceUsed", 
                                 "startupTimeUntilDeviceInfo", "networkReachability", "systemLanguage",
                                 "availableThreads", "clientVersion"
                               };

        // Build query
        Dictionary<object, object> inputValues = new Dictionary<object, object>();
        foreach(string key in requestKeys)
        {
            // Keys take the form objectName:DeviceInfo:fieldName; for an object named Device, the
            // first key is Device:DeviceInfo:operatingSystem. Each entry starts with a null value.
            string stringKey = instance.gameObject.name + ":DeviceInfo:" + key;
            inputValues[stringKey] = null;
        }
        
        // The dictionary returned here replaces the key-only one, and it is that returned
        // dictionary the event carries.
        inputValues = ClientValueQuery.GetDictionaryValues(inputValues);

        FeralEvent deviceInfoEvent = new FeralEvent("device_info", "cast", inputValues);
        Talker.instance.SendMsg(deviceInfoEvent);
    }
}
