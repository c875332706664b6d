/*
 * Checks Talker's link to a game server started in-process: events sent and received, session
 * events that build objects, value queries answered from the scene, and falling back to the backup
 * port. The constructor saves the static Constants it changes and points both ports at free
 * loopback ports with nothing listening, so a test reaches a server only on the port it assigns
 * from StartServer. Dispose resets the scene, stops the server and restores the saved values. Each
 * test adds the components it needs by hand instead of loading a level.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>Talker against the game server's stand-in, started in-process on a free loopback port.</summary>
public class TalkerTests : IDisposable
{
    /// <summary>
    /// Saved so Dispose can restore them; tests run one at a time, so no other test sees the
    /// changed values meanwhile.
    /// </summary>
    readonly string oldServer = Constants.server;
    readonly int oldPort = Constants.serverPort;
    readonly int oldBackupPort = Constants.backupServerPort;
    readonly float oldTimeout = Constants.connectionProblemTimeout;
    GameServer server;

    public TalkerTests()
    {
        Scene.Reset();
        Constants.server = "127.0.0.1";
        // FreePort releases the port right away, so nothing listens there and connecting to it is
        // refused unless a test starts a server on it.
        Constants.serverPort = Scene.FreePort();
        Constants.backupServerPort = Scene.FreePort();
    }

    public void Dispose()
    {
        Scene.Reset();
        server?.Stop();
        Constants.server = oldServer;
        Constants.serverPort = oldPort;
        Constants.backupServerPort = oldBackupPort;
        Constants.connectionProblemTimeout = oldTimeout;
    }


    GameServer StartServer(string session = null)
    {
        // Port 0 lets the server pick a free port, which callers read back from Port.
        server = new GameServer(0, session) { Output = null };
        server.Start();
        return server;
    }

    static T Add<T>(string name) where T : Component
    {
        return new GameObject(name).AddComponent<T>();
    }


    Dictionary<object, object> Received(string cmd)
    {
        // The first received message with that command, or null while none has arrived, which is
        // what the StepUntil loops poll for.
        return server.Received().FirstOrDefault(m => m["_cmd"] as string == cmd);
    }

    static void LogIn()
    {
        var data = new Dictionary<object, object> { ["user"] = "tester@example.com", ["passwd"] = "0a1b" };
        Talker.instance.SendMsg(new FeralEvent("newlogin", "set", data));
    }

    [Fact]
    public void SentEventArrivesAtTheServerWithItsData()
    {
        Constants.serverPort = StartServer().Port;
        Add<Talker>("Talker");
        var ev = new FeralEvent("move", "cast", new Dictionary<object, object> { ["speed"] = 2.5, ["tile"] = 12, ["name"] = "tank" });

        Talker.instance.SendMsg(ev);

        Assert.True(Scene.StepUntil(() => Received("move") != null && Talker.instance.nonce != null));
        Dictionary<object, object> got = Received("move");
        Assert.Equal("cast", got["_type"]);
        Assert.Equal(ev.id, got["_id"]);
        // Numbers keep their types: 2.5 comes back as a double and 12 as an int.
        Assert.Equal(2.5, got["speed"]);
        Assert.Equal(12, got["tile"]);
        Assert.Equal("tank", got["name"]);
    }

    [Fact]
    public void SessionGoAddCreatesTheObjectWithItsComponentValues()
    {
        string session = Path.GetTempFileName();
        // The goadd builds Tank7 with transform and component values. The gomodify, delayed by
        // 200, then sets a member of the ObjectAdder's location member and the ObjectAdder's own
        // id.
        File.WriteAllText(session, @"{ ""events"": [ { ""_cmd"": ""goadd"", ""_type"": ""cast"", ""_id"": ""1"", ""id"": ""Tank7"",
            ""components"": { ""Transform"": { ""localPosition"": [1.5, 2.0, -3.0] },
                              ""ObjectInfo"": { ""rank"": ""Major"", ""isPlayer"": true },
                              ""ActionData"": { ""duration"": 1500 }, ""ObjectAdder"": { } } },
            { ""_cmd"": ""gomodify"", ""_type"": ""cast"", ""_id"": ""2"", ""id"": ""Tank7"", ""delay"": 200,
              ""components"": { ""ObjectAdder"": { ""location:updateTransform"": true, ""id"": ""T7"" } } } ] }");
        Constants.serverPort = StartServer(session).Port;
        File.Delete(session);
        Add<Configuration>("Configuration");
        Add<EventManager>("EventManager");
        Add<Talker>("Talker");
        Add<GOMessageHandler>("GOMessageHandler");
        // One frame runs the added components' startup before the login message is sent.
        Scene.Step();

        LogIn();

        Assert.True(Scene.StepUntil(() => GameObject.Find("Tank7") != null));
        GameObject tank = GameObject.Find("Tank7");
        Assert.Equal(new Vector3(1.5f, 2f, -3f), tank.transform.localPosition);
        Assert.Equal("Major", tank.GetComponent<ObjectInfo>().rank);
        Assert.True(tank.GetComponent<ObjectInfo>().isPlayer);
        Assert.Equal(1500, tank.GetComponent<ActionData>().duration);
        // A member of a member, then one of the component itself.
        ObjectAdder adder = tank.GetComponent<ObjectAdder>();
        // The gomodify is delayed, so it is polled for rather than checked once along with the
        // goadd's values.
        Assert.True(Scene.StepUntil(() => adder.location != null && adder.location.updateTransform));
        Assert.Equal("T7", adder.id);
    }

    [Fact]
    public void QueryValueIsAnsweredWithValuesFromTheScene()
    {
        Constants.serverPort = StartServer().Port;
        Add<EventManager>("EventManager");
        Add<Talker>("Talker");
        Add<ClientValueQuery>("ClientValueQuery");
        ObjectInfo info = Add<ObjectInfo>("Tank");
        info.rank = "Major";
        info.transform.position = new Vector3(4.5f, 0f, 1f);
        Scene.Step();

        LogIn();
        // Each key names object, component and member path separated by colons. The null values
        // come back filled in a query_value_result that keeps the query's _id.
        server.Send(new Dictionary<object, object>
        {
            ["_cmd"] = "query_value", ["_type"] = "get", ["_id"] = "q1",
            ["Tank:Transform:position:x"] = null, ["Tank:ObjectInfo:rank"] = null,
        });

        Assert.True(Scene.StepUntil(() => Received("query_value_result") != null));
        Dictionary<object, object> answer = Received("query_value_result");
        Assert.Equal("q1", answer["_id"]);
        // The position comes back as a float, 4.5f.
        Assert.Equal(4.5f, answer["Tank:Transform:position:x"]);
        Assert.Equal("Major", answer["Tank:ObjectInfo:rank"]);
    }

    [Fact]
    public void TalkerConnectsOnTheBackupPortWhenTheMainPortIsClosed()
    {
        // Only the backup port has a server. The main port from the constructor refuses, so
        // getting a nonce shows Talker moved on to the backup.
        Constants.backupServerPort = StartServer().Port;

        Add<Talker>("Talker");

        Assert.True(Scene.StepUntil(() => Talker.instance.nonce != null));
    }

    [Fact]
    public void UnansweredRequestMakesTalkerConnectAgain()
    {
        // A short problem timeout makes the unanswered request count as failed after 0.3 seconds.
        Constants.connectionProblemTimeout = 0.3f;
        // This listener accepts Talker's first connection but never answers on it.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        Constants.serverPort = ((IPEndPoint)silent.LocalEndpoint).Port;
        Constants.backupServerPort = StartServer().Port;
        Add<Talker>("Talker");
        // Waits up to five seconds (5,000,000 microseconds) for Talker's connection to be pending
        // before accepting it.
        Assert.True(silent.Server.Poll(5000000, SelectMode.SelectRead));
        using (TcpClient first = silent.AcceptTcpClient())
        {
            // The main port now refuses, so the new connection goes to the backup port.
            silent.Stop();
            Talker.instance.SendMsg(new FeralEvent("registration", "set"));

            Assert.True(Scene.StepUntil(() => Talker.instance.nonce != null));
            // The first connection was closed: its stream ends after the request.
            first.ReceiveTimeout = 5000;
            var buffer = new byte[256];
            while (first.GetStream().Read(buffer, 0, buffer.Length) > 0) { }
        }
    }
}
