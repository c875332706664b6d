// Stand-ins for Unity's WWW (an HTTP GET, or a file:// read, done in the background), AssetBundle and Caching.
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task task;
        int cacheVersion = -1;

        public string url { get; private set; }
        public byte[] bytes { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return task.IsCompleted; } }
        /// <summary>
        /// Jumps from 0 to 1 when the task completes, unlike Unity, which reports the fraction
        /// downloaded so far.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public string text { get { return bytes == null ? "" : System.Text.Encoding.UTF8.GetString(bytes); } }

        public WWW(string url) : this(url, -1) { }

        WWW(string url, int version)
        {
            this.url = url;
            cacheVersion = version;
            task = Fetch();
        }

        async Task Fetch()
        {
            await Task.Yield();
            try
            {
                string cached = cacheVersion >= 0 ? Caching.PathFor(url, cacheVersion) : null;
                if (cached != null && File.Exists(cached)) { bytes = await File.ReadAllBytesAsync(cached); return; }
                if (url.StartsWith("file://")) { bytes = await File.ReadAllBytesAsync(url.Substring(7)); return; }
                using (HttpResponseMessage response = await http.GetAsync(url))
                {
                    bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) { error = (int)response.StatusCode + " " + response.ReasonPhrase; return; }
                }
                if (cached != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(cached));
                    File.WriteAllBytes(cached, bytes);
                }
            }
            catch (Exception e)
            {
                bytes = bytes ?? new byte[0];
                error = e.GetBaseException().Message;
            }
        }

        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url, version); }

        /// <summary>A blank texture: images are not decoded.</summary>
        public Texture2D texture { get { return new Texture2D(1, 1) { name = Path.GetFileName(url) }; } }
        /// <summary>
        /// Ignores threeD and decodes nothing: the clip is empty and named after the URL's file
        /// name, whereas Unity builds it from the downloaded audio.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD) { return new AudioClip { name = Path.GetFileName(url) }; }
        public AssetBundle assetBundle { get { return error == null ? AssetBundle.FromBytes(bytes) : null; } }
        /// <summary>Releases the downloaded data.</summary>
        public void Dispose() { bytes = null; }
    }

    /// <summary>The stand-in's bundle is a zip archive whose entries name its assets; each asset loads as a
    /// registered prefab of that name or a blank placeholder of the kind its extension gives.</summary>
    public class AssetBundle : Object
    {
        readonly System.Collections.Generic.List<string> entries = new System.Collections.Generic.List<string>();

        internal static AssetBundle FromBytes(byte[] data)
        {
            var bundle = new AssetBundle();
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                    foreach (ZipArchiveEntry e in zip.Entries) bundle.entries.Add(e.FullName);
            }
            catch (InvalidDataException) { return null; }
            return bundle;
        }

        string Entry(string name)
        {
            foreach (string e in entries)
                if (e == name || Path.ChangeExtension(e, null) == name) return e;
            return null;
        }

        public bool Contains(string name) { return Entry(name) != null; }

        public Object Load(string name)
        {
            string entry = Entry(name);
            if (entry == null) return null;
            switch (Path.GetExtension(entry))
            {
                case ".png": case ".jpg": return new Texture2D(1, 1) { name = name };
                case ".wav": case ".ogg": case ".mp3": return new AudioClip { name = name };
                case ".mat": return new Material((Shader)null) { name = name };
                default: return Resources.Load(name) ?? Engine.BuildAsset(name, go => { });
            }
        }

    }

    /// <summary>Versioned downloads kept under Application.persistentDataPath.</summary>
    public static class Caching
    {
        internal static string PathFor(string url, int version)
        {
            string key = Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(url)));
            return Path.Combine(Application.persistentDataPath, "Caching", key + "_" + version);
        }

        public static bool IsVersionCached(string url, int version) { return File.Exists(PathFor(url, version)); }
    }
}
