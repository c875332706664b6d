using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// A manager class for all assets. Should be the only class used for loading resources.
/// </summary>
public class ResourceSystem : MonoBehaviour
{
	public ResourceCache cache = new ResourceCache();

    private Dictionary<string, UnityEngine.Object> memCache = new Dictionary<string, UnityEngine.Object>();

    private static ResourceSystem s_instance = null;

    /// <summary>
    /// Returns ResourceSystem singleton. Makes sure you always get an instantiated ResourceSystem! You always get a valid
    /// instance back.
    /// </summary>
    public static ResourceSystem instance
    {
        get
        {
            // Created on first access, so callers get an instance even if none was placed in the
            // scene.
            if (s_instance == null)
            {
                // There is no ResourceSystem instance.

                // Create it.
                GameObject go = new GameObject("ResourceSystem");
                s_instance = (ResourceSystem)go.AddComponent(typeof(ResourceSystem));
                if (s_instance == null)
                {
                    GADebug.Error("Couldn't instantiate ResourceSystem!");
                }

                GameObject debugText = GameObject.Find("Loading Debug Text");
            }
            return s_instance;
        }
    }

    /// <summary>
    /// Load a resource using Unity API. Prefab is returned. For special cases where string path is unknown, use LoadCoroutine and GetResource()
    /// </summary>
    /// <returns>The requested prefab.</returns>
    /// <param name="path">The path to the resource, relative to Resources folder.</param>
    public static UnityEngine.Object Load(string path)
    {
        if (instance == null)
        {
            GADebug.Error("ResourceSystem cannot load an object because ResourceSystem isn't instantiated!");
            return null;
        }

        if (instance.memCache.ContainsKey(path) == false)
        {
            // Null results are stored as well. A missing path is not looked up again until
            // ClearMemoryCache.
            instance.memCache[path] = Resources.Load(path);
        }
        return instance.memCache[path];
    }

    /// <summary>
    /// Clears the memory cache.
    /// </summary>
    public static void ClearMemoryCache()
    {
        if (instance != null)
        {
            instance.memCache.Clear();
        }
    }

    /// <summary>
    /// Used to load both assetbundles and "regular", local assets. Gives the Asset.
    /// </summary>
    /// <returns>The resource.</returns>
    /// <param name="resourceName">Combined name of AssetBundle and the asset which should be instantiated.<br></br>Can be one of the following: "[myBundle,12:myAsset]","[assetBundle]", "<WebAssetName>" (Just like "[]" after one "<" follows the string containing the web asset location in "<>") or just an asset name "myAsset".</param>
    /// <param name="valueCallback">Value callback. When asset is loaded, returns both instantiated asset in form of a GameObject and AssetBundle (cast both to the required type)</param>
    public IEnumerator GetResource(string resourceName, Action<object> valueCallback)
	{
		GADebug.Log("Loading resourceName " + resourceName + "...", GADebug.Set.ResourceSystem);

		object resource = null;

		// AssetBundle
		if (resourceName.StartsWith ("[") == true) 
		{
			// 1. Check AssetBundle
			int version = 0;
			string bundleName = string.Empty;
			ParseBundleAndVersionAndResource(resourceName, out bundleName, out version, out resourceName);

            // 2. Also check locally
            // A Resources asset named after the bundle takes precedence over the bundle itself.
            resource = Load(bundleName);
            if (resource != null)
            {
                GADebug.Log("Loaded " + bundleName + " from local Resources.", GADebug.Set.ResourceSystem);

                valueCallback(resource);
                yield break;
            }

            // Online bundles( AssetBundle test)
			if (AssetBundleManager.Instance ().IsBundleLoaded (bundleName) == false)
			{
				// If no bundle is loaded, load it
				yield return StartCoroutine (AssetBundleManager.Instance ().LoadAssetBundleInternal (bundleName + "," + version));
			}
			// Version 0 accepts whichever version is loaded. Any other version must match exactly.
			if((version == 0 && AssetBundleManager.Instance ().IsBundleLoaded (bundleName))
				|| AssetBundleManager.Instance ().IsBundleLoaded (bundleName, version))
            {
				AssetBundle bundle = AssetBundleManager.Instance().GetBundle(bundleName);
				if (bundle == null) 
				{
					GADebug.Error("AssetBundle is null! Something went wrong. Bundlename='" + bundleName + "' version=" + version);
					resource = null;
				}
				else
				{
					resource = bundle.Load(resourceName);
					if (resource != null)
					{
						GADebug.Log("Loaded " + resourceName + " from bundle " + bundleName + "," + version);
					}
					else
					{
						GADebug.Error("Failed to load " + resourceName + " from bundle " + bundleName + ". Bundle contains it: " + bundle.Contains(resourceName));
					}
				}
            }
            else
            {
                // Reports null and stops here. The bundle-load failure path above falls through to
                // the final callback instead.
                GADebug.Error("AssetBundle version mismatch! bundle=" + bundleName + " version=" + version);
				valueCallback(null);
				yield break;
            }
		} 
		else 
		{
		// Web Asset (textures, audio)
		if (resourceName.StartsWith("<") == true)
			{
				// "<tiles/1.png,3>" gives "tiles/1.png,3". The version suffix is handled by the
				// cache.
				resourceName = resourceName.Substring(1, resourceName.IndexOf (">") - 1);

				yield return StartCoroutine(cache.LoadFromCacheOrDownload(resourceName, true, (result) =>
					{
						resource = result;
					}));
			}
			else
			{
				// Local asset
				resource = Load(resourceName);
			}
		}

		valueCallback (resource);
	}

    /// <summary>
    /// Considering an input like "[bundleName,version]" or "nonBundled", this returns the bundleName and the version. 
    /// </summary>
    /// <param name="input">The input, can either look like "[AssetBundleName,version]" or "AssetBundleName"</param>
    /// <param name="bundleName">Returns the name of the bundle.</param>
    /// <param name="version">Returns the version, or 0 if there was no version.</param>
    public static void ParseBundleAndVersion(string input, out string bundleName, out int version)
    {
        // Checked on the whole input, so a ':' anywhere selects ':' as the end of the bundle part.
        bool hasName = input.Contains(":");
        if (input.StartsWith("[") == true && input.Contains("]") == true)
        {
            // Format = "[assetbundle]" or "[assetbundle:assetname]"
            string chr = hasName == true ? ":" : "]";

            bundleName = input.Substring(1, input.IndexOf(chr) - 1);
        }
        else
        {
            // Format = "assetbundle"
            bundleName = input;
        }

        version = 0;
        if (bundleName.Contains(",") == true)
        {
            // Format = "[assetbundle, version]"
            string versionStr = bundleName.Substring(bundleName.IndexOf(",") + 1);
            // "[ui,12:button]" gives bundle "ui" and version 12. "[ui]" or "ui" give version 0.
            version = int.Parse(versionStr);

            // Strip off version
            bundleName = bundleName.Substring(0, bundleName.IndexOf(","));
        }
    }

    /// <summary>
    /// This method parses bundleName, version and asset name from a given string, if possible
    /// </summary>
    /// <param name="input">Input.</param>
    /// <param name="bundleName">Bundle name.</param>
    /// <param name="version">Version.</param>
    /// <param name="resName">Res name.</param>
    public static void ParseBundleAndVersionAndResource(string input, out string bundleName, out int version, out string resName)
    {
        ParseBundleAndVersion(input, out bundleName, out version);

        int endOfBundle = input.IndexOf("]");
        // IndexOf returns -1 when there is no ':', so this becomes 0.
        int beginOfName = input.IndexOf(":") + 1;
        if (beginOfName > 0)
        {
            // format = [bundleName:resName]
            resName = input.Substring(beginOfName, endOfBundle - beginOfName);
        }
        
        else if (endOfBundle + 1 < input.Length)
        {
            // format = [bundleName]resName
            resName = input.Substring(endOfBundle + 1);
        }
        else
        {
            // format = [bundleName]
            resName = bundleName;
        }
    }


}
