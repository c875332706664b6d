using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start: does the Unity player's part. It points the game at the stand-in servers, creates the
/// first scene's object with MainSceneLoader, builds the "Main" level when that is loaded, runs the
/// frames in real time and hands the commands read on standard input to the game.
/// </summary>
public static class Program
{
    const string Usage = "usage: Start [--server HOST] [--port N] [--backup-port N] [--map-url URL] [--asset-url URL] [--data DIR] [--fps N]";

    public static int Main(string[] args)
    {
        int fps = 30;
        // The stand-in servers run on this machine.
        Constants.server = "127.0.0.1";
        Constants.serverPort = 3327;
        Constants.backupServerPort = 3328;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            string value = args[i + 1];
            switch (args[i])
            {
                case "--server": Constants.server = value; break;
                case "--port": Constants.serverPort = int.Parse(value); break;
                case "--backup-port": Constants.backupServerPort = int.Parse(value); break;
                case "--map-url": MainLevel.mapServerUrl = value; break;
                case "--asset-url": MainLevel.assetUrl = value; break;
                case "--data": Application.persistentDataPath = System.IO.Path.GetFullPath(value); break;
                case "--fps": fps = int.Parse(value); break;
                default: Console.Error.WriteLine(Usage); return 2;
            }
        }
        if (args.Length % 2 != 0)
        {
            Console.Error.WriteLine(Usage);
            return 2;
        }

        MainLevel.LoadFirstScene();

        ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Enqueue(line);
            }
        });
        reader.IsBackground = true;
        reader.Start();

        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        while (true)
        {
            // One command a frame, so that what a press brings up is there for the next command.
            if (commands.TryDequeue(out string command) && !Commands.Run(command))
            {
                PlayerPrefs.Save();
                return 0;
            }
            double now = clock.Elapsed.TotalSeconds;
            Engine.Step((float)(now - last));
            last = now;
            double wait = 1.0 / fps - (clock.Elapsed.TotalSeconds - now);
            if (wait > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }
    }
}
