using System;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in and the game keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Test helpers: a fresh scene, and stepping its frames.</summary>
public static class Scene
{
    static string dataPath = NewDataPath();

    static string NewDataPath() { return System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-" + Guid.NewGuid()); }

    /// <summary>A device never used before: no PlayerPrefs, no cache.</summary>
    public static void NewDevice() { dataPath = NewDataPath(); }

    /// <summary>Empties the scene and forgets the game's singletons, as a new start of the program would.</summary>
    public static void Reset()
    {
        Engine.Reset();
        Application.persistentDataPath = dataPath;
        foreach (Type type in typeof(GOMessageHandler).Assembly.GetTypes())
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if ((field.Name == "instance" || field.Name == "s_instance" || field.Name == "cfg") && field.FieldType == type)
                    field.SetValue(null, null);
    }

    public static void Step(int frames = 1, float deltaTime = 1f / 30f)
    {
        for (int i = 0; i < frames; i++) Engine.Step(deltaTime);
    }

    /// <summary>Steps frames until <paramref name="done"/>, for at most <paramref name="seconds"/> of real time.</summary>
    public static bool StepUntil(Func<bool> done, double seconds = 10)
    {
        var watch = System.Diagnostics.Stopwatch.StartNew();
        while (!done())
        {
            if (watch.Elapsed.TotalSeconds > seconds) return false;
            Step();
            System.Threading.Thread.Sleep(2);
        }
        return true;
    }

    /// <summary>What the engine logs while <paramref name="action"/> runs.</summary>
    public static string Logged(Action action)
    {
        System.IO.TextWriter output = Debug.output;
        var log = new System.IO.StringWriter();
        Debug.output = log;
        try { action(); }
        finally { Debug.output = output; }
        return log.ToString();
    }

    public static int FreePort()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
