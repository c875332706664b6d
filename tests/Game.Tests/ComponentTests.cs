/*
 * Each test builds its own world, most of them a bare scene after Scene.Reset, and drives it with
 * Scene.Step, some with a fixed frame length. Each then checks the geometry, timing or lifetime of
 * what one component produced. The main-menu test runs a full Play instead, and the weapon-trail
 * test registers the battle assets so it can instantiate a prefab.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The effects, layout helpers, labels and debug aids, in a bare scene or the start's level.</summary>
public class ComponentTests
{
    [Fact]
    public void SmokePillarBuildsItsTubeAndMovesItWhileSeen()
    {
        Scene.Reset();
        Camera cam = new GameObject("Camera").AddComponent<Camera>();
        cam.transform.position = new Vector3(0f, 5f, -20f);
        SmokePillar pillar = new GameObject("Smoke").AddComponent<SmokePillar>();
        Mesh mesh = pillar.GetComponent<MeshFilter>().sharedMesh;

        // 50 rings of 9 vertices, the last closing each ring on its first; each quad joins a ring to the next.
        Assert.Equal(50 * 9, mesh.vertices.Length);
        Assert.Equal(49 * 8 * 6, mesh.triangles.Length);
        // The largest index is 449, the last vertex of the last ring.
        Assert.Equal(50 * 9 - 1, mesh.triangles.Max());
        for (int ring = 0; ring < 50; ring++) Assert.Equal(mesh.vertices[ring * 9], mesh.vertices[ring * 9 + 8]);
        // In each quad the third index is the second plus 9, so those two vertices sit one ring
        // apart.
        for (int i = 0; i < mesh.triangles.Length; i += 6) Assert.Equal(9, mesh.triangles[i + 2] - mesh.triangles[i + 1]);

        Vector3[] before = (Vector3[])mesh.vertices.Clone();
        Scene.Step();
        // With the camera at z = -20 facing +z toward the pillar at the origin, one frame changes
        // at least one vertex.
        Assert.Contains(Enumerable.Range(0, before.Length), i => before[i] != mesh.vertices[i]);

        // Turned 180 degrees about y, the camera faces -z, away from the pillar, and the next
        // frame leaves every vertex as it was.
        cam.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        before = (Vector3[])mesh.vertices.Clone();
        Scene.Step();
        Assert.Equal(before, mesh.vertices);
    }

    [Fact]
    public void ExplodedDebrisShrinksToItsFaceCentreAndStaysThere()
    {
        Scene.Reset();
        GameObject debris = new GameObject("Debris");
        MeshFilter filter = debris.AddComponent<MeshFilter>();
        filter.sharedMesh = new Mesh { vertices = new[] { Vector3.zero, new Vector3(0.03f, 0f, 0f), new Vector3(0f, 0f, 0.03f) }, triangles = new[] { 0, 1, 2 } };
        debris.AddComponent<MeshExploder>();

        Scene.Step(30 * 30);

        foreach (Vector3 v in filter.mesh.vertices)
        {
            // The triangle's centroid is ((0 + 0.03 + 0) / 3, 0, (0 + 0 + 0.03) / 3) = (0.01, 0,
            // 0.01); after 900 frames each vertex must lie within 1e-4 of it.
            Assert.True(Vector3.Distance(v, new Vector3(0.01f, 0f, 0.01f)) < 1e-4f);
        }
    }

    [Fact]
    public void MainMenuShowsTheVersionInTheCornerThatCustomAlignPlaces()
    {
        using (var play = new Play())
        {
            GameController.instance.ShowMainMenu();
            Assert.True(play.Until(() => play.Screen.Contains("label Version Label: Version: " + Constants.clientVersion)));
            // The corner sits half the screen width along x and minus half its height along y from
            // its parent's origin.
            Assert.Equal(new Vector3(Screen.width / 2f, -Screen.height / 2f, 0f), GameObject.Find("Version Corner").transform.localPosition);
        }
    }

    [Fact]
    public void ClientSpeedHalfRunsTheGameAtHalfTime()
    {
        Scene.Reset();
        Configuration configuration = new GameObject("Configuration").AddComponent<Configuration>();
        configuration.clientSpeed = Configuration.ClientSpeed.Half;
        Scene.Step();
        Assert.Equal(0.5f, Time.timeScale);

        float before = Time.time;
        Scene.Step(1, 0.1f);
        // The stub's Time.Advance multiplies each frame's real length by timeScale, so a 0.1 s
        // frame at 0.5 adds 0.05 to Time.time; the check is to 5 decimals.
        Assert.Equal(before + 0.05f, Time.time, 5);
    }

    [Fact]
    public void ExplosionLightFadesOnceAndStaysOut()
    {
        Scene.Reset();
        Light light = new GameObject("Flash").AddComponent<Light>();
        LightAnimator animator = light.gameObject.AddComponent<LightAnimator>();
        animator.explosionLightTime = 1f;

        Scene.Step(15);
        // After 15 frames the light stands at 10 * sin(pi / 2) = 10, its peak.
        Assert.Equal(10f * Mathf.Sin(0.5f * Mathf.PI), light.intensity, 3);
        // Half a period later the sine would be at -10, a period later back at 10.
        Scene.Step(30);
        Assert.Equal(0f, light.intensity, 3);
        Scene.Step(30);
        Assert.Equal(0f, light.intensity, 3);
    }

    [Fact]
    public void WeaponTrailTakesItsMeshAndMaterialCopiesWithIt()
    {
        Scene.Reset();
        new GameObject("World");
        new GameObject("Game").AddComponent<GameController>();
        Battle.Register();
        WeaponTrail trail = ((GameObject)Object.Instantiate(Resources.Load("Prefabs/Effects/WeaponTrail"))).GetComponent<WeaponTrail>();
        trail.endPos = new Vector3(0f, 0f, 10f);
        Scene.Step();
        Mesh mesh = trail.cylinder.sharedMesh;
        Material material = trail.cylinder.renderer.sharedMaterial;
        // Handles to the trail's mesh and material are kept to check that they go with the trail.
        Assert.True(mesh != null && material != null);

        Scene.Step(20);
        // After 20 frames the trail is destroyed and so are its mesh and material; destroyed
        // objects compare equal to null, as in Unity.
        Assert.True(trail == null);
        Assert.True(mesh == null);
        Assert.True(material == null);
    }
}
