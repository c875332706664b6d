/*
 * Collects map geometry from its child tiles and merges it into as few static meshes as it can.
 * AddTile creates tiles as children. Geometry arrives through AddMeshToGroup, which sorts the
 * pieces into buckets by material. TileReady runs CombineMaterials, which joins each bucket into
 * meshes below 65000 vertices and yields frames to spread the work. CreateMeshObject then builds
 * each merged mesh with a renderer, a collider chosen from the material name and an optional LOD
 * component. Progress reported by tiles goes on to the MapPopulator on the parent.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Ionic.Zip;

public class MapTileGroup : MonoBehaviour {
    public struct MyMesh {
        public Vector3[] vertices;
        public Vector2[] uvs;
        public Vector2[] uv2s;
        public int[] indices;
        public string id;
        public int layer;
    }

    /// <summary>
    /// A maxCombinesPerFrame of -1 turns off the limit on materials being combined at once;
    /// maxCombineVerticesPerFrame sets how many vertices are copied before CombineMaterials yields
    /// a frame.
    /// </summary>
    public static int maxCombinesPerFrame = 100000;
    public static int maxCombineVerticesPerFrame = 100000;

    private const int cacheFileVersion = 4;

    public List<MapTile> mapTiles = new List<MapTile>();
    /// <summary>
    /// Shared by every group: the number of materials currently being combined, checked against
    /// maxCombinesPerFrame.
    /// </summary>
    private static int combinesPerFrame;

    /// <summary>
    /// Pieces waiting to be merged, keyed by material; CombineMaterials empties it when it
    /// finishes.
    /// </summary>
    private Dictionary<Material, List<MyMesh>> combineMeshes = new Dictionary<Material, List<MyMesh>>();
    private int numTiles;
    private int readyTiles;
    public int completion;
    private ObjectLOD objectLod;
    private MapPopulator mapPopulator = null;
    /// <summary>
    /// Static so that all groups together add at most one MeshCollider per frame; see
    /// AddMeshColliderDelayed.
    /// </summary>
    private static bool meshColliderAddedThisFrame = false;

    private void Awake() {
        // The parent transform must carry a MapPopulator, otherwise MapTileCompletionUpdate throws
        // a NullReferenceException.
        mapPopulator = transform.parent.GetComponent<MapPopulator>();
    }

    private void Start() {
        objectLod = gameObject.AddComponent<ObjectLOD>();
    }

    private void OnDestroy() {
        mapTiles.Clear();
        // Clears the shared collider flag so that a collider coroutine stopped along with this
        // object cannot leave it set for other groups.
        meshColliderAddedThisFrame = false;
    }

    public void MapTileCompletionUpdate(int percentage) {
        mapPopulator.MapTileCompletionUpdate(percentage);

        // completion is a running sum of every reported percentage, not the latest value.
        completion += percentage;
    }

    public void AddTile(int x, int y) {
        var mapTileGO = new GameObject("MapTile " + x + "x" + y);
        mapTileGO.transform.parent = transform;

        var fileExists = LoadCache();
        var mapTile = mapTileGO.AddComponent<MapTile>();

        mapTile.tileX = x;
        mapTile.tileY = y;

        // When a cache exists, the tile loads only roads and does not write the cache again.
        if (fileExists) {
            mapTile.loadShoreline = false;
            mapTile.loadPolygons = false;
            mapTile.loadRoads = true;
            mapTile.saveCache = false;
        }

        mapTiles.Add(mapTile);

        numTiles++;
    }

    public IEnumerator TileReady(int maxCombines) {
        yield return StartCoroutine(CombineMaterials());
    }

    public void AddMeshToGroup(Material material, Vector3[] vertices, Vector2[] uvs, int[] indices, string id, int layer = -1) {
        if (material == null) {
            return;
        }
        var m = new MyMesh();
        m.vertices = vertices;
        m.uvs = uvs;
        m.uv2s = null;
        m.indices = indices;

        if (layer == -1) {
            // Pieces added without a layer go on this collider layer.
            layer = LayerMask.NameToLayer("Map Inaccurate Collider");
        }
        m.layer = layer;

        if (!combineMeshes.ContainsKey(material)) {
            combineMeshes[material] = new List<MyMesh>();
        }

        combineMeshes[material].Add(m);
    }

    IEnumerator CombineMaterials() {
        var verts = new List<Vector3>();
        var tris = new List<int>();
        var uvs = new List<Vector2>();
        var uv2s = new List<Vector2>();

        foreach (var material in combineMeshes.Keys) {
            // Waits while more materials are being combined across all groups than the limit
            // allows.
            while (maxCombinesPerFrame > -1 && combinesPerFrame > maxCombinesPerFrame) {
                yield return null;
            }

            combinesPerFrame++;

            int numMeshesPerObject = -1;

            var vc = 0;
            verts.Clear();
            tris.Clear();
            uvs.Clear();
            uv2s.Clear();
            var vcBeforeYield = 0;

            var id = "(unknown)";
            var pieces = combineMeshes[material];
            var cnt = 0;
            var layer = 0;
            foreach (var m in pieces) {
                // The emitted object takes the layer of the last piece added to it.
                layer = m.layer;

                // Flushes the buffer as its own object before it would pass 65000 vertices, so
                // each mesh stays under the 65535-vertex limit of 16-bit mesh indices.
                if (verts.Count + m.vertices.Length > 65000) {
                    var name = "Combined SPLITTED - " + material.name;
                    CreateMeshObject(name, material, verts.ToArray(), uvs.ToArray(), uv2s.ToArray(), tris.ToArray(), layer);
                    verts.Clear();
                    tris.Clear();
                    uvs.Clear();
                    uv2s.Clear();
                    cnt = 0;
                    vc = 0;
                }

                verts.AddRange(m.vertices);
                uvs.AddRange(m.uvs);

                foreach (var tri in m.indices) {
                    // Each piece's indices are local to that piece, so they are shifted by the
                    // vertices already in the buffer: after 300 buffered vertices, index 0 becomes
                    // 300.
                    tris.Add(tri + vc);
                }

                if (m.uv2s != null) {
                    uv2s.AddRange(m.uv2s);
                }

                vc += m.vertices.Length;
                vcBeforeYield += m.vertices.Length;

                id = m.id;

                if (numMeshesPerObject > 0) {
                    if (++cnt == numMeshesPerObject) {
                        var name = "Combined - " + material.name;
                        CreateMeshObject(name, material, verts.ToArray(), uvs.ToArray(), uv2s.ToArray(), tris.ToArray(), layer);

                        verts.Clear();
                        tris.Clear();
                        uvs.Clear();
                        uv2s.Clear();
                        cnt = 0;
                        vc = 0;
                    }
                }

                // Yields one frame for every maxCombineVerticesPerFrame vertices copied; with the
                // default of 100000 and 250000 copied, it yields twice and carries 50000 forward.
                while (vcBeforeYield >= maxCombineVerticesPerFrame) {
                    yield return null;
                    vcBeforeYield -= maxCombineVerticesPerFrame;
                }
            }

            // Emits whatever is left of this material after the last split.
            if (verts.Count > 0) {
                var name = "Combined - " + material.name;
                CreateMeshObject(name, material, verts.ToArray(), uvs.ToArray(), uv2s.ToArray(), tris.ToArray(), layer);
            }

            // Leaves at least one frame between materials unless the limit is turned off.
            if (maxCombinesPerFrame > -1) {
                yield return null;
            }

            combinesPerFrame--;
        }

        combineMeshes.Clear();
    }

    public GameObject CreateMeshObject(string goName, Material material, Vector3[] vertices, Vector2[] uvs, Vector2[] uv2s, int[] triangles, int layer) {
        var meshObject = new GameObject(goName);
        meshObject.transform.parent = transform;
        meshObject.transform.localPosition = Vector3.zero;

        var meshFilter = meshObject.AddComponent<MeshFilter>();
        meshFilter.sharedMesh = new Mesh();

        // The UVs are shifted into a low range first; see ValidateUVRange.
        uvs = ValidateUVRange(uvs);

        meshFilter.sharedMesh.vertices = vertices;
        meshFilter.sharedMesh.uv = uvs;
        if (uv2s != null && uv2s.Length > 0) {
            meshFilter.sharedMesh.uv2 = uv2s;
        }
        meshFilter.sharedMesh.triangles = triangles;
        meshFilter.sharedMesh.RecalculateNormals();

        // Tangents are computed only when the shader name contains Bump, since normal-mapped
        // shading reads them.
        if (material.shader.name.Contains("Bump")) {
            Utils.CalculateMeshTangents(meshFilter.sharedMesh);
        }

        var tileRenderer = meshObject.AddComponent<MeshRenderer>();
        tileRenderer.sharedMaterial = material;
        meshObject.isStatic = true;

        // Ground, bridge, park and water materials get an exact MeshCollider added later. Other
        // materials get a BoxCollider, which is disabled for foundations, walls and roofs.
        if (ShouldGenerateAccurateCollider(material.name)) {
            StartCoroutine(AddMeshColliderDelayed(meshObject, meshFilter.sharedMesh));
            meshObject.layer = layer;
        } else {
            var boxCollider = meshObject.AddComponent<BoxCollider>();
            meshObject.layer = layer;

            bool disabled = material.name.Contains("Foundation") || material.name.Contains("Wall") || material.name.Contains("Roof");
            if (disabled) {
                boxCollider.enabled = false;
            }
        }

        AddMapTileLODIfNeeded(material, meshObject, tileRenderer);

        return meshObject;
    }

    IEnumerator AddMeshColliderDelayed(GameObject go, Mesh mesh) {
        // A random delay of 0.1 to 1.1 seconds spreads collider creation over time. The static
        // flag then lets through one MeshCollider per frame across all groups and is released one
        // frame later.
        yield return new WaitForSeconds(0.1f + Random.value);
        while (meshColliderAddedThisFrame) {
            yield return null;
        }

        meshColliderAddedThisFrame = true;
        var collider = go.AddComponent<MeshCollider>();
        collider.sharedMesh = mesh;
        yield return null;
        meshColliderAddedThisFrame = false;
    }

    /// <summary>
    /// Subtracts whole multiples of 10 so that the smallest UV falls in the first 10-unit block,
    /// while keeping the offsets between vertices. With a minimum x of 23, the block index is 2,
    /// and an x of 47.5 becomes 7.5 + 10 * (4 - 2) = 27.5. An empty array returns null.
    /// </summary>
    private Vector2[] ValidateUVRange(Vector2[] uvs) {
        if (uvs.Length == 0) {
            return null;
        }

        var retArr = new Vector2[uvs.Length];

        // Find min tile index

        var min = uvs[0];

        for (int i = 1; i < uvs.Length; i++) {
            if (uvs[i].x < min.x) {
                min.x = uvs[i].x;
            }

            if (uvs[i].y < min.y) {
                min.y = uvs[i].y;
            }
        }

        // Block indices come from an int cast, which truncates toward zero.
        var minInd = new[] { (int)(min.x / 10f), (int)(min.y / 10f) };

        for (int i = 0; i < uvs.Length; i++) {
            var uv = uvs[i];

            var ux = (int)(uv.x / 10f);
            var uy = (int)(uv.y / 10f);

            uv.x = uv.x % 10;
            uv.y = uv.y % 10;

            var diffX = ux - minInd[0];
            var diffY = uy - minInd[1];

            if (diffX != 0) {
                uv.x += 10 * diffX;
            }

            if (diffY != 0) {
                uv.y += 10 * diffY;
            }

            retArr[i] = uv;
        }

        return retArr;
    }

    bool ShouldGenerateAccurateCollider(string materialName) {
        return materialName.Contains("Ground") || materialName.Contains("Bridge") || materialName.Contains("Park") || materialName.Contains("Water");
    }

    void AddMapTileLODIfNeeded(Material material, GameObject go, MeshRenderer tileRenderer) {
        // Materials with an LOD level of -1 or more get a MapTileLOD and start hidden, so
        // MapTileLOD fades them in when the player is near; lower levels are always drawn.
        if (MaterialManager.instance.GetMaterialLodLevel(material) >= -1f) {
            go.AddComponent<MapTileLOD>();
            tileRenderer.enabled = false;
        } else {
            tileRenderer.enabled = true;
        }
    }

    string GetCacheFileName() {
        return Application.persistentDataPath + "/" + gameObject.name;
    }

    bool LoadCache() {
        return false;
    }
}
