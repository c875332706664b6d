// The stand-in for the game server: listens on 127.0.0.1, speaks Talker's wire format (a 4-byte
// big-endian length, then a MessagePack map of _cmd, _type, _id and the event's data), sends each
// client a nonce, prints each message it receives as one line of JSON, answers requests, and after
// a login sends the session file's events and then the events handed to Send.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;

public class GameServer
{
    const int MaxMessageSize = 16 * 1024 * 1024;

    readonly int requestedPort;
    readonly Dictionary<string, string> refuse = new Dictionary<string, string>();
    readonly List<Dictionary<object, object>> sessionEvents = new List<Dictionary<object, object>>();
    /// <summary>The object whose VehicleController a client's "move" drives (the session's "drive"), or null.</summary>
    readonly string drive;

    readonly object sync = new object();
    readonly List<Client> clients = new List<Client>();
    readonly List<Dictionary<object, object>> waiting = new List<Dictionary<object, object>>();
    readonly List<Dictionary<object, object>> received = new List<Dictionary<object, object>>();
    TcpListener listener;

    /// <summary>Where each received message goes as a line of JSON; null prints nothing.</summary>
    public TextWriter Output = Console.Out;

    /// <summary>The port listened on (the one chosen by the system when 0 was asked for).</summary>
    public int Port { get; private set; }

    class Client
    {
        public TcpClient tcp;
        public NetworkStream stream;
        public bool loggedIn;
    }

    /// <param name="port">The port on 127.0.0.1; 0 lets the system choose one.</param>
    /// <param name="sessionFile">The session file (JSON), or null for none.</param>
    public GameServer(int port, string sessionFile)
    {
        requestedPort = port;
        if (string.IsNullOrEmpty(sessionFile)) return;
        var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
        using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(sessionFile), options))
        {
            if (doc.RootElement.TryGetProperty("refuse", out JsonElement r))
                foreach (JsonProperty p in r.EnumerateObject()) refuse[p.Name] = p.Value.GetString();
            if (doc.RootElement.TryGetProperty("drive", out JsonElement d)) drive = d.GetString();
            if (doc.RootElement.TryGetProperty("events", out JsonElement events))
                foreach (JsonElement e in events.EnumerateArray()) sessionEvents.Add((Dictionary<object, object>)FromJson(e));
        }
    }

    public void Start()
    {
        listener = new TcpListener(IPAddress.Loopback, requestedPort);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var accept = new Thread(Accept) { IsBackground = true, Name = "GameServer accept" };
        accept.Start();
    }

    public void Stop()
    {
        listener?.Stop();
        lock (sync)
        {
            foreach (Client c in clients) c.tcp.Close();
            clients.Clear();
        }
    }

    /// <summary>The messages received so far, in order, from every client.</summary>
    public Dictionary<object, object>[] Received()
    {
        lock (received) return received.ToArray();
    }

    /// <summary>Sends an event to every logged-in client; with none yet, it waits for the next login.</summary>
    public void Send(Dictionary<object, object> ev)
    {
        lock (sync)
        {
            bool sent = false;
            foreach (Client c in clients.ToArray())
                if (c.loggedIn) { Write(c, ev); sent = true; }
            if (!sent) waiting.Add(ev);
        }
    }

    /// <summary>Sends an event written as one JSON object, as typed on the program's standard input.</summary>
    public void SendJson(string json)
    {
        using (JsonDocument doc = JsonDocument.Parse(json))
        {
            if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new FormatException("an event is a JSON object");
            Send((Dictionary<object, object>)FromJson(doc.RootElement));
        }
    }

    void Accept()
    {
        while (true)
        {
            TcpClient tcp;
            try { tcp = listener.AcceptTcpClient(); }
            catch (Exception) { return; }
            tcp.NoDelay = true;
            var c = new Client { tcp = tcp, stream = tcp.GetStream() };
            lock (sync) clients.Add(c);
            var reader = new Thread(() => Serve(c)) { IsBackground = true, Name = "GameServer client" };
            reader.Start();
        }
    }

    void Serve(Client c)
    {
        try
        {
            string nonce = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            lock (sync) Write(c, new Dictionary<object, object> { ["_cmd"] = "nonce", ["_type"] = "cast", ["_id"] = "0", ["nonce"] = nonce });
            var packer = new MsgPack.BoxingPacker();
            byte[] header = new byte[4];
            while (ReadFully(c.stream, header))
            {
                int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
                if (length < 0 || length > MaxMessageSize) break;
                byte[] body = new byte[length];
                if (!ReadFully(c.stream, body)) break;
                object message;
                try { message = packer.Unpack(body); }
                catch (Exception e)
                {
                    // The length prefix keeps the stream in step past a message that does not unpack.
                    Console.Error.WriteLine("game server stand-in: a message of " + length + " bytes did not unpack: " + e.Message);
                    continue;
                }
                if (message is Dictionary<object, object> map) Receive(c, map);
            }
        }
        catch (Exception) { }
        lock (sync) clients.Remove(c);
        c.tcp.Close();
    }

    void Receive(Client c, Dictionary<object, object> map)
    {
        lock (received) received.Add(map);
        TextWriter output = Output;
        if (output != null) lock (output) output.WriteLine(ToJson(map));

        string cmd = map.TryGetValue("_cmd", out object o) ? o as string : null;
        string type = map.TryGetValue("_type", out o) ? o as string : null;
        object id = map.TryGetValue("_id", out o) ? o : null;
        // A move of two points or more drives the session's tank; the first move only tells where it stands.
        if (cmd == "move" && drive != null && map.TryGetValue("path", out o) && o is object[] path && path.Length > 1)
        {
            lock (sync) Write(c, Drive(path));
            return;
        }
        if (cmd == null || (type != "set" && type != "get") || cmd.EndsWith("_result") || cmd.EndsWith("_error")) return;

        lock (sync)
        {
            if (refuse.TryGetValue(cmd, out string reason))
            {
                Write(c, new Dictionary<object, object> { ["_cmd"] = cmd + "_error", ["_type"] = type, ["_id"] = id, ["reason"] = reason });
                return;
            }
            var result = new Dictionary<object, object> { ["_cmd"] = cmd + "_result", ["_type"] = type, ["_id"] = id };
            if (cmd == "newlogin")
            {
                string user = map.TryGetValue("user", out o) ? o as string ?? "" : "";
                int at = user.IndexOf('@');
                result["screen_name"] = at >= 0 ? user.Substring(0, at) : user;
                result["can_change_name"] = true;
            }
            Write(c, result);
            if (cmd == "newlogin")
            {
                c.loggedIn = true;
                foreach (Dictionary<object, object> ev in sessionEvents) Write(c, ev);
                foreach (Dictionary<object, object> ev in waiting) Write(c, ev);
                waiting.Clear();
            }
        }
    }

    /// <summary>The answer to a move: the driven object's VehicleController gets the path, its [x, y] points one after another.</summary>
    Dictionary<object, object> Drive(object[] path)
    {
        var points = new List<object>();
        foreach (object point in path)
            if (point is object[] xy && xy.Length == 2)
            {
                points.Add(Convert.ToDouble(xy[0], CultureInfo.InvariantCulture));
                points.Add(Convert.ToDouble(xy[1], CultureInfo.InvariantCulture));
            }
        var vehicle = new Dictionary<object, object> { ["movePath"] = points.ToArray() };
        return new Dictionary<object, object>
        {
            ["_cmd"] = "gomodify", ["_type"] = "cast", ["_id"] = "0", ["id"] = drive,
            ["components"] = new Dictionary<object, object> { ["VehicleController"] = vehicle }
        };
    }

    // Called with sync held, so that messages to a client keep their order.
    static void Write(Client c, Dictionary<object, object> map)
    {
        byte[] body = new MsgPack.BoxingPacker().Pack(map);
        byte[] frame = new byte[body.Length + 4];
        frame[0] = (byte)(body.Length >> 24);
        frame[1] = (byte)(body.Length >> 16);
        frame[2] = (byte)(body.Length >> 8);
        frame[3] = (byte)body.Length;
        Buffer.BlockCopy(body, 0, frame, 4, body.Length);
        try { c.stream.Write(frame, 0, frame.Length); }
        catch (Exception) { c.tcp.Close(); }
    }

    static bool ReadFully(Stream s, byte[] buffer)
    {
        int offset = 0;
        while (offset < buffer.Length)
        {
            int n = s.Read(buffer, offset, buffer.Length - offset);
            if (n <= 0) return false;
            offset += n;
        }
        return true;
    }

    /// <summary>
    /// A JSON value as BoxingPacker packs it and the game reads it: strings; numbers written with a
    /// '.' or an exponent as double, others as int (long when too big); booleans; arrays as object[];
    /// objects as Dictionary&lt;object, object&gt;.
    /// </summary>
    public static object FromJson(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                var map = new Dictionary<object, object>();
                foreach (JsonProperty p in e.EnumerateObject()) map[p.Name] = FromJson(p.Value);
                return map;
            case JsonValueKind.Array:
                var list = new List<object>();
                foreach (JsonElement item in e.EnumerateArray()) list.Add(FromJson(item));
                return list.ToArray();
            case JsonValueKind.String:
                return e.GetString();
            case JsonValueKind.Number:
                string raw = e.GetRawText();
                if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) >= 0) return e.GetDouble();
                if (e.TryGetInt32(out int i)) return i;
                if (e.TryGetInt64(out long l)) return l;
                return e.GetDouble();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            default:
                return null;
        }
    }

    /// <summary>A received value as one line of JSON; map keys become strings.</summary>
    public static string ToJson(object value)
    {
        using (var buffer = new MemoryStream())
        {
            using (var writer = new Utf8JsonWriter(buffer, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteJson(writer, value);
            return Encoding.UTF8.GetString(buffer.ToArray());
        }
    }

    static void WriteJson(Utf8JsonWriter w, object value)
    {
        switch (value)
        {
            case null: w.WriteNullValue(); break;
            case string s: w.WriteStringValue(s); break;
            case bool b: w.WriteBooleanValue(b); break;
            case float f when float.IsFinite(f): w.WriteNumberValue(f); break;
            case double d when double.IsFinite(d): w.WriteNumberValue(d); break;
            case float f: w.WriteStringValue(f.ToString(CultureInfo.InvariantCulture)); break;
            case double d: w.WriteStringValue(d.ToString(CultureInfo.InvariantCulture)); break;
            case ulong u: w.WriteNumberValue(u); break;
            case uint u: w.WriteNumberValue(u); break;
            case int i: w.WriteNumberValue(i); break;
            case long l: w.WriteNumberValue(l); break;
            case IDictionary map:
                w.WriteStartObject();
                foreach (DictionaryEntry entry in map)
                {
                    w.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture) ?? "");
                    WriteJson(w, entry.Value);
                }
                w.WriteEndObject();
                break;
            case IEnumerable items:
                w.WriteStartArray();
                foreach (object item in items) WriteJson(w, item);
                w.WriteEndArray();
                break;
            default:
                w.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
                break;
        }
    }
}
