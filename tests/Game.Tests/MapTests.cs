/*
 * Runs the map pipeline against a MapServer started in the test process. The server is given
 * either a GeoJSON data file or a directory of tile and bundle files, and tests reach it through
 * server.Port. The tests check the walls in CollisionData, the combined meshes per material, the
 * ocean for an empty tile, tiles with broken data, the grid rebuilt after clearing or detaching,
 * the tile notice sent to the game server, a road label's start, LOD distances and versioned asset
 * bundles. Dispose resets the scene, stops the server and deletes the asset directory; each of
 * these is done only if the test set it up. StartMapServer and Coordinates are shared with
 * GeometryTests.
 */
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
    /// <summary>
    /// Stays null in tests that need no map server, hence the ?. in Dispose.
    /// </summary>
    MapServer server;
    string assetDir;

    public void Dispose()
    {
        Scene.Reset();
        server?.Stop();
        // Only tests that write tile or bundle files set this; it is deleted with all its
        // contents.
        if (assetDir != null) Directory.Delete(assetDir, true);
    }

    /// <summary>A map server whose data file holds <paramref name="features"/>, JSON objects joined by commas.</summary>
    internal static MapServer StartMapServer(string features)
    {
        string data = Path.GetTempFileName();
        File.WriteAllText(data, "{ \"features\": [" + features + "] }");
        // Port 0 is passed, and callers build their URLs from server.Port.
        var server = new MapServer(0, data, null);
        File.Delete(data);
        server.Start();
        return server;
    }

    /// <summary>GeoJSON coordinates, [lng, lat] pairs, of points given as Unity x and z pairs round GeometryTests.Origo.</summary>
    internal static string Coordinates(params float[] xz)
    {
        // Integer division: three floats give one point, and the odd value left over is ignored.
        var points = new string[xz.Length / 2];
        for (int i = 0; i < points.Length; i++)
        {
            // The Unity offset is added to Origo's world position, and the sum is turned back into
            // latitude and longitude.
            DVector2 loc = Location.WorldToLoc(Location.LocToWorld(GeometryTests.Origo) + new Vector2(xz[2 * i], xz[2 * i + 1]));
            // GeoJSON puts longitude first, so loc.y comes before loc.x; "R" keeps the doubles
            // round-trippable and the invariant culture keeps '.' as the decimal point.
            points[i] = string.Format(CultureInfo.InvariantCulture, "[{0:R}, {1:R}]", loc.y, loc.x);
        }
        return "[" + string.Join(", ", points) + "]";
    }

    static Mesh CombinedMesh(MapTileGroup group, string material)
    {
        Transform t = group.transform.Find("Combined - " + material);
        // Null when the group has no combined child for that material, so tests can assert that a
        // material is absent.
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

        // At z 1.3 the line crosses the building's sides at x 1 and 1.6. At z -0.5 it runs between
        // the road at z 0 and the park at z -1 and below, so it hits no wall.
        Assert.True(CollisionData.DoesLineCollide(0.7f, 1.3f, 1.9f, 1.3f));
        Assert.False(CollisionData.DoesLineCollide(0.7f, -0.5f, 1.9f, -0.5f));
        Assert.NotNull(CombinedMesh(group, "Building Wall"));
        // The wall's texture coordinates lie in its row of the atlas (1/16 high, at most 7/16 up).
        Assert.All(CombinedMesh(group, "Building Wall").uv, uv => Assert.InRange(uv.y, 0f, 0.5f));
        Assert.NotNull(CombinedMesh(group, "Park"));
        Assert.NotNull(CombinedMesh(group, "Road"));
    }

    [Fact]
    public void TileWithNothingBecomesOcean()
    {
        // The only feature lies far from Origo, so the loaded tile has none: it gets water, no
        // park or walls, and no collisions.
        server = StartMapServer("{ \"properties\": { \"leisure\": \"park\" }, \"geometry\": { \"type\": \"Polygon\", \"coordinates\": [[[25.5, 61.5], [25.6, 61.5], [25.6, 61.6]]] } }");

        MapTileGroup group = GeometryTests.LoadMap("http://127.0.0.1:" + server.Port + "/");

        Assert.NotNull(CombinedMesh(group, "Water"));
        Assert.Null(CombinedMesh(group, "Park"));
        Assert.Null(CombinedMesh(group, "Building Wall"));
        Assert.False(CollisionData.DoesLineCollide(-0.9f, 0f, 5f, 0f));
    }

    [Fact]
    public void TilesWithBrokenDataLeaveTheirSlotsToTheOthers()
    {
        assetDir = Path.Combine(Path.GetTempPath(), "game-tests-assets-" + Guid.NewGuid());
        // The tile holding Origo; its four neighbours below are offset by one in x or y.
        Vector2 tile = MapTile.LatLngToTilePos(GeometryTests.Origo.x, GeometryTests.Origo.y);
        int x = (int)tile.x, y = (int)tile.y;
        // A gzip header over a deflate block of no known type, MessagePack cut short, nil and a string, round a tile
        // of the asset host's 404 (an ocean).
        Tile(x, y, new byte[] { 0x1F, 0x8B, 8, 0, 0, 0, 0, 0, 0, 0xFF, 0x07, 0, 0, 0 });
        Tile(x + 1, y, new byte[] { 0x92, 0x01 });
        Tile(x - 1, y, new byte[] { 0xC0, 0xC0 });
        Tile(x, y + 1, new byte[] { 0xA1, 0x78 });
        // No data file, only the asset directory, so tiles are served from the files written
        // above; the tile at x, y - 1 has no file.
        server = new MapServer(0, null, assetDir);
        server.Start();

        // numGroups 1 loads the tiles round Origo, which takes in the four broken ones.
        GeometryTests.LoadMap("http://127.0.0.1:" + server.Port + "/assets/", 1);

        // Once loading ends, no deserialization or download is still counted, even for the tiles
        // that failed.
        Assert.Equal(0, MapTile.numDeserializeProcesses);
        Assert.Equal(0, MapTile.wwwThreadCount);
    }

    void Tile(int x, int y, byte[] data)
    {
        Directory.CreateDirectory(Path.Combine(assetDir, x.ToString()));
        File.WriteAllBytes(Path.Combine(assetDir, x.ToString(), y + ".msgpack"), data);
    }

    [Fact]
    public void ClearedOrDetachedMapLeavesOnlyTheNewGrid()
    {
        // A server with neither data nor assets, so the tiles load with nothing in them.
        server = new MapServer(0, null, null);
        server.Start();
        GeometryTests.LoadMap("http://127.0.0.1:" + server.Port + "/", 1);
        MapPopulator map = MapPopulator.instance;

        // Clear, move, detach, then place again, with steps in between so that each change
        // overlaps downloads still pending from the one before.
        map.ClearMapTiles();
        Scene.Step();
        map.ChangePlace(GeometryTests.Origo.x, GeometryTests.Origo.y);
        Scene.Step(2);
        // Detached while the new tiles wait for their downloads, then placed again.
        map.DetachOrigo();
        Scene.Step();
        map.gameObject.AddComponent<Location>().SetLocation(GeometryTests.Origo.x, GeometryTests.Origo.y);

        Assert.True(Scene.StepUntil(() => map.completionPercentage >= 100f));
        // numGroups 1 gives a 3 by 3 grid: 9 groups, with none left over from before the clear or
        // the detach.
        Assert.Equal(9, map.GetComponentsInChildren<MapTileGroup>().Length);
        Assert.Equal(0, MapTile.wwwThreadCount);
    }

    [Fact]
    public void AFewLoadedTilesReachTheGameServer()
    {
        // The map loads the one tile round origo and no more.
        using (var play = new Play("{ \"events\": [" +
            "{ \"_cmd\": \"gomodify\", \"_type\": \"cast\", \"_id\": \"1\", \"id\": \"Map\", \"components\": { \"MapPopulator\": { \"numGroups\": 0 } } }," +
            "{ \"_cmd\": \"goadd\", \"_type\": \"cast\", \"_id\": \"2\", \"id\": \"Map\", \"components\": { \"Location\": { \"loc\": [60.1678, 24.948] } } } ] }"))
        {
            play.Do("press Login Button");
            play.Do("type \"Email Field\" tanker@example.com");
            play.Do("type \"Password Field\" secret1");
            play.Do("press Registration Button");

            Assert.True(play.Until(() => play.Sent("event_tiles_notify").Length > 0));
            var tiles = (object[])play.Sent("event_tiles_notify")[0]["tiles"];
            // Only the one tile round origo is reported, and its x is compared after conversion to
            // int.
            Assert.Equal(18654, Convert.ToInt32(((System.Collections.Generic.Dictionary<object, object>)Assert.Single(tiles))["x"]));
        }
    }

    [Fact]
    public void RoadWithoutALabelStarts()
    {
        Scene.Reset();
        string log = Scene.Logged(() =>
        {
            new GameObject("Road").AddComponent<RoadName>().roadName = "Pohjoisesplanadi";
            Scene.Step();
        });
        // Passes only if nothing logged during the first step mentions an exception.
        Assert.DoesNotContain("Exception", log);
    }

    [Fact]
    public void ObjectLODMeasuresFromWhereItsObjectsLie()
    {
        Scene.Reset();
        new GameObject("World");
        Camera cam = new GameObject("Camera").AddComponent<Camera>();
        new GameObject("GameController").AddComponent<GameController>().mainCamera = cam;
        // A group under a parent away from the world origin, with its mesh at the origin.
        GameObject group = new GameObject("Group");
        group.transform.parent = new GameObject("Map").transform;
        // The group's parent sits at x 100, while the mesh stays at the world origin with no
        // parent.
        group.transform.parent.position = new Vector3(100f, 0f, 0f);
        GameObject mesh = new GameObject("Combined", typeof(MeshRenderer));
        ObjectLOD lod = group.AddComponent<ObjectLOD>();
        lod.AddObject(mesh);
        // The camera stands 10 above the mesh but about 100 from the group, so the mesh showing
        // proves that distance is measured from the mesh.
        cam.transform.position = new Vector3(0f, 10f, 0f);

        lod.StartLOD();
        Scene.Step(35);
        Assert.True(mesh.renderer.enabled);

        // About 100 from the mesh now, so after 35 steps it is hidden.
        cam.transform.position = new Vector3(0f, 10f, 100f);
        Scene.Step(35);
        Assert.False(mesh.renderer.enabled);
    }

    [Fact]
    public void VersionedBundleLoadsUnderItsVersionAndGivesThePrefabThatOnlyItHolds()
    {
        assetDir = Path.Combine(Path.GetTempPath(), "game-tests-assets-" + Guid.NewGuid());
        Directory.CreateDirectory(assetDir);
        // A prefab that only the bundle holds, as a goadd of "[Vehicles/Hovercraft]" asks for it.
        Directory.CreateDirectory(Path.Combine(assetDir, "Prefabs", "Vehicles"));
        // A zip holding only an entry named for the prefab, stored where the bundle path points on
        // the asset host.
        using (ZipArchive zip = ZipFile.Open(Path.Combine(assetDir, "Prefabs", "Vehicles", "Hovercraft.unity3d"), ZipArchiveMode.Create))
            zip.CreateEntry("Prefabs/Vehicles/Hovercraft.prefab");
        server = new MapServer(0, null, assetDir);
        server.Start();
        Scene.Reset();
        new GameObject("Configuration").AddComponent<Configuration>().AssetURL = "http://127.0.0.1:" + server.Port + "/assets/";
        new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
        object asset = null;
        bool done = false;
        // The ",3" after the path asks for version 3, which is checked below against version 0.
        ResourceSystem.instance.StartCoroutine(ResourceSystem.instance.GetResource("[Prefabs/Vehicles/Hovercraft,3]", r => { asset = r; done = true; }));

        var watch = Stopwatch.StartNew();
        // Steps until the callback fires or 10 s of real time pass, with short sleeps between the
        // steps.
        while (!done && watch.Elapsed.TotalSeconds < 10)
        {
            Scene.Step();
            Thread.Sleep(2);
        }

        Assert.True(AssetBundleManager.Instance().IsBundleLoaded("Prefabs/Vehicles/Hovercraft", 3));
        Assert.False(AssetBundleManager.Instance().IsBundleLoaded("Prefabs/Vehicles/Hovercraft", 0));
        Assert.IsType<GameObject>(asset);
        // The returned GameObject is named after the prefab path that was asked for.
        Assert.Equal("Prefabs/Vehicles/Hovercraft", ((GameObject)asset).name);
    }
}
