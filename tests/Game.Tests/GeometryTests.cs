using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class GeometryTests
{
    // A square building, in Unity x and z relative to origo.
    const float MinX = 1f, MaxX = 1.6f, MinZ = 1f, MaxZ = 1.6f;

    [Fact]
    public void BuildingFromTheMapServerGivesWallsAndAMesh()
    {
        using (var server = new MapServer(BuildingFeature()))
        {
            MapTileGroup group = LoadMap(server.url);

            Assert.True(CollisionData.DoesLineCollide(MinX - 0.3f, 1.3f, MaxX + 0.3f, 1.3f));
            Assert.False(CollisionData.DoesLineCollide(MinX - 0.3f, MaxZ + 0.4f, MaxX + 0.3f, MaxZ + 0.4f));
            Transform walls = group.transform.Find("Combined - Building Wall");
            Assert.NotNull(walls);
            Assert.Equal(16, walls.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
        }
    }

    [Fact]
    public void PathFinderGoesRoundTheBuilding()
    {
        using (var server = new MapServer(BuildingFeature()))
        {
            LoadMap(server.url);

            Vector3[] path = null;
            PathFinder.FindPath(new Vector3(MinX - 0.4f, 0f, 1.3f), new Vector3(MaxX + 0.4f, 0f, 1.3f), p => path = p);
            for (int i = 0; i < 300 && path == null; i++) Scene.Step();

            Assert.NotNull(path);
            Assert.True(path.Length > 2);
            Assert.True(Vector3.Distance(path[path.Length - 1], new Vector3(MaxX + 0.4f, 0f, 1.3f)) < 0.2f);
            Vector2[] square = { new Vector2(MinX, MinZ), new Vector2(MaxX, MinZ), new Vector2(MaxX, MaxZ), new Vector2(MinX, MaxZ) };
            for (int i = 0; i + 1 < path.Length; i++)
                for (int j = 0; j < 4; j++)
                    Assert.False(Collisions.LinesIntersect(path[i].x, path[i].z, path[i + 1].x, path[i + 1].z,
                        square[j].x, square[j].y, square[(j + 1) % 4].x, square[(j + 1) % 4].y));
        }
    }

    /// <summary>The scene the map needs, with one tile round origo, stepped until its meshes are combined.</summary>
    static MapTileGroup LoadMap(string mapServerUrl)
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

        for (int i = 0; i < 1000 && MapPopulator.instance.completionPercentage < 100f; i++)
        {
            Scene.Step();
            Thread.Sleep(2);
        }
        Assert.Equal(100f, MapPopulator.instance.completionPercentage);
        return map.GetComponentInChildren<MapTileGroup>();
    }

    static readonly DVector2 Origo = new DVector2(60.17, 24.94);

    /// <summary>The feature as the map server sends it: [lng, lat] rings and triangle indices.</summary>
    static object[] BuildingFeature()
    {
        var tags = new Dictionary<object, object> { { "building", "yes" }, { "height", "20 m" } };
        float[,] corners = { { MinX, MinZ }, { MaxX, MinZ }, { MaxX, MaxZ }, { MinX, MaxZ } };
        var ring = new object[4];
        for (int i = 0; i < 4; i++)
        {
            DVector2 loc = Location.WorldToLoc(Location.LocToWorld(Origo) + new Vector2(corners[i, 0], corners[i, 1]));
            ring[i] = new object[] { loc.y, loc.x };
        }
        var feature = new Dictionary<object, object> { { "properties", tags }, { "v", new object[] { ring } }, { "i", new[] { 0, 1, 2, 0, 2, 3 } } };
        return new object[] { feature };
    }

    /// <summary>A map server on 127.0.0.1 that answers every tile with the same features.</summary>
    sealed class MapServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string url;

        public MapServer(object[] features)
        {
            byte[] body = new MsgPack.BoxingPacker().Pack(features);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
        }

        public void Dispose() { listener.Close(); }
    }
}
