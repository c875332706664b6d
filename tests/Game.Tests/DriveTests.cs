using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Tap to drive, the tank and the camera: the start's session (stubs/Server/session.json) on the map of
/// stubs/Server/map.json, through the start's level and commands, logged in and past the loading screen.
/// </summary>
public class DriveTests : IDisposable
{
    readonly Play play = Play.OnTheStartMap();

    public DriveTests()
    {
        // The tank's first move only tells the server where it stands.
        Assert.True(play.Until(() => play.Sent("move").Length == 1));
    }

    public void Dispose()
    {
        play.Dispose();
    }

    /// <summary>Whether the map's ground collider lies under <paramref name="point"/> yet.</summary>
    static bool OnGround(Vector3 point)
    {
        RaycastHit hit;
        return Physics.Raycast(point + Vector3.up * 10f, Vector3.down, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Map Inaccurate Collider"))
            && hit.collider is MeshCollider;
    }

    static Vector3[] PathOf(System.Collections.Generic.Dictionary<object, object> move)
    {
        return ((object[])move["path"]).Cast<object[]>()
            .Select(p => Location.WorldToUnity(new DVector2(Convert.ToDouble(p[0]), Convert.ToDouble(p[1])))).ToArray();
    }

    static string Number(double value)
    {
        return value.ToString("0.0#########", CultureInfo.InvariantCulture);
    }

    [Fact]
    public void TapOnTheGroundSendsAMoveWithAPathRoundTheBuilding()
    {
        // North of the L-shaped building, which stands between it and the tank at origo.
        Vector3 target = new Vector3(-0.6f, 0f, 1.95f);
        Vector3 tank = PlayerController.GetPosition();
        Assert.True(CollisionData.DoesLineCollide(tank.x, tank.z, target.x, target.z));
        Assert.True(play.Until(() => OnGround(target)));

        Vector3 at = GameController.instance.mainCamera.WorldToScreenPoint(target);
        play.Do(string.Format(CultureInfo.InvariantCulture, "tap {0:0} {1:0}", at.x, at.y));
        Assert.True(play.Until(() => play.Sent("move").Length == 2));

        Vector3[] path = PathOf(play.Sent("move")[1]);
        Assert.True(path.Length > 2);
        Assert.True(Vector3.Distance(path[0], tank) < 0.01f);
        Assert.True(Vector3.Distance(path[path.Length - 1], target) < 0.2f);
        for (int i = 0; i + 1 < path.Length; i++)
            Assert.False(CollisionData.DoesLineCollide(path[i].x, path[i].z, path[i + 1].x, path[i + 1].z));
        // The path line and the move marker show where the tank goes; a simulated move that stops
        // leaves them.
        Assert.NotNull(GameObject.Find("Vector path"));
        PlayerController.instance.playerTank.SimulateMovement(tank + new Vector3(0f, 0f, 0.2f));
        Scene.Step();
        Assert.NotNull(GameObject.Find("Vector path"));
        GameObject marker = GameObject.Find("MoveTarget");
        Assert.True(marker.renderer.enabled);
        Assert.True(Vector3.Distance(marker.transform.position, path[path.Length - 1]) < 0.2f);
        // The server answers the move by driving the tank along it.
        Assert.True(play.Until(() => Vector3.Distance(PlayerController.GetPosition(), tank) > 0.1f));
    }

    [Fact]
    public void VehicleControllerDrivesTheTankAlongItsPathToItsEnd()
    {
        Location location = PlayerController.instance.playerTank.location;
        Vector3[] path = { new Vector3(-0.4f, 0f, -0.2f), new Vector3(-0.8f, 0f, -0.6f) };
        string points = string.Join(", ", path.Select(p => Location.UnityToWorld(p)).Select(w => Number(w.x) + ", " + Number(w.y)));
        // As the server answers a move: the tank's path, in world coordinates.
        play.server.SendJson("{ \"_cmd\": \"gomodify\", \"_type\": \"cast\", \"_id\": \"100\", \"id\": \"Player Tank\", " +
                             "\"components\": { \"VehicleController\": { \"movePath\": [" + points + "] } } }");

        Vector3 last = PlayerController.GetPosition();
        int moved = 0;
        Assert.True(play.Until(() =>
        {
            Vector3 now = Location.WorldToUnity(location.pos);
            // Never faster than the tank's top speed.
            Assert.True(Vector3.Distance(now, last) <= PlayerController.instance.playerTank.maxSpeed / 30f + 0.001f);
            if (now != last) moved++;
            last = now;
            // The last correction goes out when the tank stops.
            return play.Sent("pos_update").Any(u => Convert.ToDouble(u["ppos"]) > 0.99);
        }));
        Assert.True(moved > 60);
        Assert.True(Vector3.Distance(Location.WorldToUnity(location.pos), path[1]) < 0.05f);
        Scene.Step(30);
        Assert.True(Vector3.Distance(PlayerController.GetPosition(), path[1]) < 0.05f);
    }

    [Fact]
    public void TapAboveTheMapAtHalfRenderSizeDrivesWhereTheCameraLooks()
    {
        PlatformOptions.instance.SetInt(PlatformOptions.OPTION_HIGH_RENDER_QUALITY, 0);
        PlatformOptions.instance.SetRenderCamera();
        // The top middle of the screen, above the map's horizon.
        play.Do("tap 480 630");
        Assert.True(play.Until(() => play.Sent("move").Length == 2));

        Vector3[] path = PathOf(play.Sent("move")[1]);
        Vector3 went = path[path.Length - 1] - path[0];
        Vector3 looks = GameController.instance.mainCamera.transform.forward;
        went.y = looks.y = 0f;
        Assert.True(Vector3.Angle(went, looks) < 1f);
    }

    [Fact]
    public void BurningTankStopsItsMoveSoundAndDust()
    {
        VehicleController tank = PlayerController.instance.playerTank;
        play.Do("tap 480 630");
        Assert.True(play.Until(() => tank.GetComponent<AudioSource>().isPlaying));
        play.server.SendJson("{ \"_cmd\": \"gomodify\", \"_type\": \"cast\", \"_id\": \"100\", \"id\": \"Player Tank\", " +
                             "\"components\": { \"ObjectBurn\": { \"destroyTime\": 30.0 } } }");
        Assert.True(play.Until(() => tank.GetComponent<ObjectBurn>() != null));
        Scene.Step();
        Assert.False(tank.GetComponent<AudioSource>().isPlaying);
        Assert.False(tank.dust.enableEmission);
    }

    [Fact]
    public void DragTurnsTheCameraByWhatItsSensitivityGives()
    {
        GameCamera camera = GameCamera.instance;
        camera.rotationSensitivity = 1.5f;
        Vector3 before = camera.transform.position - camera.cameraCenter.position;

        // 200 px to the right in ten moves of 20 px a frame: 20 * 640 / 960 degrees a frame, times the
        // sensitivity and the gain of so slow a drag, 0.1.
        play.Do("drag 300 300 500 300");
        Scene.Step(12);

        Vector3 after = camera.transform.position - camera.cameraCenter.position;
        double turned = (Math.Atan2(before.z, before.x) - Math.Atan2(after.z, after.x)) * 180.0 / Math.PI;
        Assert.Equal(10 * 20f * 640f / 960f * 1.5f * 0.1f, turned, 2);
    }

    [Fact]
    public void DragUpTiltsTheFarCameraInFromItsRadius()
    {
        GameCamera camera = GameCamera.instance;
        // 30 px up in ten moves: 2 * 0.2 degrees of tilt a frame from 45; the radius of 20 shrinks
        // by 0.4 a degree, and the height rises by 0.4 of what it lost.
        play.Do("drag 480 300 480 330");
        Scene.Step(12);

        float tilt = camera.transform.eulerAngles.x;
        Vector3 offset = camera.transform.position - camera.cameraCenter.position;
        Assert.Equal(49f, tilt, 3);
        Assert.Equal(20f - (tilt - 45f) * 0.4f, new Vector2(offset.x, offset.z).magnitude, 3);
        Assert.Equal(20f + (tilt - 45f) * 0.16f, offset.y, 3);
    }

    [Fact]
    public void ShotAgainWhileTheCameraShakesAndKicksLeavesItWhereItWas()
    {
        GameCamera camera = GameCamera.instance;
        Vector3 before = camera.transform.localPosition;
        // What Shooting does for each shot of the player's.
        camera.KickBack(1f, 8f);
        camera.Shake();
        Scene.Step(3);
        camera.KickBack(1f, 8f);
        camera.Shake();
        Scene.Step(30);

        Assert.True(Vector3.Distance(before, camera.transform.localPosition) < 1e-4f);
    }
}
