using UnityEngine;
using System.Collections;
using System.IO;
using System;
using System.Collections.Generic;

/// <summary>
/// A cache to store downloaded files, specifically for file types specified in FileType enum. 
/// </summary>
public class ResourceCache
{
    public enum FileType
    {
        Unknown,
        Texture,
        Audio,
        MapTile
    }

    public class CacheFile
    {
        public long creationDate;
        public int version;
    }

    private Dictionary<string, CacheFile> cache;
    /// <summary>
    /// Read once when the class loads. Downloads, the index file and everything EraseCache deletes
    /// all live under this path, downloads named with a directory or a host in its subdirectories.
    /// </summary>
    private static string dataPath = Application.persistentDataPath;
    /// <summary>
    /// Index of cached downloads, one line per entry in the form "key#creationTicks#version#".
    /// </summary>
    private static string cacheFileName = dataPath + "/" + "cache.data";

    /// <summary>
    /// Initialize the Cache and fill it with contents read from file.
    /// </summary>
    public ResourceCache()
    {
        // Every instance holds its own copy of the index read at construction. SaveCache rewrites
        // the file from that copy only.
        cache = ReadCache();
    }

    /// <summary>
    /// Read Cache from file.
    /// </summary>
    private Dictionary<string, CacheFile> ReadCache()
    {
        Dictionary<string, CacheFile> ret = new Dictionary<string, CacheFile>();
        if (File.Exists(cacheFileName) == true)
        {
            string[] lines = File.ReadAllLines(cacheFileName);
            foreach (string line in lines)
            {
                // The trailing '#' written by SaveCache gives an empty fourth part, which is
                // ignored. Example: "a.png#5#12#" gives key "a.png", date 5, version 12.
                string[] parts = line.Split('#');
                string key = parts[0];
                CacheFile f = new CacheFile();
                f.creationDate = long.Parse(parts[1]);
                f.version = int.Parse(parts[2]);
                // Add throws on a repeated key. Files written by SaveCache come from a dictionary,
                // so their keys are unique.
                ret.Add(key, f);
            }
        }
        return ret;
    }

    /// <summary>
    /// Save Cache contents to file.
    /// </summary>
    private void SaveCache()
    {
        if (File.Exists(cacheFileName) == true)
        {
            File.Delete(cacheFileName);
        }

        // Rebuilds the whole file on every save. The index has no incremental update.
        string[] lines = new string[cache.Count];
        int lineIdx = 0;
        foreach(KeyValuePair<string, CacheFile> pair in cache)
        {
            string line = string.Empty;
            line += pair.Key + "#";
            line += string.Empty + pair.Value.creationDate + "#";
            line += string.Empty + pair.Value.version + "#";
            lines[lineIdx] = line;
            lineIdx++;
        }

        File.WriteAllLines(cacheFileName, lines);
    }

    /// <summary>
    /// Get total size of the cache.
    /// </summary>
    public static int GetCacheSize()
    {
        DirectoryInfo dir = new DirectoryInfo(dataPath);
        FileInfo[] filesInDir = dir.GetFiles("*", SearchOption.AllDirectories);
        long totalSize = 0;
        foreach(FileInfo file in filesInDir)
        {
            totalSize += file.Length;
        }
        return (int)Math.Min(totalSize, int.MaxValue);
    }

    /// <summary>
    /// Deletes all files in the cache directory and its subdirectories.
    /// </summary>
    public static void EraseCache()
    {
        string[] fileNames = Directory.GetFiles(dataPath, "*", SearchOption.AllDirectories);
        foreach(var file in fileNames)
        {
            File.Delete(file);
        }
    }


    /// <summary>
    /// Returns the corresponding enum for a given fileName.
    /// </summary>
    public FileType GetFileType(string fileName)
    {
        fileName = fileName.ToLower();
        if (fileName.EndsWith(".png"))
        {
            return FileType.Texture;
        }
        else if (fileName.EndsWith(".wav") || fileName.EndsWith(".mp3"))
        {
            return FileType.Audio;
        }
        else if (fileName.EndsWith(".msgpack") || fileName.EndsWith(".geojson"))
        {
            return FileType.MapTile;
        }

        return FileType.Unknown;
    }

    /// <summary>
    /// Returns file path on the device for a given fileName.
    /// </summary>
    private string GetFilePath(string fileName)
    {
        // fileName may contain '/' and so name a subdirectory. LoadFromCacheOrDownload creates
        // that directory before writing.
        return dataPath + "/" + fileName;
    }

    /// <summary>
    /// Returns whether the given path resolves to a location inside the data path.
    /// </summary>
    private static bool IsInsideDataPath(string path)
    {
        // The separator is appended so that a sibling such as "<dataPath>2/x" does not pass the
        // prefix test. An empty dataPath falls back to the root.
        string basePath = Path.GetFullPath(string.IsNullOrEmpty(dataPath) ? "/" : dataPath).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(basePath, StringComparison.Ordinal);
    }

    /// <summary>
    /// Considering an input like "filename,version", this returns "filename".
    /// </summary>
    /// <param name="fileName">Filename.</param>
    private string GetFileNameWithoutVersion(string fileName)
    {
        if (fileName.Contains(",") == true)
        {
            // "file.png,12" gives "file.png".
            return fileName.Substring(0, fileName.IndexOf(","));
        }
        return fileName;
    }

    /// <summary>
    /// Returns file version for a given filename.
    /// </summary>
    /// <param name="fileName">Filename.</param>
    private int GetFileVersion(string fileName)
    {
        if (fileName.Contains(",") == true)
        {
            string versionStr = fileName.Substring(fileName.IndexOf(",") + 1);
            // "file.png,12" gives 12. A non-numeric suffix throws FormatException.
            return int.Parse(versionStr);
        }
        // Names without a suffix count as version 0, so they match entries that were stored
        // without one.
        return 0;
    }

    /// <summary>
    /// Returns whether a file is cached and version matching
    /// </summary>
    /// <param name="fileName">Filename of the file. If has version stamp like "file.png,12", this method will gracefully strip it off.</param>
    public bool IsCached(string fileName)
    {
        string fileNameWithoutVersion = GetFileNameWithoutVersion(fileName);

        // Keys are stored without the scheme (see where the entry is written), so the lookup has
        // to strip it the same way.
        fileNameWithoutVersion = fileNameWithoutVersion.Replace("http://", string.Empty);
        fileNameWithoutVersion = fileNameWithoutVersion.Replace("https://", string.Empty);
        if (cache.ContainsKey(fileNameWithoutVersion) == true)
        {
            int requestedVersion = GetFileVersion(fileName);
            // Only an exact version match counts. A newer or an older requested version both cause
            // a re-download.
            return cache[fileNameWithoutVersion].version == requestedVersion;
        }
        return false;
    }

    /// <summary>
    /// Download the file from given URL, cache it and give it back.
    /// </summary>
    /// <param name="fileName">Filename for saving.</param>
    /// <param name="cacheAfterDownload">Set to false to disable caching so files are downloaded each time.</param>
    /// <param name="valueCallback">Returns downloaded file content.</param>
    /// <param name="error">Returns string if there was an error.</param>
    public IEnumerator LoadFromCacheOrDownload(string fileName, bool cacheAfterDownload, Action<object> valueCallback, Action<string> error = null, bool strictUrl = false, bool loadFromCacheIfPossible = true)
    {
        string url = GetFileNameWithoutVersion(fileName);
        bool cached = false;
        if (IsCached(fileName) == true && loadFromCacheIfPossible)
        {
            cached = true;
            url = "file://" + GetFilePath(url).Replace("http://", string.Empty).Replace("https://", string.Empty);
            GADebug.Log("Loading " + url + " from cache...", GADebug.Set.ResourceSystem);
        }
        else
        {
            if (strictUrl == false)
            {
                // Without strictUrl, fileName is relative to the configured asset host. Spaces
                // become '+' for the request.
                url = Configuration.cfg.AssetURL + url.Replace(' ', '+');
                GADebug.Log("Downloading file " + url + "...", GADebug.Set.ResourceSystem);
            }
        }

        WWW www = new WWW(url);
        yield return www;

        // Files that were just loaded from cache are not rewritten. Failed downloads are never
        // stored.
        if (cached == false && cacheAfterDownload == true)
        {
            // Cache only if we are actually supposed to cache this file
            if (www.error == null)
            {
                // Only cache when there is no error
                string localFileName = GetFilePath(GetFileNameWithoutVersion(fileName));
                localFileName = localFileName.Replace("http://", string.Empty);
                localFileName = localFileName.Replace("https://", string.Empty);

                GADebug.Log("Done. Saving to cache as " + localFileName, GADebug.Set.ResourceSystem);

                try
                {
                    // Names such as "../x" could otherwise resolve outside the cache directory.
                    if (IsInsideDataPath(localFileName) == false)
                    {
                        throw new IOException("Cache path " + localFileName + " is outside of " + dataPath);
                    }

                    if (File.Exists(localFileName) == true)
                    {
                        File.Delete(localFileName);
                    }

                    // Create directory in case file name contains directory name, because
                    // then FileStream/BinaryWriter will fail
                    if (localFileName.Contains("/"))
                    {
                        // Keeps every segment but the last. Example: "/d/tiles/3/5.msgpack" gives
                        // "/d/tiles/3/".
                        string[] splitted = localFileName.Split('/');
                        string path = string.Empty;
                        for (int i = 0; i < splitted.Length - 1; i++)
                        {
                            path += splitted[i] + "/";
                        }

                        GADebug.Log("Directory doesn't exist. Creating " + path, GADebug.Set.ResourceSystem);
                        Directory.CreateDirectory(path);
                    }

                    // The file is written before the index entry. A failure here leaves the index
                    // without the entry rather than pointing at a missing file.
                    File.WriteAllBytes(localFileName, www.bytes);

                    CacheFile file = new CacheFile();
                    file.creationDate = DateTime.Now.Ticks;
                    file.version = GetFileVersion(fileName);
                    // Same key form that IsCached looks up: no scheme, no version. The entry
                    // replaces any older version.
                    cache[GetFileNameWithoutVersion(fileName).Replace("http://", string.Empty).Replace("https://", string.Empty)] = file;

                    SaveCache();
                }
                catch (Exception e)
                {
                    // Swallowed, so the callbacks below still run with the downloaded data.
                    GADebug.Error("Failed to save cache. Exception: " + e);
                }
            }
        }

        // Always invoked, with null on failure or for unknown file types.
        valueCallback(GetDataFromWWW(www));
        if (error != null)
        {
            // Called on success too, with null.
            error(www.error);
        }
    }
        
    /// <summary>
    /// Extract content from a WWW.
    /// </summary>
    /// <returns>The data from WWW.</returns>
    /// <param name="www">WWW instance.</param>
    private object GetDataFromWWW(WWW www)
    {
        object ret = null;
        // The type comes from the extension at the very end of the URL. A URL that ends otherwise,
        // such as one with a query string, yields Unknown and therefore null.
        switch (GetFileType(www.url))
        {
            case FileType.Unknown:
                {
                    break;
                }
            case FileType.Texture:
                {
                    ret = www.texture;
                    break;
                }
            case FileType.Audio:
                {
                    ret = www.GetAudioClip(false);
                    break;
                }
            case FileType.MapTile:
                {
                    ret = www.bytes;
                    break;
                }
        }
        return ret;
    }
}
