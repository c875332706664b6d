// The stand-in for the map server and the asset host: an HTTP server on 127.0.0.1. It serves the map
// tile x, y of zoom 15 at /{x}/{y}.msgpack, as MapTile and Geometry read it (a gzip'd MessagePack
// array of features, each a map of "properties", "v" and "i"), made from a GeoJSON-like data file,
// with 404 for a tile that has nothing; and the files of an asset folder under /assets/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

public class MapServer
{
    const int Zoom = 15;                    // MapTile.zoomLevel
    const double DefaultRoadWidth = 8.0;    // Meters, for a LineString without a "width" tag.
    const double MetersPerDegree = 111320.0;

    readonly int requestedPort;
    readonly string assetDir;
    readonly Dictionary<(int, int), List<Dictionary<object, object>>> tiles = new Dictionary<(int, int), List<Dictionary<object, object>>>();
    TcpListener listener;

    /// <summary>The port listened on (the one chosen by the system when 0 was asked for).</summary>
    public int Port { get; private set; }

    /// <param name="port">The port on 127.0.0.1; 0 lets the system choose one.</param>
    /// <param name="dataFile">The map data file (JSON), or null for none: every tile is then 404.</param>
    /// <param name="assetDir">The folder served under /assets/, or null for none.</param>
    public MapServer(int port, string dataFile, string assetDir)
    {
        requestedPort = port;
        this.assetDir = string.IsNullOrEmpty(assetDir) ? null : Path.GetFullPath(assetDir);
        if (string.IsNullOrEmpty(dataFile)) return;
        var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
        using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(dataFile), options))
        {
            int n = 0;
            foreach (JsonElement f in doc.RootElement.GetProperty("features").EnumerateArray())
            {
                try { AddFeature(f); }
                catch (Exception e) when (e is InvalidOperationException || e is KeyNotFoundException || e is FormatException || e is IndexOutOfRangeException)
                {
                    Console.Error.WriteLine("map server stand-in: feature " + n + " skipped: " + e.Message);
                }
                n++;
            }
        }
    }

    public void Start()
    {
        listener = new TcpListener(IPAddress.Loopback, requestedPort);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var accept = new Thread(Accept) { IsBackground = true, Name = "MapServer accept" };
        accept.Start();
    }

    public void Stop()
    {
        listener?.Stop();
    }

    void AddFeature(JsonElement f)
    {
        var tags = new Dictionary<object, object>();
        if (f.TryGetProperty("properties", out JsonElement props) && props.ValueKind == JsonValueKind.Object)
            foreach (JsonProperty p in props.EnumerateObject())
                tags[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
        JsonElement geometry = f.GetProperty("geometry");
        string type = geometry.GetProperty("type").GetString();
        JsonElement coordinates = geometry.GetProperty("coordinates");

        List<double[]> ring;    // Points as Mercator x, y in degrees, which keeps angles.
        int[] indices;
        if (type == "Polygon")
        {
            ring = Points(coordinates[0]);  // The outer ring; holes are left out.
            if (ring.Count > 1 && ring[0][0] == ring[ring.Count - 1][0] && ring[0][1] == ring[ring.Count - 1][1])
                ring.RemoveAt(ring.Count - 1);
            if (ring.Count < 3) throw new FormatException("a polygon needs 3 points");
            indices = Triangulate(ring);
        }
        else if (type == "LineString")
        {
            double width;
            if (!tags.TryGetValue("width", out object w) || !TryParseNumber((string)w, out width)) width = DefaultRoadWidth;
            ring = Strip(Points(coordinates), width, out indices);
        }
        else throw new FormatException("geometry type " + type + " is not served");

        var v = new object[ring.Count];
        double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
        for (int i = 0; i < ring.Count; i++)
        {
            v[i] = new object[] { ring[i][0], Latitude(ring[i][1]) };
            minX = Math.Min(minX, ring[i][0]); maxX = Math.Max(maxX, ring[i][0]);
            minY = Math.Min(minY, ring[i][1]); maxY = Math.Max(maxY, ring[i][1]);
        }
        var feature = new Dictionary<object, object> { ["properties"] = tags, ["v"] = new object[] { v }, ["i"] = indices };

        // A building goes only to the tile of its centroid, so that its walls are made once; any
        // other feature to every tile that its bounding box overlaps.
        if (tags.TryGetValue("building", out object building) && (string)building != "no")
        {
            double[] c = Centroid(ring);
            AddToTile(TileX(c[0]), TileY(c[1]), feature);
            return;
        }
        for (int x = TileX(minX); x <= TileX(maxX); x++)
            for (int y = TileY(maxY); y <= TileY(minY); y++)
                AddToTile(x, y, feature);
    }

    void AddToTile(int x, int y, Dictionary<object, object> feature)
    {
        if (!tiles.TryGetValue((x, y), out List<Dictionary<object, object>> list)) tiles[(x, y)] = list = new List<Dictionary<object, object>>();
        list.Add(feature);
    }

    static List<double[]> Points(JsonElement coordinates)
    {
        var points = new List<double[]>();
        foreach (JsonElement p in coordinates.EnumerateArray())
            points.Add(new[] { p[0].GetDouble(), MercatorY(p[1].GetDouble()) });
        return points;
    }

    static double MercatorY(double lat) { return Math.Log(Math.Tan(Math.PI / 4 + lat * Math.PI / 360)) * 180 / Math.PI; }
    static double Latitude(double mercatorY) { return Math.Atan(Math.Sinh(mercatorY * Math.PI / 180)) * 180 / Math.PI; }
    static int TileX(double lng) { return (int)Math.Floor((lng + 180) / 360 * (1 << Zoom)); }
    static int TileY(double mercatorY) { return (int)Math.Floor((0.5 - mercatorY / 360) * (1 << Zoom)); }

    static double Cross(double[] a, double[] b, double[] c)
    {
        return (b[0] - a[0]) * (c[1] - a[1]) - (b[1] - a[1]) * (c[0] - a[0]);
    }

    /// <summary>Ear clipping of a simple polygon: triangle indices over its points.</summary>
    static int[] Triangulate(List<double[]> p)
    {
        double area = 0;
        for (int i = 0; i < p.Count; i++) area += Cross(p[0], p[i], p[(i + 1) % p.Count]);
        double turn = area < 0 ? -1 : 1;
        var left = new List<int>();
        for (int i = 0; i < p.Count; i++) left.Add(i);
        var triangles = new List<int>();
        while (left.Count > 3)
        {
            int ear = 0;    // With no ear found (a polygon that crosses itself), the first corner is cut.
            for (int k = 0; k < left.Count; k++)
            {
                int a = left[(k + left.Count - 1) % left.Count], b = left[k], c = left[(k + 1) % left.Count];
                if (turn * Cross(p[a], p[b], p[c]) <= 0) continue;
                bool empty = true;
                foreach (int j in left)
                    if (j != a && j != b && j != c && turn * Cross(p[a], p[b], p[j]) >= 0 &&
                        turn * Cross(p[b], p[c], p[j]) >= 0 && turn * Cross(p[c], p[a], p[j]) >= 0) { empty = false; break; }
                if (empty) { ear = k; break; }
            }
            triangles.Add(left[(ear + left.Count - 1) % left.Count]);
            triangles.Add(left[ear]);
            triangles.Add(left[(ear + 1) % left.Count]);
            left.RemoveAt(ear);
        }
        triangles.AddRange(left);
        return triangles.ToArray();
    }

    /// <summary>
    /// A line widened to a strip of <paramref name="width"/> meters: the points of its left side
    /// forward, then of its right side back, as one ring, with two triangles per segment.
    /// </summary>
    static List<double[]> Strip(List<double[]> line, double width, out int[] indices)
    {
        var points = new List<double[]>();
        foreach (double[] p in line)
            if (points.Count == 0 || p[0] != points[points.Count - 1][0] || p[1] != points[points.Count - 1][1]) points.Add(p);
        int n = points.Count;
        if (n < 2) throw new FormatException("a line needs 2 points");
        var ring = new double[2 * n][];
        for (int i = 0; i < n; i++)
        {
            double[] d1 = Direction(points[Math.Max(i - 1, 0)], points[Math.Max(i, 1)]);
            double[] d2 = Direction(points[Math.Min(i, n - 2)], points[Math.Min(i + 1, n - 1)]);
            double[] d = Direction(new[] { 0.0, 0.0 }, new[] { d1[0] + d2[0], d1[1] + d2[1] });
            if (double.IsNaN(d[0])) d = d1;  // The line turns right back.
            // The corner's offset is longer by the miter, kept within three half widths.
            double miter = Math.Max(d[0] * d1[0] + d[1] * d1[1], 1.0 / 3);
            double half = width / 2 / (MetersPerDegree * Math.Cos(Latitude(points[i][1]) * Math.PI / 180)) / miter;
            ring[i] = new[] { points[i][0] - d[1] * half, points[i][1] + d[0] * half };
            ring[2 * n - 1 - i] = new[] { points[i][0] + d[1] * half, points[i][1] - d[0] * half };
        }
        var triangles = new List<int>();
        for (int i = 0; i + 1 < n; i++)
            triangles.AddRange(new[] { i, i + 1, 2 * n - 2 - i, i, 2 * n - 2 - i, 2 * n - 1 - i });
        indices = triangles.ToArray();
        return new List<double[]>(ring);
    }

    static double[] Direction(double[] from, double[] to)
    {
        double dx = to[0] - from[0], dy = to[1] - from[1], length = Math.Sqrt(dx * dx + dy * dy);
        return new[] { dx / length, dy / length };
    }

    static double[] Centroid(List<double[]> p)
    {
        double area = 0, x = 0, y = 0;
        for (int i = 0; i < p.Count; i++)
        {
            double[] a = p[i], b = p[(i + 1) % p.Count];
            double cross = a[0] * b[1] - b[0] * a[1];
            area += cross;
            x += (a[0] + b[0]) * cross;
            y += (a[1] + b[1]) * cross;
        }
        if (Math.Abs(area) < 1e-18)
        {
            x = y = 0;
            foreach (double[] q in p) { x += q[0] / p.Count; y += q[1] / p.Count; }
            return new[] { x, y };
        }
        return new[] { x / (3 * area), y / (3 * area) };
    }

    /// <summary>The number at the start of a tag such as "12" or "12.5 m".</summary>
    static bool TryParseNumber(string text, out double value)
    {
        int length = 0;
        while (length < text.Length && (char.IsDigit(text[length]) || text[length] == '.')) length++;
        return double.TryParse(text.Substring(0, length), NumberStyles.Float, CultureInfo.InvariantCulture, out value) && value > 0;
    }

    void Accept()
    {
        while (true)
        {
            TcpClient tcp;
            try { tcp = listener.AcceptTcpClient(); }
            catch (Exception) { return; }
            var serve = new Thread(() => Serve(tcp)) { IsBackground = true, Name = "MapServer client" };
            serve.Start();
        }
    }

    /// <summary>One request per connection: reads its head, answers, and closes.</summary>
    void Serve(TcpClient tcp)
    {
        using (tcp)
        {
            try
            {
                NetworkStream stream = tcp.GetStream();
                stream.ReadTimeout = 10000;
                var head = new List<byte>();
                while (head.Count < 16384 && !(head.Count >= 4 && head[head.Count - 4] == '\r' && head[head.Count - 3] == '\n' && head[head.Count - 2] == '\r' && head[head.Count - 1] == '\n'))
                {
                    int b = stream.ReadByte();
                    if (b < 0) return;
                    head.Add((byte)b);
                }
                string[] request = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n")[0].Split(' ');
                if (request.Length < 2) { Respond(stream, 400, "Bad Request", null, true); return; }
                bool send = request[0] != "HEAD";
                if (request[0] != "GET" && send) { Respond(stream, 405, "Method Not Allowed", null, true); return; }
                string path = request[1];
                int query = path.IndexOf('?');
                if (query >= 0) path = path.Substring(0, query);
                byte[] body = path.StartsWith("/assets/") ? Asset(Uri.UnescapeDataString(path.Substring(8))) : Tile(path);
                if (body == null) Respond(stream, 404, "Not Found", null, send);
                else Respond(stream, 200, "OK", body, send);
            }
            catch (IOException) { }
        }
    }

    static void Respond(Stream stream, int status, string reason, byte[] body, bool send)
    {
        body = body ?? Encoding.ASCII.GetBytes(status + " " + reason + "\n");
        string head = "HTTP/1.1 " + status + " " + reason + "\r\nContent-Type: " + (status == 200 ? "application/octet-stream" : "text/plain") +
            "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
        byte[] headBytes = Encoding.ASCII.GetBytes(head);
        stream.Write(headBytes, 0, headBytes.Length);
        if (send) stream.Write(body, 0, body.Length);
    }

    /// <summary>The tile at "/{x}/{y}.msgpack" packed by BoxingPacker and gzip'd, or null for none.</summary>
    byte[] Tile(string path)
    {
        string[] parts = path.Split('/');
        if (parts.Length != 3 || !parts[2].EndsWith(".msgpack") ||
            !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out int x) ||
            !int.TryParse(parts[2].Substring(0, parts[2].Length - 8), NumberStyles.None, CultureInfo.InvariantCulture, out int y) ||
            !tiles.TryGetValue((x, y), out List<Dictionary<object, object>> features))
            return null;
        byte[] packed = new MsgPack.BoxingPacker().Pack(features.ToArray());
        using (var output = new MemoryStream())
        {
            using (var gzip = new GZipStream(output, CompressionLevel.Optimal)) gzip.Write(packed, 0, packed.Length);
            return output.ToArray();
        }
    }

    /// <summary>A file of the asset folder, or null when there is none by that name.</summary>
    byte[] Asset(string name)
    {
        if (assetDir == null) return null;
        string file = Path.GetFullPath(Path.Combine(assetDir, name));
        // ResourceCache asks for a name with spaces with '+' in their place.
        if (!File.Exists(file)) file = Path.GetFullPath(Path.Combine(assetDir, name.Replace('+', ' ')));
        if (!file.StartsWith(assetDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(file))
            return null;
        return File.ReadAllBytes(file);
    }
}
