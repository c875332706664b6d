/*
 * Checks that an object with AITargetable is found through AIManager by its name after one frame,
 * and is no longer found once destroyed and another frame has run.
 */
using UnityEngine;
using Xunit;

public class AITargetableTests
{
    [Fact]
    public void AITargetableRegistersWithAIManagerByName()
    {
        Scene.Reset();
        new GameObject("AIManager").AddComponent<AIManager>();
        var tank = new GameObject("tank_7");
        tank.AddComponent<AITargetable>();

        Scene.Step();
        Assert.Same(tank, AIManager.instance.GetAITargetable("tank_7"));

        Object.Destroy(tank);
        Scene.Step();
        Assert.Null(AIManager.instance.GetAITargetable("tank_7"));
    }
}
