using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Builds one map tile's meshes and collision lines from the map server's features. A feature is
/// a map with "properties" (its tags), "v" (rings of [lng, lat] pairs) and "i" (triangle indices
/// over the points of all its rings, in order). Buildings are extruded by BuildingGenerator and
/// their outlines go to CollisionData; flat areas go to the tile group as they are.
/// </summary>
public class Geometry : MonoBehaviour
{
    /// <summary>
    /// Budgets of GenerateMeshes per frame; -1 means no limit. A geometry is one feature looked
    /// at, an element one mesh built (a flat area or a whole building).
    /// </summary>
    public static int maxGeometriesPerFrame = -1;
    public static int maxElementsPerFrame = -1;

    public int tileX;
    public int tileY;
    public string debugUrl;

    // Kinds of flat area, in drawing order: each lies a little above the ones before it.
    private const int GROUND = 0, PARK = 1, WATER = 2, ROAD = 3, BRIDGE = 4;
    // Material resources per kind; MapTileGroup gives accurate colliders by these names.
    private static readonly string[] areaMaterials = { "Materials/Ground", "Materials/Park", "Materials/Water", "Materials/Road", "Materials/Bridge" };
    private const float AREA_LAYER_HEIGHT = 0.002f;
    // Below -1, so that MapTileGroup shows flat areas at once, without a MapTileLOD.
    private const float AREA_LOD = -2f;

    // Tag values that make a flat area of a kind.
    private static readonly string[] waterValues = { "water", "ocean", "bay", "riverbank", "dock", "reservoir", "basin" };
    private static readonly string[] parkValues = { "park", "garden", "pitch", "playground", "golf_course", "common", "recreation_ground", "village_green", "grass", "meadow", "forest", "wood", "scrub", "grassland", "heath", "cemetery", "allotments" };

    // Used when Configuration names no building materials. No name contains another, since
    // MaterialManager matches LOD levels by name containment.
    private static readonly string[] defaultWallMaterials = { "Materials/Building Wall" };
    private static readonly string[] defaultRoofWallMaterials = { "Materials/Building Roofwall" };
    private static readonly string[] defaultBaseMaterials = { "Materials/Building Foundation" };
    private static readonly string[] defaultRoofMaterials = { "Materials/Building Rooftop" };

    private const float LEVEL_HEIGHT = 3f;      // Meters per "building:levels".
    private const float DEFAULT_LEVELS = 3f;
    // Meters per world unit at the equator: a unit is 1/1000 degree of longitude.
    private const double METERS_PER_UNIT = 111.32;

    private List<Dictionary<object, object>> features = new List<Dictionary<object, object>>();
    private MapTileGroup tileGroup;

    public void AddGeometry(Dictionary<object, object> data)
    {
        features.Add(data);
    }

    /// <summary>
    /// Builds the tile's ground and every feature added so far, within the per-frame budgets.
    /// </summary>
    public IEnumerator GenerateMeshes()
    {
        tileGroup = transform.parent.GetComponent<MapTileGroup>();

        // Positions are relative to origo, so nothing can be placed before the map has one.
        while (!MapPopulator.instance.initialized)
        {
            yield return null;
        }

        AddGround();

        int geometries = 0;
        int elements = 1;   // The ground.
        for (int i = 0; i < features.Count; i++)
        {
            try
            {
                if (AddFeature(features[i]))
                {
                    elements++;
                }
            }
            catch (Exception e)
            {
                // A malformed feature is skipped, so the rest of the tile still builds.
                GADebug.Error("Map feature " + i + " failed: " + e.Message + " x=" + tileX + " y=" + tileY + " url=" + debugUrl);
            }
            geometries++;

            if ((maxGeometriesPerFrame > -1 && geometries >= maxGeometriesPerFrame) ||
                (maxElementsPerFrame > -1 && elements >= maxElementsPerFrame))
            {
                geometries = 0;
                elements = 0;
                yield return null;
            }
        }

        features.Clear();
    }

    /// <summary>
    /// The ground under the whole tile; the features lie on it.
    /// </summary>
    private void AddGround()
    {
        // x holds longitude and y latitude; the tile's y grows southward.
        Vector2 min = MapTile.TileToLatLng(tileX, tileY);
        Vector2 max = MapTile.TileToLatLng(tileX + 1, tileY + 1);

        Vector3[] vertices = new Vector3[4];
        Vector2[] uvs = new Vector2[4];
        vertices[0] = ToUnity(min.x, min.y, out uvs[0]);
        vertices[1] = ToUnity(max.x, min.y, out uvs[1]);
        vertices[2] = ToUnity(max.x, max.y, out uvs[2]);
        vertices[3] = ToUnity(min.x, max.y, out uvs[3]);

        AddArea(GROUND, vertices, uvs, new int[] { 0, 1, 2, 0, 2, 3 });
    }

    /// <summary>
    /// Returns whether a mesh was built; features of other kinds are skipped.
    /// </summary>
    private bool AddFeature(Dictionary<object, object> feature)
    {
        Dictionary<object, object> tags = feature.ContainsKey("properties") ? feature["properties"] as Dictionary<object, object> : null;
        if (tags == null || !feature.ContainsKey("v") || !feature.ContainsKey("i"))
        {
            return false;
        }

        bool building = GetTag(tags, "building") != null && GetTag(tags, "building") != "no";
        int area = GetAreaKind(tags);
        if (!building && area < 0)
        {
            return false;
        }

        // The points of all rings in order, as the indices count them.
        List<Vector3> points = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<int> ringStarts = new List<int>();
        double lat = 0;
        foreach (object ring in (IList)feature["v"])
        {
            ringStarts.Add(points.Count);
            foreach (object point in (IList)ring)
            {
                IList lngLat = (IList)point;
                Vector2 uv;
                lat = Convert.ToDouble(lngLat[1], CultureInfo.InvariantCulture);
                points.Add(ToUnity(Convert.ToDouble(lngLat[0], CultureInfo.InvariantCulture), lat, out uv));
                uvs.Add(uv);
            }
        }

        IList indexList = (IList)feature["i"];
        int[] triangles = new int[indexList.Count - indexList.Count % 3];
        for (int i = 0; i < triangles.Length; i++)
        {
            triangles[i] = Convert.ToInt32(indexList[i], CultureInfo.InvariantCulture);
            if (triangles[i] < 0 || triangles[i] >= points.Count)
            {
                GADebug.Error("Map feature index " + triangles[i] + " is outside its " + points.Count + " points. url=" + debugUrl);
                return false;
            }
        }
        FaceUp(points, triangles);

        if (building)
        {
            AddBuilding(tags, points, uvs, ringStarts, triangles, lat);
        }
        else
        {
            AddArea(area, points.ToArray(), uvs.ToArray(), triangles);
        }
        return true;
    }

    /// <summary>
    /// The flat area kind of the tags, or -1 for none.
    /// </summary>
    private static int GetAreaKind(Dictionary<object, object> tags)
    {
        string bridge = GetTag(tags, "bridge");
        if ((bridge != null && bridge != "no") || GetTag(tags, "man_made") == "bridge")
        {
            return BRIDGE;
        }
        if (GetTag(tags, "highway") != null || GetTag(tags, "area:highway") != null || GetTag(tags, "amenity") == "parking")
        {
            return ROAD;
        }
        if (GetTag(tags, "water") != null || IsOneOf(GetTag(tags, "natural"), waterValues) ||
            IsOneOf(GetTag(tags, "waterway"), waterValues) || IsOneOf(GetTag(tags, "landuse"), waterValues))
        {
            return WATER;
        }
        if (IsOneOf(GetTag(tags, "leisure"), parkValues) || IsOneOf(GetTag(tags, "landuse"), parkValues) ||
            IsOneOf(GetTag(tags, "natural"), parkValues))
        {
            return PARK;
        }
        return -1;
    }

    private void AddArea(int kind, Vector3[] vertices, Vector2[] uvs, int[] triangles)
    {
        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i].y = kind * AREA_LAYER_HEIGHT;
        }

        Material material = MaterialManager.instance.GetMaterial(areaMaterials[kind], AREA_LOD, kind);
        tileGroup.AddMeshToGroup(material, vertices, uvs, triangles, areaMaterials[kind]);
    }

    private void AddBuilding(Dictionary<object, object> tags, List<Vector3> points, List<Vector2> uvs, List<int> ringStarts, int[] triangles, double lat)
    {
        Configuration cfg = Configuration.cfg;
        string[] wallNames = GetMaterialNames(cfg.buildingWallMaterials, defaultWallMaterials);

        // BuildingGenerator names this material in its log only.
        Material material = cfg.buildingWallMaterials != null && cfg.buildingWallMaterials.Length > 0 ?
            cfg.buildingWallMaterials[0] : ResourceSystem.Load(wallNames[0]) as Material;

        // One world unit spans 111.32 m times cos(lat) on the ground, both east and north.
        float height = (float)(GetHeightMeters(tags) / (METERS_PER_UNIT * Math.Cos(lat * Math.PI / 180.0)));

        BuildingGenerator.CreateBuildingMesh(material, points.ToArray(), uvs.ToArray(), triangles, tileGroup,
            wallNames,
            GetMaterialNames(cfg.buildingRoofWallMaterials, defaultRoofWallMaterials),
            GetMaterialNames(cfg.buildingBaseMaterials, defaultBaseMaterials),
            GetMaterialNames(cfg.buildingRoofMaterials, defaultRoofMaterials),
            height);

        // Every ring's edges block movement and sight; the outer ring also marks the inside.
        PolygonCollider polygon = new PolygonCollider();
        for (int r = 0; r < ringStarts.Count; r++)
        {
            int start = ringStarts[r];
            int end = r + 1 < ringStarts.Count ? ringStarts[r + 1] : points.Count;
            for (int i = start; i < end; i++)
            {
                // The last point joins the first; a ring that repeats its first point gives a
                // zero-length line there, which AddLine skips.
                Vector3 p = points[i];
                Vector3 q = points[i + 1 < end ? i + 1 : start];
                CollisionData.AddLine(p.x, p.z, q.x, q.z, tileX, tileY);

                if (r == 0 && p != q)
                {
                    polygon.AddPoint(new Vector2(p.x, p.z));
                }
            }
        }
        CollisionData.AddPolygon(polygon, tileX, tileY);
    }

    /// <summary>
    /// Meters from "height" or "building:height" (such as "12" or "12.5 m"), else from
    /// "building:levels", else a default number of levels.
    /// </summary>
    private static double GetHeightMeters(Dictionary<object, object> tags)
    {
        double value;
        if (TryParseNumber(GetTag(tags, "height"), out value) || TryParseNumber(GetTag(tags, "building:height"), out value))
        {
            return value;
        }
        if (TryParseNumber(GetTag(tags, "building:levels"), out value))
        {
            return value * LEVEL_HEIGHT;
        }
        return DEFAULT_LEVELS * LEVEL_HEIGHT;
    }

    /// <summary>
    /// Reads the number at the start of the text; units after it are ignored.
    /// </summary>
    private static bool TryParseNumber(string text, out double value)
    {
        value = 0;
        if (text == null)
        {
            return false;
        }
        int length = 0;
        while (length < text.Length && (char.IsDigit(text[length]) || text[length] == '.'))
        {
            length++;
        }
        return double.TryParse(text.Substring(0, length), NumberStyles.Float, CultureInfo.InvariantCulture, out value) && value > 0;
    }

    private static string[] GetMaterialNames(Material[] materials, string[] defaults)
    {
        if (materials == null || materials.Length == 0)
        {
            return defaults;
        }
        string[] names = new string[materials.Length];
        for (int i = 0; i < materials.Length; i++)
        {
            names[i] = materials[i].name;
        }
        return names;
    }

    /// <summary>
    /// Turns every triangle to face up, as Unity draws clockwise triangles seen from above.
    /// </summary>
    private static void FaceUp(List<Vector3> points, int[] triangles)
    {
        for (int i = 0; i < triangles.Length; i += 3)
        {
            Vector3 ab = points[triangles[i + 1]] - points[triangles[i]];
            Vector3 ac = points[triangles[i + 2]] - points[triangles[i]];
            // The y of the cross product ab x ac, which is up for a triangle that faces up.
            if (ab.z * ac.x - ab.x * ac.z < 0)
            {
                int temp = triangles[i + 1];
                triangles[i + 1] = triangles[i + 2];
                triangles[i + 2] = temp;
            }
        }
    }

    /// <summary>
    /// A map point as a Unity position relative to origo: east is x and north is z. The uv is the
    /// world position, so that textures run on across tiles.
    /// </summary>
    private static Vector3 ToUnity(double lng, double lat, out Vector2 uv)
    {
        DVector2 world = Location.LocToWorld(new DVector2(lat, lng));
        uv = new Vector2((float)world.x, (float)world.y);
        return Location.WorldToUnity(world);
    }

    private static string GetTag(Dictionary<object, object> tags, string key)
    {
        object value;
        return tags.TryGetValue(key, out value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
    }

    private static bool IsOneOf(string value, string[] values)
    {
        return value != null && Array.IndexOf(values, value) >= 0;
    }
}
