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
