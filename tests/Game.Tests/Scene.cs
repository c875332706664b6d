using UnityEngine;
using Xunit;

// The engine stand-in and the game keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Test helpers: a fresh scene, and stepping its frames.</summary>
public static class Scene
{
    static readonly string dataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-" + System.Guid.NewGuid());

    public static void Reset()
    {
        Engine.Reset();
        Application.persistentDataPath = dataPath;
    }

    public static void Step(int frames = 1, float deltaTime = 1f / 30f)
    {
        for (int i = 0; i < frames; i++) Engine.Step(deltaTime);
    }
}
