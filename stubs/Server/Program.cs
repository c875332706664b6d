// The stand-in for the game server: the command line. It starts the game server's part
// (GameServer.cs) and the map server's and asset host's part (MapServer.cs) on 127.0.0.1, hands each
// JSON line of standard input to the game server as an event, and runs until it is stopped (Ctrl+C or
// SIGTERM).
using System;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;

public static class Program
{
    const string Usage = "usage: Server [--game-port N] [--session FILE] [--map-port N] [--map-data FILE] [--assets DIR]";

    public static int Main(string[] args)
    {
        int gamePort = 3327;
        string session = null;
        int mapPort = 8080;
        string mapData = null, assets = null;
        for (int i = 0; i < args.Length; i++)
        {
            string option = args[i];
            if (option == "-h" || option == "--help")
            {
                Console.WriteLine(Usage);
                return 0;
            }
            if (i + 1 >= args.Length)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            string value = args[++i];
            switch (option)
            {
                case "--game-port": gamePort = int.Parse(value); break;
                case "--session": session = value; break;
                case "--map-port": mapPort = int.Parse(value); break;
                case "--map-data": mapData = value; break;
                case "--assets": assets = value; break;
                default:
                    Console.Error.WriteLine("unknown option " + option);
                    Console.Error.WriteLine(Usage);
                    return 2;
            }
        }

        var game = new GameServer(gamePort, session);
        game.Start();
        Console.Error.WriteLine("game server stand-in: listening on 127.0.0.1:" + game.Port);
        var map = new MapServer(mapPort, mapData, assets);
        map.Start();
        Console.Error.WriteLine("map server stand-in: listening on http://127.0.0.1:" + map.Port + "/ (assets under /assets/)");

        var stop = new ManualResetEvent(false);
        Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
        using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stop.Set(); });
        var input = new Thread(() => ReadInput(game)) { IsBackground = true, Name = "standard input" };
        input.Start();
        stop.WaitOne();
        map.Stop();
        game.Stop();
        return 0;
    }

    /// <summary>Each line of standard input is one event, a JSON object; the end of the input stops nothing.</summary>
    static void ReadInput(GameServer game)
    {
        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            if (line.Trim().Length == 0) continue;
            try { game.SendJson(line); }
            catch (Exception e) when (e is JsonException || e is FormatException)
            {
                Console.Error.WriteLine("game server stand-in: not an event: " + e.Message);
            }
        }
    }
}
