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

    [Fact]
    public void CollisionIndexKeepsANeighbourTilesWallsAndFindsACornerCrossing()
    {
        Scene.Reset();
        new GameObject("CollisionData").AddComponent<CollisionData>();
        // Two neighbouring tiles with a wall and a polygon each in the same cell; the second is unloaded.
        CollisionData.AddLine(5.1f, 5.2f, 5.4f, 5.2f, 1, 1);
        CollisionData.AddLine(5.1f, 5.3f, 5.4f, 5.3f, 2, 1);
        CollisionData.AddPolygon(Polygon(5.05f, 5.05f, 5.45f, 5.05f, 5.45f, 5.45f, 5.05f, 5.45f), 1, 1);
        CollisionData.AddPolygon(Polygon(5.1f, 5.1f, 5.3f, 5.1f, 5.2f, 5.3f), 2, 1);
        CollisionData.MapTileDestroyed(2, 1);

        Assert.True(CollisionData.DoesLineCollide(5.25f, 5f, 5.25f, 5.25f));
        Assert.False(CollisionData.DoesLineCollide(5.25f, 5.25f, 5.25f, 5.45f));
        Assert.True(CollisionData.IsPointInAPolygon(5.25f, 5.25f));

        // A short wall only in the cell whose corner a diagonal clips between two of its samples.
        CollisionData.AddLine(0.6f, 0.45f, 0.7f, 0.3f, 1, 1);
        float x = 0f, z = 0f;
        Assert.True(CollisionData.DoesLineCollide(0.45f, 0.2f, 0.85f, 0.6f, ref x, ref z));
        Assert.Equal(0.64f, x, 3);
        Assert.Equal(0.39f, z, 3);
    }

    [Fact]
    public void PointInAYardRingedByTheSamePolygonGetsTheNearestEdge()
    {
        // A yard joined by a narrow passage to a ring round it, which a narrow slit opens: a ray from the
        // yard's middle crosses the yard's edge, then both sides of the ring.
        UnityEngine.Random.seed = 7;
        PolygonCollider polygon = Polygon(1f, 0.01f, 1f, 1f, -1f, 1f, -1f, -1f, 1f, -1f, 1f, -0.01f, 20f, -0.01f, 20f, -20f, -20f, -20f,
            -20f, -0.01f, -22f, -0.01f, -22f, -22f, 22f, -22f, 22f, 22f, -22f, 22f, -22f, 0.01f, -20f, 0.01f, -20f, 20f, 20f, 20f, 20f, 0.01f);

        for (int i = 0; i < 5; i++)
        {
            float x = 0f, y = 0f;
            Assert.True(polygon.IsPointInside(0f, 0f, ref x, ref y));
            Assert.True(new Vector2(x, y).magnitude < 1.5f);
        }
    }

    [Fact]
    public void EdgeLinesDrawEachEdgeOnItsOwn()
    {
        Scene.Reset();
        new GameObject("World");
        new GameObject("GameController").AddComponent<GameController>().mainCamera = new GameObject("Camera").AddComponent<Camera>();
        GameObject quad = new GameObject("Quad");
        quad.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, new Vector3(1f, 0f, 1f), Vector3.forward }, triangles = new[] { 0, 1, 2, 0, 2, 3 } };
        quad.AddComponent<EdgeLineRenderer>();
        Scene.Step();

        // Three edges for each of the two triangles, each a quad of the line: nothing joins one edge to the next.
        Assert.Equal(6 * 6, quad.transform.Find("Vector line").GetComponent<MeshFilter>().sharedMesh.triangles.Length);
    }

    static PolygonCollider Polygon(params float[] xz)
    {
        var polygon = new PolygonCollider();
        for (int i = 0; i < xz.Length; i += 2) polygon.AddPoint(new Vector2(xz[i], xz[i + 1]));
        return polygon;
    }

    /// <summary>The scene the map needs, with the tiles of <paramref name="numGroups"/> round origo (one tile for 0), stepped until
    /// their meshes are combined (10 s of real time at most).</summary>
    internal static MapTileGroup LoadMap(string mapServerUrl, int numGroups = 0)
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
        map.AddComponent<MapPopulator>().numGroups = numGroups;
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
