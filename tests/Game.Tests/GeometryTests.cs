using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Xunit;

public class GeometryTests
{
    // A square building, in Unity x and z relative to origo.
    const float MinX = 1f, MaxX = 1.6f, MinZ = 1f, MaxZ = 1.6f;

    [Fact]
    public void PathFinderGoesRoundTheBuilding()
    {
        MapServer server = MapTests.StartMapServer(BuildingFeature());
        try
        {
            LoadMap("http://127.0.0.1:" + server.Port + "/");

            Vector3[] path = null;
            PathFinder.FindPath(new Vector3(MinX - 0.4f, 0f, 1.3f), new Vector3(MaxX + 0.4f, 0f, 1.3f), p => path = p);
            Scene.StepUntil(() => path != null);

            Assert.NotNull(path);
            Assert.True(path.Length > 2);
            Assert.True(Vector3.Distance(path[path.Length - 1], new Vector3(MaxX + 0.4f, 0f, 1.3f)) < 0.2f);
            Vector2[] square = { new Vector2(MinX, MinZ), new Vector2(MaxX, MinZ), new Vector2(MaxX, MaxZ), new Vector2(MinX, MaxZ) };
            for (int i = 0; i + 1 < path.Length; i++)
                for (int j = 0; j < 4; j++)
                    Assert.False(Collisions.LinesIntersect(path[i].x, path[i].z, path[i + 1].x, path[i + 1].z,
                        square[j].x, square[j].y, square[(j + 1) % 4].x, square[(j + 1) % 4].y));
        }
        finally { server.Stop(); }
    }

    /// <summary>The scene the map needs, with one tile round origo, stepped until its meshes are combined (10 s of real time at most).</summary>
    internal static MapTileGroup LoadMap(string mapServerUrl)
    {
        Scene.Reset();
        new GameObject("Configuration").AddComponent<Configuration>().MapServerURL = mapServerUrl;
        Configuration.cfg.enableMapCache = false;
        new GameObject("MaterialManager").AddComponent<MaterialManager>();
        new GameObject("PlatformOptions").AddComponent<PlatformOptions>();
        new GameObject("MapLoading").AddComponent<MapLoading>();
        new GameObject("CollisionData").AddComponent<CollisionData>();
        new GameObject("PathFinder").AddComponent<PathFinder>();
        var map = new GameObject("MapPopulator");
        map.AddComponent<MapServerNotifier>();
        map.AddComponent<MapPopulator>().numGroups = 0;
        map.AddComponent<Location>().SetLocation(Origo.x, Origo.y);

        var watch = Stopwatch.StartNew();
        while (MapPopulator.instance.completionPercentage < 100f && watch.Elapsed.TotalSeconds < 10)
        {
            Scene.Step();
            Thread.Sleep(2);
        }
        Assert.Equal(100f, MapPopulator.instance.completionPercentage);
        return map.GetComponentInChildren<MapTileGroup>();
    }

    internal static readonly DVector2 Origo = new DVector2(60.17, 24.94);

    /// <summary>The building as the map data file gives it: a GeoJSON polygon of [lng, lat] points.</summary>
    static string BuildingFeature()
    {
        return "{ \"properties\": { \"building\": \"yes\", \"height\": \"20 m\" }, \"geometry\": { \"type\": \"Polygon\", \"coordinates\": [" +
            MapTests.Coordinates(MinX, MinZ, MaxX, MinZ, MaxX, MaxZ, MinX, MaxZ) + "] } }";
    }
}
