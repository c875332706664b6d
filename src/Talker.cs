using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// The connection to the game server over TCP. Each message, either way, is a 4-byte big-endian
/// length followed by a MessagePack map holding _cmd, _type and _id beside the event's data.
/// The server's first message brings the nonce; every later one becomes a FeralEvent handed to
/// the EventManager on the main thread, in the order it came. A request ("set" or "get") left
/// without an answer for Constants.connectionProblemTimeout seconds is a connection problem:
/// the connection is made again, on the main port and then on the backup port.
/// </summary>
public class Talker : MonoBehaviour
{
    public static Talker instance = null;
    public string nonce;

    private const int MAX_MESSAGE_SIZE = 16 * 1024 * 1024;
    private const int RETRY_DELAY_MS = 1000; // Between rounds when neither port answers.

    private MsgPack.BoxingPacker packer = new MsgPack.BoxingPacker();

    // The socket and the messages waiting for it; guarded by sendLock.
    private object sendLock = new object();
    private TcpClient client;
    private NetworkStream stream;
    private List<byte[]> unsent = new List<byte[]>();

    // Raised on every (re)connect and on close; a reader thread of an older connection stops.
    private int connection = 0;
    private bool closed = false;

    // Read by the background thread, drained in Update.
    private Queue<Dictionary<object, object>> received = new Queue<Dictionary<object, object>>();

    // Requests waiting for their answer: id -> Time.realtimeSinceStartup when sent.
    private Dictionary<string, float> openRequests = new Dictionary<string, float>();

    void Awake()
    {
        instance = this;
        Connect();
    }

    void OnDestroy()
    {
        lock (sendLock)
        {
            closed = true;
            connection++;
            CloseSocket();
        }
        if (instance == this)
        {
            instance = null;
        }
    }

    public void SendMsg(FeralEvent ev)
    {
        Dictionary<object, object> msg = new Dictionary<object, object>();
        msg["_cmd"] = ev.Name();
        msg["_type"] = ev.type;
        msg["_id"] = ev.id;
        if (ev.data != null)
        {
            foreach (KeyValuePair<object, object> entry in ev.data)
            {
                if (!msg.ContainsKey(entry.Key))
                {
                    msg[entry.Key] = entry.Value;
                }
            }
        }

        byte[] body = packer.Pack(msg);
        byte[] frame = new byte[body.Length + 4];
        frame[0] = (byte) (body.Length >> 24);
        frame[1] = (byte) (body.Length >> 16);
        frame[2] = (byte) (body.Length >> 8);
        frame[3] = (byte) body.Length;
        Buffer.BlockCopy(body, 0, frame, 4, body.Length);

        if (IsRequest(ev.Name(), ev.type))
        {
            openRequests[ev.id] = Time.realtimeSinceStartup;
        }
        Log("send " + ev.Name() + " type=" + ev.type + " id=" + ev.id);

        lock (sendLock)
        {
            if (stream == null)
            {
                unsent.Add(frame);
                return;
            }
            try
            {
                stream.Write(frame, 0, frame.Length);
            }
            catch (Exception e)
            {
                // The reader thread sees the closed socket and connects again.
                Log("send failed: " + e.Message);
                unsent.Add(frame);
                CloseSocket();
            }
        }
    }

    void Update()
    {
        while (true)
        {
            Dictionary<object, object> map;
            lock (received)
            {
                if (received.Count == 0)
                {
                    break;
                }
                map = received.Dequeue();
            }
            Handle(map);
        }

        foreach (float sent in openRequests.Values)
        {
            if (Time.realtimeSinceStartup - sent > Constants.connectionProblemTimeout)
            {
                Log("no answer in " + Constants.connectionProblemTimeout + " s, connecting again");
                openRequests.Clear();
                Connect();
                break;
            }
        }
    }

    private void Handle(Dictionary<object, object> map)
    {
        string cmd = map.ContainsKey("_cmd") ? map["_cmd"] as string : null;
        string type = map.ContainsKey("_type") ? map["_type"] as string : null;
        string id = map.ContainsKey("_id") ? Convert.ToString(map["_id"]) : null;
        if (cmd == null)
        {
            Log("received a message without _cmd");
            return;
        }
        if (cmd == "nonce")
        {
            nonce = map["nonce"] as string;
            Log("received nonce");
            return;
        }
        if (id != null && (cmd.EndsWith("_result") || cmd.EndsWith("_error")))
        {
            openRequests.Remove(id);
        }
        Log("received " + cmd + " type=" + type + " id=" + id);
        if (EventManager.instance == null)
        {
            Log("no EventManager for " + cmd);
            return;
        }
        // The header is the event's own; the data holds the rest.
        map.Remove("_cmd");
        map.Remove("_type");
        map.Remove("_id");
        EventManager.instance.TriggerEvent(new FeralEvent(cmd, type, id, map));
    }

    /// <summary>
    /// A request expects an answer; a "set" or "get" that is itself an answer does not.
    /// </summary>
    private static bool IsRequest(string name, string type)
    {
        return (type == "set" || type == "get") && name != null
            && !name.EndsWith("_result") && !name.EndsWith("_error");
    }

    /// <summary>
    /// Drops the current socket and connects anew on a background thread.
    /// </summary>
    private void Connect()
    {
        string host = Constants.server;
        int port = Constants.serverPort;
        int backupPort = Constants.backupServerPort;
        int number;
        lock (sendLock)
        {
            if (closed)
            {
                return;
            }
            number = ++connection;
            CloseSocket();
        }
        Thread thread = new Thread(() => Run(number, host, port, backupPort));
        thread.IsBackground = true;
        thread.Name = "Talker";
        thread.Start();
    }

    private bool IsCurrent(int number)
    {
        lock (sendLock)
        {
            return number == connection;
        }
    }

    // Called with sendLock held.
    private void CloseSocket()
    {
        if (client != null)
        {
            client.Close();
        }
        client = null;
        stream = null;
    }

    /// <summary>
    /// The background thread of one connection: connects (main port, then backup), sends what
    /// waited, reads until the socket ends, and connects again while still the current one.
    /// </summary>
    private void Run(int number, string host, int port, int backupPort)
    {
        while (IsCurrent(number))
        {
            TcpClient c = Open(host, port);
            if (c == null && IsCurrent(number))
            {
                c = Open(host, backupPort);
            }
            if (c == null)
            {
                for (int waited = 0; waited < RETRY_DELAY_MS && IsCurrent(number); waited += 50)
                {
                    Thread.Sleep(50);
                }
                continue;
            }

            NetworkStream s;
            lock (sendLock)
            {
                if (number != connection)
                {
                    c.Close();
                    return;
                }
                client = c;
                stream = s = c.GetStream();
                try
                {
                    foreach (byte[] frame in unsent)
                    {
                        s.Write(frame, 0, frame.Length);
                    }
                    unsent.Clear();
                }
                catch (Exception e)
                {
                    Log("send failed: " + e.Message);
                }
            }

            Read(number, s);

            lock (sendLock)
            {
                if (number != connection)
                {
                    return;
                }
                Log("connection lost, connecting again");
                CloseSocket();
            }
        }
    }

    private TcpClient Open(string host, int port)
    {
        TcpClient c = new TcpClient();
        try
        {
            if (c.ConnectAsync(host, port).Wait((int) (Constants.connectionProblemTimeout * 1000)))
            {
                Log("connected to " + host + ":" + port);
                return c;
            }
        }
        catch (Exception e)
        {
            Log("connecting to " + host + ":" + port + " failed: " + e.GetBaseException().Message);
        }
        c.Close();
        return null;
    }

    private void Read(int number, NetworkStream s)
    {
        byte[] header = new byte[4];
        try
        {
            while (ReadFully(s, header, 4))
            {
                int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
                if (length < 0 || length > MAX_MESSAGE_SIZE)
                {
                    Log("bad message length " + length);
                    return;
                }
                byte[] body = new byte[length];
                if (!ReadFully(s, body, length))
                {
                    return;
                }
                Dictionary<object, object> map = packer.Unpack(body) as Dictionary<object, object>;
                if (map == null)
                {
                    Log("received a message that is not a map");
                    continue;
                }
                lock (received)
                {
                    if (IsCurrent(number))
                    {
                        received.Enqueue(map);
                    }
                }
            }
        }
        catch (Exception e)
        {
            if (IsCurrent(number))
            {
                Log("read failed: " + e.Message);
            }
        }
    }

    private static bool ReadFully(Stream s, byte[] buffer, int count)
    {
        int offset = 0;
        while (offset < count)
        {
            int n = s.Read(buffer, offset, count - offset);
            if (n <= 0)
            {
                return false;
            }
            offset += n;
        }
        return true;
    }

    private static void Log(string message)
    {
        Configuration cfg = Configuration.cfg;
        if (cfg != null && cfg.DebugTCPEvents)
        {
            Debug.Log("Talker: " + message);
        }
    }
}
