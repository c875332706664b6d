using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>Map tiles and asset bundles from the map server's and asset host's stand-in, started in-process.</summary>
public class MapTests : IDisposable
{
    MapServer server;
    string assetDir;

    public void Dispose()
    {
        Scene.Reset();
        server?.Stop();
        if (assetDir != null) Directory.Delete(assetDir, true);
    }

    /// <summary>A map server whose data file holds <paramref name="features"/>, JSON objects joined by commas.</summary>
    internal static MapServer StartMapServer(string features)
    {
        string data = Path.GetTempFileName();
        File.WriteAllText(data, "{ \"features\": [" + features + "] }");
        var server = new MapServer(0, data, null);
        File.Delete(data);
        server.Start();
        return server;
    }

    /// <summary>GeoJSON coordinates, [lng, lat] pairs, of points given as Unity x and z pairs round GeometryTests.Origo.</summary>
    internal static string Coordinates(params float[] xz)
    {
        var points = new string[xz.Length / 2];
        for (int i = 0; i < points.Length; i++)
        {
            DVector2 loc = Location.WorldToLoc(Location.LocToWorld(GeometryTests.Origo) + new Vector2(xz[2 * i], xz[2 * i + 1]));
            points[i] = string.Format(CultureInfo.InvariantCulture, "[{0:R}, {1:R}]", loc.y, loc.x);
        }
        return "[" + string.Join(", ", points) + "]";
    }

    static Mesh CombinedMesh(MapTileGroup group, string material)
    {
        Transform t = group.transform.Find("Combined - " + material);
        return t == null ? null : t.GetComponent<MeshFilter>().sharedMesh;
    }

    [Fact]
    public void TileBecomesWallsAndMeshes()
    {
        // An L-shaped park, a road going east and a building.
        server = StartMapServer(
            "{ \"properties\": { \"leisure\": \"park\" }, \"geometry\": { \"type\": \"Polygon\", \"coordinates\": [" + Coordinates(1.5f, -1.5f, 0.5f, -1.5f, 0.5f, -1f, 0f, -1f, 0f, -2f, 1.5f, -2f, 1.5f, -1.5f) + "] } }," +
            "{ \"properties\": { \"highway\": \"primary\", \"width\": \"12\" }, \"geometry\": { \"type\": \"LineString\", \"coordinates\": " + Coordinates(-0.5f, 0f, 1f, 0f, 3f, 0f) + " } }," +
            "{ \"properties\": { \"building\": \"yes\" }, \"geometry\": { \"type\": \"Polygon\", \"coordinates\": [" + Coordinates(1f, 1f, 1.6f, 1f, 1.6f, 1.6f, 1f, 1.6f) + "] } }");

        MapTileGroup group = GeometryTests.LoadMap("http://127.0.0.1:" + server.Port + "/");

        Assert.True(CollisionData.DoesLineCollide(0.7f, 1.3f, 1.9f, 1.3f));
        Assert.False(CollisionData.DoesLineCollide(0.7f, -0.5f, 1.9f, -0.5f));
        Assert.NotNull(CombinedMesh(group, "Building Wall"));
        Assert.NotNull(CombinedMesh(group, "Park"));
        Assert.NotNull(CombinedMesh(group, "Road"));
    }

    [Fact]
    public void TileWithNothingBecomesOcean()
    {
        server = StartMapServer("{ \"properties\": { \"leisure\": \"park\" }, \"geometry\": { \"type\": \"Polygon\", \"coordinates\": [[[25.5, 61.5], [25.6, 61.5], [25.6, 61.6]]] } }");

        MapTileGroup group = GeometryTests.LoadMap("http://127.0.0.1:" + server.Port + "/");

        Assert.NotNull(CombinedMesh(group, "Water"));
        Assert.Null(CombinedMesh(group, "Park"));
        Assert.Null(CombinedMesh(group, "Building Wall"));
        Assert.False(CollisionData.DoesLineCollide(-0.9f, 0f, 5f, 0f));
    }

    [Fact]
    public void VersionedBundleLoadsUnderItsVersionAndGivesThePrefabThatOnlyItHolds()
    {
        assetDir = Path.Combine(Path.GetTempPath(), "game-tests-assets-" + Guid.NewGuid());
        Directory.CreateDirectory(assetDir);
        // A prefab that only the bundle holds, as a goadd of "[Vehicles/Hovercraft]" asks for it.
        Directory.CreateDirectory(Path.Combine(assetDir, "Prefabs", "Vehicles"));
        using (ZipArchive zip = ZipFile.Open(Path.Combine(assetDir, "Prefabs", "Vehicles", "Hovercraft.unity3d"), ZipArchiveMode.Create))
            zip.CreateEntry("Prefabs/Vehicles/Hovercraft.prefab");
        server = new MapServer(0, null, assetDir);
        server.Start();
        Scene.Reset();
        new GameObject("Configuration").AddComponent<Configuration>().AssetURL = "http://127.0.0.1:" + server.Port + "/assets/";
        new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
        object asset = null;
        bool done = false;
        ResourceSystem.instance.StartCoroutine(ResourceSystem.instance.GetResource("[Prefabs/Vehicles/Hovercraft,3]", r => { asset = r; done = true; }));

        var watch = Stopwatch.StartNew();
        while (!done && watch.Elapsed.TotalSeconds < 10)
        {
            Scene.Step();
            Thread.Sleep(2);
        }

        Assert.True(AssetBundleManager.Instance().IsBundleLoaded("Prefabs/Vehicles/Hovercraft", 3));
        Assert.False(AssetBundleManager.Instance().IsBundleLoaded("Prefabs/Vehicles/Hovercraft", 0));
        Assert.IsType<GameObject>(asset);
        Assert.Equal("Prefabs/Vehicles/Hovercraft", ((GameObject)asset).name);
    }
}
