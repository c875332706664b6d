using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A start of the program as a test drives it: the game server's stand-in with a session file, and
/// the first scene whose loader builds the Main level; commands go through the start's own Commands.
/// </summary>
public sealed class Play : IDisposable
{
    public readonly GameServer server;
    readonly string sessionFile = Path.GetTempFileName();
    MapServer map;
    string mapServerUrl;

    static string Root
    {
        get
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Game.slnx"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }

    /// <summary>The start command's session (stubs/Server/session.json).</summary>
    public static string StartSession { get { return File.ReadAllText(Path.Combine(Root, "stubs", "Server", "session.json")); } }

    /// <summary>The start command as a user meets it: its session on the map of stubs/Server/map.json,
    /// logged in as a new player and past the loading screen.</summary>
    public static Play OnTheStartMap()
    {
        MapServer map = new MapServer(0, Path.Combine(Root, "stubs", "Server", "map.json"), null);
        map.Start();
        string url = MainLevel.mapServerUrl;
        MainLevel.mapServerUrl = "http://127.0.0.1:" + map.Port + "/";
        Play play = new Play(StartSession) { map = map, mapServerUrl = url };
        play.Do("press Login Button");
        play.Do("type \"Email Field\" tanker@example.com");
        play.Do("type \"Password Field\" secret1");
        play.Do("press Registration Button");
        Assert.True(play.Until(() => ApplicationState.instance.playState == ApplicationState.PlayState.Play && !MapLoading.instance.loading));
        return play;
    }

    /// <summary>A start on a new device, or on the same one as the start before (its PlayerPrefs and cache kept).</summary>
    public Play(string session = "{}", bool sameDevice = false)
    {
        if (!sameDevice)
        {
            Scene.NewDevice();
        }
        Scene.Reset();
        File.WriteAllText(sessionFile, session);
        server = new GameServer(0, sessionFile) { Output = null };
        server.Start();
        Constants.server = "127.0.0.1";
        Constants.serverPort = server.Port;
        Constants.backupServerPort = Scene.FreePort();
        MainLevel.LoadFirstScene();
        Assert.True(Scene.StepUntil(() => ApplicationState.instance != null && ApplicationState.instance.playState > ApplicationState.PlayState.Connecting));
    }

    public void Dispose()
    {
        Scene.Reset();
        server.Stop();
        File.Delete(sessionFile);
        if (map != null)
        {
            map.Stop();
            MainLevel.mapServerUrl = mapServerUrl;
        }
    }

    /// <summary>Runs a line of the start's standard input, then a frame so that pressed buttons act.</summary>
    public void Do(string command)
    {
        Commands.Run(command);
        Scene.Step(2);
    }

    public string Screen { get { return Commands.Screen(); } }

    /// <summary>The messages with this command that the server has received.</summary>
    public Dictionary<object, object>[] Sent(string cmd)
    {
        return server.Received().Where(m => m["_cmd"] as string == cmd).ToArray();
    }

    public bool Until(Func<bool> done)
    {
        return Scene.StepUntil(done);
    }
}
