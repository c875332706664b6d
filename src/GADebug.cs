/*
 * Log and Warning pass each message through IsOn, which maps its set to one Debug flag of
 * Configuration.cfg; Error skips that check and goes straight to Unity's console.
 */
using UnityEngine;

/// <summary>
/// The game's log. Each message belongs to a set, printed only while the set's Debug* flag of
/// Configuration.cfg is on; warnings also need DebugDisplayWarnings. Errors are always printed.
/// </summary>
public static class GADebug
{
    public enum Set
    {
        Common,
        Action,
        ActionHandler,
        ActionPackages,
        ActionPackagesFull,
        ActionMemberCache,
        Animation,
        Sounds,
        ResourceSystem,
        ListHandler,
        Location,
        Map,
        MapMaterials,
        StateSync
    }

    /// <summary>
    /// The one-argument overloads log under Common, so DebugCommon gates them.
    /// </summary>
    public static void Log(string message)
    {
        Log(message, Set.Common);
    }

    public static void Log(string message, Set set)
    {
        if (IsOn(set))
        {
            Debug.Log(message);
        }
    }

    public static void Warning(string message)
    {
        Warning(message, Set.Common);
    }

    public static void Warning(string message, Set set)
    {
        // IsOn is checked first, so with no configuration loaded it returns false before
        // DebugDisplayWarnings is read from a null cfg.
        if (IsOn(set) && Configuration.cfg.DebugDisplayWarnings)
        {
            Debug.LogWarning(message);
        }
    }

    public static void Error(string message)
    {
        Debug.LogError(message);
    }

    private static bool IsOn(Set set)
    {
        Configuration cfg = Configuration.cfg;
        // Until a configuration exists, every Log and Warning is dropped, while Error still
        // prints.
        if (cfg == null)
        {
            return false;
        }

        switch (set)
        {
            // The Action sets read the DebugGOMessage flags, not flags named after the sets.
            case Set.Action: return cfg.DebugGOMessageEvents;
            case Set.ActionHandler: return cfg.DebugActionHandler;
            case Set.ActionPackages: return cfg.DebugGOMessagePackages;
            case Set.ActionPackagesFull: return cfg.DebugGOMessagePackagesFull;
            case Set.ActionMemberCache: return cfg.DebugGOMessageCache;
            case Set.Animation: return cfg.DebugAnimation;
            case Set.Sounds: return cfg.DebugSounds;
            case Set.ResourceSystem: return cfg.DebugResourceSystem;
            case Set.ListHandler: return cfg.DebugListHandler;
            case Set.Location: return cfg.DebugLocationServices;
            case Set.Map: return cfg.DebugMap;
            case Set.MapMaterials: return cfg.DebugMapMaterials;
            case Set.StateSync: return cfg.DebugStateSync;
            // Common, and any set without a case of its own, falls to DebugCommon.
            default: return cfg.DebugCommon;
        }
    }
}
