/*
 * Loads asset bundles by name and version through Unity's download cache, and tracks them in two
 * tables keyed by the bare bundle name: pending downloads and finished bundles with their version.
 * LoadAssetBundle starts a coroutine that parses the name, waits on any pending download of that
 * name or starts one, and then stores the bundle and drops the download entry. The query methods
 * read those tables to report load state, return bundles and give progress. Awake must run before
 * any other call, since it creates both tables and sets the static instance.
 */
using UnityEngine;
using System.Collections;

class VersionedBundle
{
    public AssetBundle bundle;
    public int version;
}

public class AssetBundleManager : MonoBehaviour
{
    static AssetBundleManager instance;

    string[] m_existingBundles;

    Hashtable loadedBundles;
    Hashtable downloads;

    public string[] ExistingBundles
    {
        get { return m_existingBundles; }
        set { m_existingBundles = value; }
    }

    public static AssetBundleManager Instance()
    {
        return instance;
    }

    void Awake()
    {
        instance = this;
        loadedBundles = new Hashtable();
        downloads = new Hashtable();
    }

    public void LoadAssetBundle(string name)
    {
        StartCoroutine(LoadAssetBundleInternal(name));
    }

    public IEnumerator LoadAssetBundleInternal(string name)
    {
        int version = 0;
        string bundleName = string.Empty;
        ResourceSystem.ParseBundleAndVersion(name, out bundleName, out version);

        // A second request for a name already downloading just waits on that download and stores
        // nothing itself, relying on the first coroutine to fill loadedBundles, even if it asked
        // for another version.
        if (downloads[bundleName] != null)
        {
            yield return (WWW)downloads[bundleName];
        }
        else
        {
            GADebug.Log("AssetBundleManager: Loading bundle '" + bundleName + "' (version " + version + ")...", GADebug.Set.ResourceSystem);
            string url = Configuration.cfg.AssetURL + bundleName + ".unity3d";
            if (Caching.IsVersionCached(url, version))
            {
                GADebug.Log("AssetBundleManager: Bundle '" + bundleName + "' found from cache", GADebug.Set.ResourceSystem);
            }
            else
            {
                GADebug.Log("AssetBundleManager: Bundle '" + bundleName + "' was not found from cache. Downloading... url=" + url, GADebug.Set.ResourceSystem);
            }

            // The IsVersionCached check above only chooses a log message; this call itself decides
            // between cache and network.
            WWW www = WWW.LoadFromCacheOrDownload(url, version);
            downloads[bundleName] = www;

            yield return www;

            // Removed before checking for errors, so a failed download leaves no entry and
            // GetDownloadProgress falls back to the loaded table or 0.
            downloads.Remove(bundleName);

            if (www.error == null)
            {
                GADebug.Log("AssetBundleManager: Loaded bundle '" + bundleName + "'", GADebug.Set.ResourceSystem);

                AssetBundle bundle = www.assetBundle;

                VersionedBundle versionedBundle = new VersionedBundle();
                versionedBundle.bundle = bundle;
                versionedBundle.version = version;
                // Overwrites any earlier entry of the same name, so only one version per name is
                // held at a time.
                loadedBundles[bundleName] = versionedBundle;

            }
            else
            {
                GADebug.Log("AssetBundleManager: Error loading bundle '" + name + "': " + www.error, GADebug.Set.ResourceSystem);
            }
            // Runs after the bundle has been read from the request and on both success and
            // failure.
            www.Dispose();
        }
    }

    public bool IsBundleLoaded(string bundleName)
    {
        if (loadedBundles.Contains(bundleName))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A bundle loaded under another version gives false, e.g. stored version 3 queried with 4.
    /// </summary>
    public bool IsBundleLoaded(string bundleName, int version)
    {
        if (loadedBundles.Contains(bundleName) && (loadedBundles[bundleName] as VersionedBundle).version == version)
        {
            return true;
        }
        return false;
    }

    public AssetBundle GetBundle(string bundleName)
    {
        if (loadedBundles.Contains(bundleName))
        {
            return (loadedBundles[bundleName] as VersionedBundle).bundle;
        }
        else
        {
            GADebug.Log("AssetBundleManager: bundle '" + bundleName + "' was not found", GADebug.Set.ResourceSystem);
        }
        return null;
    }

    /// <summary>
    /// Logs and returns null both when the name is missing and when the stored version differs.
    /// </summary>
    public AssetBundle GetBundle(string bundleName, int version)
    {
        AssetBundle ret = null;

        if (loadedBundles.Contains(bundleName))
        {
            VersionedBundle bundle = loadedBundles[bundleName] as VersionedBundle;
            if (bundle.version == version)
            {
                ret = bundle.bundle;
            }
        }

        if (ret == null)
        {
            GADebug.Log("AssetBundleManager: bundle '" + bundleName + "' (version " + version + ") was not found", GADebug.Set.ResourceSystem);
        }

        return ret;
    }

    /// <summary>
    /// Returns the live download's progress while one is pending, 1 once loaded, else 0, including
    /// after a failed download; the pending check comes first so a re-download of a loaded name
    /// shows real progress.
    /// </summary>
    public float GetDownloadProgress(string bundleName)
    {
        float progress = 0.0f;
        if (downloads.Contains(bundleName))
        {
            progress = (downloads[bundleName] as WWW).progress;
        }
        else if (loadedBundles.Contains(bundleName))
        {
            progress = 1.0f;
        }

        return progress;
    }
}
