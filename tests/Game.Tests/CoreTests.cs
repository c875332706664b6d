/*
 * Exercises core pieces on their own: segment intersection in Collisions, point-in-polygon on a
 * PolygonCollider, a round trip through MsgPack.BoxingPacker, and when MainSceneLoader builds the
 * level and removes itself.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CoreTests
{
    [Fact]
    public void LinesIntersectOnCrossingAndTouchingButNotParallel()
    {
        // The first pair crosses at (1, 1), the second only shares the endpoint (1, 0), and the
        // third is parallel, one unit apart.
        Assert.True(Collisions.LinesIntersect(0, 0, 2, 2, 0, 2, 2, 0));
        Assert.True(Collisions.LinesIntersect(0, 0, 1, 0, 1, 0, 1, 1));
        Assert.False(Collisions.LinesIntersect(0, 0, 2, 0, 0, 1, 2, 1));
    }

    [Fact]
    public void PolygonColliderTellsInsideFromOutside()
    {
        var square = new PolygonCollider();
        square.AddPoint(new Vector2(0, 0));
        square.AddPoint(new Vector2(10, 0));
        square.AddPoint(new Vector2(10, 10));
        square.AddPoint(new Vector2(0, 10));
        Assert.True(square.IsPointInside(5, 5));
        Assert.False(square.IsPointInside(15, 5));
    }

    [Fact]
    public void BoxingPackerRoundTripsANestedMapAndRefusesAList()
    {
        var packer = new MsgPack.BoxingPacker();
        var map = new Dictionary<object, object>
        {
            ["name"] = "tank",
            ["hp"] = 7,
            ["speed"] = 2.5,
            ["path"] = new object[] { 1, "two", new object[] { 3.0 } },
            ["inner"] = new Dictionary<object, object> { ["id"] = 300 },
        };

        // Equal compares boxed values, so 7 must come back as an int, while 300 in the inner map
        // must come back as a uint, and 2.5 and 3.0 as doubles.
        var back = (Dictionary<object, object>)packer.Unpack(packer.Pack(map));

        Assert.Equal("tank", back["name"]);
        Assert.Equal(7, back["hp"]);
        Assert.Equal(2.5, back["speed"]);
        var path = (object[])back["path"];
        Assert.Equal(1, path[0]);
        Assert.Equal("two", path[1]);
        Assert.Equal(3.0, ((object[])path[2])[0]);
        Assert.Equal(300u, ((Dictionary<object, object>)back["inner"])["id"]);
        // Nested lists are packed only as object[]; a List<int> value throws
        // NotSupportedException.
        Assert.Throws<System.NotSupportedException>(() => packer.Pack(new Dictionary<object, object> { ["ids"] = new List<int> { 1, 2 } }));
    }

    [Fact]
    public void MainSceneLoaderLoadsMainThenGoes()
    {
        Scene.Reset();
        bool built = false;
        Engine.levels["Main"] = () => built = true;
        var loader = new GameObject("Loader");
        loader.AddComponent<MainSceneLoader>();

        // One step leaves the level unbuilt and the loader alive; two more build it and destroy
        // the loader, which Unity's overloaded == then reports as null.
        Scene.Step();
        Assert.False(built);
        Assert.True(loader != null);

        Scene.Step(2);
        Assert.True(built);
        Assert.True(loader == null);
    }
}
