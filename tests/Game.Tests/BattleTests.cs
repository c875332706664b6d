/*
 * Drives the battle from outside the game. xUnit builds a fresh BattleTests, and so a fresh Play
 * on the start map, for every Fact, and Dispose tears it down. Tests act by pressing HUD buttons,
 * pushing JSON commands from play.server or turning the camera with Aim. They then poll with
 * play.Until and check either the messages the client sent, looked up by command, or the text of
 * play.Screen.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The battle: the start's session (stubs/Server/session.json: the player's abilities, an outpost,
/// the enemies) on the map of stubs/Server/map.json, through the start's level and commands, logged
/// in and past the loading screen.
/// </summary>
public class BattleTests : IDisposable
{
    readonly Play play = Play.OnTheStartMap();

    public BattleTests()
    {
        // Construction fails the test unless the client gets as far as its first move message and
        // shows the cannon in ability slot 1, so every Fact starts from a loaded battle.
        Assert.True(play.Until(() => play.Sent("move").Length == 1 && play.Screen.Contains("label Ability Name 1: CANNON")));
    }

    public void Dispose()
    {
        play.Dispose();
    }

    /// <summary>Turns the camera round its centre toward the tank named, as a drag does, until the turret follows.</summary>
    Vector3 Aim(string tank)
    {
        // Horizontal offset from the player's tank to the target; y is zeroed so the later angle
        // check compares ground-plane headings only.
        Vector3 want = GameObject.Find(tank).transform.position - PlayerController.GetPosition();
        want.y = 0f;
        Transform camera = GameCamera.instance.transform;
        // Heading difference in degrees, where Atan2(x, z) measures each heading from +z toward
        // +x. A target due +x (90) with the camera facing +z (0) gives 90, and a positive turn
        // about world up carries +z toward +x.
        float turn = (float)(Math.Atan2(want.x, want.z) - Math.Atan2(camera.forward.x, camera.forward.z)) * Mathf.Rad2Deg;
        camera.RotateAround(GameCamera.instance.cameraCenter.position, Vector3.up, turn);
        // Succeeds only once the turret points within 0.1 degrees of that offset; the caller gets
        // the offset back to measure the distance to the target.
        Assert.True(play.Until(() => Vector3.Angle(PlayerController.GetTurretDirection(), want) < 0.1f));
        return want;
    }

    [Fact]
    public void AbilityButtonWithAnEnemyInLineSendsUseNamingIt()
    {
        Aim("Enemy 1");
        play.Do("press Ability Button 1");
        Assert.True(play.Until(() => play.Sent("use").Length == 1));

        var use = play.Sent("use")[0];
        Assert.Equal("cannon", use["ability"]);
        Assert.Equal(new object[] { "Enemy 1" }, (object[])use["targets"]);
        // The button cools down, its ammo one less.
        Assert.Contains("label Ability Ammo 1: 19", play.Screen);
        // While it cools down the button drops out of the screen listing and must come back on its
        // own.
        Assert.DoesNotContain("button Ability Button 1:", play.Screen);
        Assert.True(play.Until(() => play.Screen.Contains("button Ability Button 1:")));
    }

    [Fact]
    public void AbilityButtonWithABuildingBetweenSendsNoTargetButTheWall()
    {
        Vector3 toEnemy = Aim("Enemy 2");
        play.Do("press Ability Button 1");
        Assert.True(play.Until(() => play.Sent("use").Length == 1));

        var use = play.Sent("use")[0];
        Assert.Empty((object[])use["targets"]);
        Vector3 hit = Location.WorldToUnity(new DVector2(Convert.ToDouble(use["targetX"]), Convert.ToDouble(use["targetY"])));
        Vector3 tank = PlayerController.GetPosition();
        // The shot landed more than 0.1 short of the enemy, and the collision data confirms that
        // the line from the tank to the enemy crosses an obstacle.
        Assert.True(Vector3.Distance(hit, tank) < toEnemy.magnitude - 0.1f);
        Assert.True(CollisionData.DoesLineCollide(tank.x, tank.z, toEnemy.x + tank.x, toEnemy.z + tank.z));
    }

    [Fact]
    public void HealthSetByTheServerMovesTheHealthBar()
    {
        Assert.Contains("bar Health Bar: 1.00", play.Screen);
        Vector3 scale = GameObject.Find("Health Bar").transform.localScale;
        play.server.SendJson("{ \"_cmd\": \"gomodify\", \"_type\": \"cast\", \"_id\": \"100\", \"id\": \"Player Tank\", " +
                             "\"components\": { \"Health\": { \"amount\": 40.0 } } }");
        // Health 40 reading 0.40 means a maximum of 100.
        Assert.True(play.Until(() => play.Screen.Contains("bar Health Bar: 0.40")));
        // Drained at 5 a second, in frames of a quarter second, the bar pulses at each fall, each pulse
        // starting before the last has ended; it ends on its own size.
        PlayerController.instance.GetComponent<Health>().regen = -5f;
        // 20 frames of 0.25 s make 5 s at -5 a second, so 25 is drained and 40 - 25 = 15 reads as
        // 0.15. The 10 frames without drain let the last pulse finish so the scale can be
        // compared.
        Scene.Step(20, 0.25f);
        PlayerController.instance.GetComponent<Health>().regen = 0f;
        Scene.Step(10, 0.25f);
        Assert.Contains("bar Health Bar: 0.15", play.Screen);
        Assert.Equal(scale, GameObject.Find("Health Bar").transform.localScale);
    }

    [Fact]
    public void EnemyWithoutRadarBlipsShowsItsHealthAndTeamColourAtOnce()
    {
        play.server.SendJson("{ \"_cmd\": \"goadd\", \"_type\": \"cast\", \"_id\": \"100\", \"id\": \"[Tank]Enemy 3\", \"components\": { " +
                             "\"Location\": { \"loc\": [60.1676, 24.9485], \"updateTransform\": true }, \"ObjectInfo\": { \"name\": \"Rommel\", \"team\": \"red\" }, " +
                             "\"VehicleController\": { \"enabled\": false }, \"Health\": { \"amount\": 50.0, \"max\": 100.0 } } }");
        // Its controller starts once its radar blips are taken away.
        Assert.True(play.Until(() => GameObject.Find("Enemy 3") != null));
        VehicleController enemy = GameObject.Find("Enemy 3").GetComponent<VehicleController>();
        enemy.radarBlips = null;
        enemy.enabled = true;
        Scene.Step();
        // Health 50 of a maximum of 100 reads 0.5 after a single frame.
        Assert.Equal(0.5f, enemy.GetComponent<Health>().progressBar.Value);
        Assert.True(play.Until(() => enemy.tankMarker.renderer.material.color.Equals(Constants.enemyColor)));
    }

    [Fact]
    public void AIPathFinderTargetSetWhileAPathIsWorkedOutGetsItsOwnPath()
    {
        // The session's request for a path to the player comes first.
        Assert.True(play.Until(() => play.Sent("ai_path").Length == 1));
        AIPathFinder finder = GameObject.Find("Enemy 2").GetComponent<AIPathFinder>();
        finder.targetObject = GameObject.Find("Enemy 1");
        Scene.Step();
        finder.targetPos = Location.UnityToWorld(Vector3.zero);
        // Three requests are expected: the session's, one for the target object, and one for the
        // position set while that object's path was still being worked out.
        Assert.True(play.Until(() => play.Sent("ai_path").Length == 3));
    }

    [Fact]
    public void ConquerButtonOfTheNearOutpostSendsConquer()
    {
        Assert.True(play.Until(() => play.Screen.Contains("button Conquer Button: CONQUER")));
        play.Do("press Conquer Button");
        Assert.True(play.Until(() => play.Sent("conquer").Length == 1));
        Assert.Equal("Player Tank", play.Sent("conquer")[0]["player"]);
        Assert.Equal("Esplanadi Outpost", play.Sent("conquer")[0]["outpost"]);
    }

    [Fact]
    public void EventWaitingOnAnActionRunsWhenTheActionsObjectGoes()
    {
        play.server.SendJson("{ \"_cmd\": \"goadd\", \"_type\": \"cast\", \"_id\": \"100\", \"id\": \"Test Action\", " +
                             "\"components\": { \"ActionData\": { \"duration\": 1000 }, \"ActionResponse\": {}, \"ActionHandler\": {} } }");
        play.server.SendJson("{ \"_cmd\": \"goadd\", \"_type\": \"cast\", \"_id\": \"101\", \"id\": \"After Action\", " +
                             "\"actionDependency\": \"Test Action\" }");
        Assert.True(play.Until(() => GameObject.Find("Test Action") != null));
        Assert.True(play.Until(() => GameObject.Find("After Action") != null));
        // By the time After Action exists, Test Action must already be gone: the add that names it
        // in actionDependency waits until that object is removed.
        Assert.Null(GameObject.Find("Test Action"));
    }
}
