/*
 * Downloads, decompresses and deserializes the polygon data of one map tile and passes each
 * feature to a Geometry component. It then builds the meshes and reports completion to the parent
 * MapTileGroup. Static counters shared by every tile limit how many downloads and how many
 * deserialize runs go on at once. Each tile flags the slot it holds so that OnDestroy can give it
 * back. Gzip and MessagePack work runs on pool threads while the coroutine polls a done flag once
 * per frame.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using MsgPack;
using Ionic.Zlib;

/* 
 * 	Script for one map tile that represents 128x128m rectangular on the ground.
*/
public class MapTile : MonoBehaviour
{
    /// <summary>
    /// Counts downloads in progress across all tiles. A tile waits in DownloadAndApplyGeometry
    /// while this count is at maxWWWThreads.
    /// </summary>
    public static int wwwThreadCount;
    public static int maxWWWThreads = 1;

    public static int deflateBufferSize = 8192;     // Distribute Ionic.zlib-deflate loading number of bytes/frame. If 0, regular uncompression blocking load.

	/// <summary>
	/// At zoom 15 each axis has 1 &lt;&lt; 15 = 32768 tiles, which is the factor the conversion
	/// helpers use.
	/// </summary>
	public static int zoomLevel = 15;

    /// <summary>
    /// Counts decompress-and-deserialize runs in progress across all tiles. MapPopulator sets
    /// maxDeserializeProcesses to 64 early in loading and to 1 later.
    /// </summary>
    public static int numDeserializeProcesses;
    public static int maxDeserializeProcesses = 1;
    public bool deserializeInProcess;

    /// <summary>
    /// This is the chance, per processed feature, that ProcessArray waits a frame: 0 never yields
    /// and 1 yields after every feature. MapPopulator sets it to 0 or 0.75.
    /// </summary>
    public static float arrayYieldProbability = 0f;

    // a) true -> use BinaryFormatter serialized data.
    // b) false -> use fast message pack.
    public bool useSerializedData = false;

	public bool loadShoreline = true;
	public bool loadPolygons = true;
	public bool loadRoads = true;
    public bool saveCache = true;

    // Used to swap LODs if camera changes
    // between normal and far mode.
    private List<CameraModeObject> cameraModeObjects = new List<CameraModeObject>();

	public MapTileGroup tileGroup;
	public Geometry geometry;

	public int tileX;
	public int tileY;

    public float completionPercentage = 0;

    // Make a coroutine wait for www to finish in another thread. False only while this tile holds
    // a download slot.
    private bool wwwFinished = true;

    private byte[] uncompressed;    // result in the uncompressionThread
    private bool uncompressionDone;
    

    // More of the same shit, but this time with deserializing.
    private object boxingData;
    private bool boxingDone;

	IEnumerator Start()
	{
		tileGroup = transform.parent.GetComponent<MapTileGroup>();

		if (tileGroup == null)
		{
			GADebug.Error("MapTile must be a child of MapTileGroup!");
			yield break;
		}

		geometry = gameObject.AddComponent<Geometry>();

		if (loadPolygons)
		{
			// DownloadAndApplyGeometry ends early on errors with yield break, so Start still goes
			// on to TileReady and reports 100 percent for failed tiles too.
			yield return StartCoroutine(DownloadAndApplyGeometry(GetURL(tileX, tileY, zoomLevel, "polygon")));

	        yield return StartCoroutine(tileGroup.TileReady(1));
	        tileGroup.MapTileCompletionUpdate(100);
		}
	}

    private void OnDestroy()
    {
        // A tile destroyed while it holds a download or deserialize slot gives the slot back here.
        // Without this, the shared counters could stay at their limits and block waiting tiles.
        if (!wwwFinished)
        {
            wwwThreadCount--;
        }

        if (deserializeInProcess)
        {
            numDeserializeProcesses--;
        }

        StopAllCoroutines();
        CollisionData.MapTileDestroyed(tileX, tileY);
    }

    public void RegisterCameraModeObject(CameraModeObject cmo)
    {
        cameraModeObjects.Add(cmo);
    }

    public void SwitchFarMode(GameCamera.CameraMode mode)
    {
        foreach (CameraModeObject cmo in cameraModeObjects)
        {
            cmo.SwitchCameraMode(mode);
        }
    }
	
    private string GetURL(int tileX, int tileY, int zoomlevel, string type)
    {
		string url = Configuration.cfg.MapServerURL;
        // For tile 12,34 and type polygon, serialized data uses
        // serialized/dict_polygon_12x34.serialized and MessagePack uses 12/34.msgpack. Both are
        // appended to the configured map server URL.
        if (useSerializedData)
        {
            url += "serialized/dict_"+type+"_"+tileX+"x"+tileY+".serialized";
        }
        else
        {
            url += ""+tileX+"/"+tileY+".msgpack";
        }

		return url;
	}

    // Download data and apply geometry.
    // And deserialize the WWW result.
    private IEnumerator DownloadAndApplyGeometry(string url)
    {
        // Waits one frame at a time until the shared download count is below maxWWWThreads, then
        // claims a slot.
        while (wwwThreadCount >= maxWWWThreads)
        {
        	yield return null;
        }

        wwwThreadCount++;
        wwwFinished = false;
        yield return null;

        geometry.tileX = tileX;
        geometry.tileY = tileY;
        geometry.debugUrl = url;


        GADebug.Log("Start downloading map data for x=" + tileX + " y=" + tileY + ". url=" + url, GADebug.Set.Map);

        string error = null;
        byte[] bytes = null;
        // The callbacks fill bytes on success and error on failure. The coroutine resumes when the
        // cache load or download finishes.
        yield return StartCoroutine(ResourceSystem.instance.cache.LoadFromCacheOrDownload(url, Configuration.cfg.enableMapCache, delegate(object result) { bytes = (byte[])result; }, delegate(string result) { error = result; }, true, Configuration.cfg.enableMapCache));


        // The slot is released right after the transfer and before decompression, so the next tile
        // can start downloading.
        wwwThreadCount--;
        wwwFinished = true;

		if (bytes == null)
		{
		    GADebug.Error("bytes = null");
			yield break;
		}

        // The grandparent, above the MapTileGroup, is expected to hold the MapPopulator that
        // totals downloaded bytes.
        transform.parent.parent.GetComponent<MapPopulator>().downloadedBytes += bytes.Length;

		// Handle errors in downloading. Use an island.
		if (bytes.Length == 0 || error != null)
		{
            GADebug.Error("Failed to download map tile. Data is " + bytes.Length + " bytes, error = " + error + ". x=" + tileX + " y=" + tileY + " url=" + url + ". Generating an ocean tile.");

			// An empty or failed download becomes one ocean feature: a quad over the tile's
			// corners. It is packed with MessagePack so it takes the same decompress and
			// deserialize path as real data.
			object[] oceanData = new object[1];
			Dictionary<object, object> ocean = new Dictionary<object, object>();
			Dictionary<object, object> props = new Dictionary<object, object>();
			ocean["properties"] = props;
			props["natural"] = "ocean";

			ocean["properties"] = props;
			
			// TileToLatLng returns longitude in x and latitude in y, so min is the north-west
			// corner and tile+1 gives the south-east corner. Each vertex stores longitude, then
			// latitude.
			Vector2 min = TileToLatLng(tileX, tileY);
			Vector2 max = TileToLatLng(tileX+1, tileY+1);
			
			object []vdata = new object[4];
			object [] v0 = (object[])(vdata[0] = new object[2]);
			object [] v1 = (object[])(vdata[1] = new object[2]);
			object [] v2 = (object[])(vdata[2] = new object[2]);
			object [] v3 = (object[])(vdata[3] = new object[2]);

			v0[0] = (double)min.x; v0[1] = (double)min.y;
			v1[0] = (double)max.x; v1[1] = (double)min.y;
			v2[0] = (double)max.x; v2[1] = (double)max.y;
			v3[0] = (double)min.x; v3[1] = (double)max.y;
			
			vdata[0] = v0;
			vdata[1] = v1;
			vdata[2] = v2;
			vdata[3] = v3;
			
			object[] vwrapper = new object[1];
			vwrapper[0] = vdata;
			
			ocean["v"] = vwrapper;

        	int[] indices = new int[6];
        	indices[0] = 0;
        	indices[1] = 1;
        	indices[2] = 2;
        	indices[3] = 0;
        	indices[4] = 2;
        	indices[5] = 3;
        	ocean["i"] = indices;
			
			oceanData[0] = ocean;
			
			MsgPack.BoxingPacker packer = new MsgPack.BoxingPacker();
			
			bytes = packer.Pack(oceanData);
        }
		
		// Wait for another thread to finish.
		while (numDeserializeProcesses >= maxDeserializeProcesses)
		{
        	yield return null;
		}
        
		// The slot is claimed only after the wait above. Each yield break below releases both this
		// counter and deserializeInProcess.
		numDeserializeProcesses++;
		deserializeInProcess = true;
		
		Timing.Start("Decompress");
		
		uncompressed = null;
		
		// If the data is gzip.
		if (bytes[0] == 0x1F && bytes[1] == 0x8B)
		{
			// Data that starts with the gzip magic bytes 0x1F 0x8B is decompressed on a pool
			// thread. Any other data is used as it is.
			uncompressionDone = false;
			ThreadPool.QueueUserWorkItem(new WaitCallback(UncompressCallback), bytes);
			while (!uncompressionDone)
			{
				yield return null;
			}
		}
		else
		{
			// Don't touch uncompressed data.
			uncompressed = bytes;
		}
		
		Timing.End("Decompress");

		// Data that fails to decompress gives no tile, and the deserialize slot is released.
		if (uncompressed == null)
		{
			GADebug.Error("Map tile failed to decompress. tileX=" + tileX + " tileY=" + tileY + " url=" + url);
			deserializeInProcess = false;
			numDeserializeProcesses--;
			yield break;
		}

        // CompressRatio is compressed size over uncompressed size: 2000 downloaded bytes that
        // expand to 8000 print 25%.
        GADebug.Log("Downloaded " + bytes.Length + " bytes. CompressRatio=" + (int)(((float)bytes.Length/(float)uncompressed.Length)*100) + "% tileX=" + tileX + " tileY=" + tileY + " url=" + url, GADebug.Set.Map);	

		object data = null;

		Timing.Start("Deserialize");

        if (useSerializedData)
		{
			MemoryStream memStream = new MemoryStream(uncompressed);
	        BinaryFormatter bf = new BinaryFormatter();
	        bf.Binder = new MapDataBinder();
	        data = bf.Deserialize(memStream);
		}
		else
		{
			boxingDone = false;
			ThreadPool.QueueUserWorkItem(new WaitCallback(BoxingCallback), uncompressed);
			while (!boxingDone)
			{
				yield return null;
			}
			
			data = boxingData;
		}

		Timing.End("Deserialize");

		// Returning here releases the deserialize slot first, so waiting tiles go on.
		if (data == null)
		{
			GADebug.Error("Map tile failed to fill data! data==null.");
			deserializeInProcess = false;
			numDeserializeProcesses--;
			yield break;
		}
		
		if (!(data is object[]))
		{
			GADebug.Error("Map server game erroneous data: Cannot cast to array! datatype=" + data.GetType() + " url=" + url);
			deserializeInProcess = false;
			numDeserializeProcesses--;
			yield break;
		}
		object[] polyList = (object[])data;
		
		Timing.Start("ProcessArray");
		yield return StartCoroutine(ProcessArray(polyList));
		Timing.End("ProcessArray");

		// The deserialize slot is released before mesh generation, so another tile can decompress
		// while this one builds its meshes.
		deserializeInProcess = false;
		numDeserializeProcesses--;
		
		Timing.Start("GenerateMeshes");
		yield return StartCoroutine(geometry.GenerateMeshes());
		Timing.End("GenerateMeshes");
		
		Timing.PrintAll();
    }
    

    private void UncompressCallback(object data)
    {
		try
		{
			// Without progress update.
			if (deflateBufferSize <= 0)
			{
				uncompressed = GZipStream.UncompressBuffer(((byte[])data));
			}
			else
			{
				// With progress update.
				byte[] buffer = new byte[deflateBufferSize];
				GZipStream gzipStream = new GZipStream(new MemoryStream(((byte[])data)), CompressionMode.Decompress, false);
				MemoryStream outStream = new MemoryStream();

				int bytesRead;
	            // Reads up to deflateBufferSize bytes at a time and sleeps 10 ms after each read.
	            // With 8192 bytes, a 40000-byte result needs at least five reads and 50 ms of
	            // sleep.
	            while ((bytesRead = gzipStream.Read(buffer, 0, deflateBufferSize)) != 0)
		        {
		            outStream.Write(buffer, 0, bytesRead);

	                // Yield is done by Sleep, which is a bit schmutzi.
	                Thread.Sleep(10);
		        }
            
	            uncompressed = outStream.ToArray();
			}
		}
		catch (Exception)
		{
			// Corrupt or truncated data leaves uncompressed null.
		}

		// The flag is set even after an exception, so the waiting coroutine resumes and then finds
		// uncompressed null.
		uncompressionDone = true;
    }

    private void BoxingCallback(object data)
    {
    	// Unpacks on a pool thread; the flag is set after the result is stored, or with a null
    	// result when the data is not MessagePack.
    	MsgPack.BoxingPacker packer = new MsgPack.BoxingPacker(10, -1);
		try
		{
			boxingData = packer.Unpack((byte[])data);
		}
		catch (Exception)
		{
			boxingData = null;
		}

		boxingDone = true;
    }

    private void DeserializeData(Dictionary<object, object> data)
    {
        Timing.Start("AddGeometry");
        geometry.AddGeometry(data);
        Timing.End("AddGeometry");
    }

	private IEnumerator ProcessArray(object[] array)
	{
		// Walks the feature list depth-first. Dictionaries become geometry, nested arrays recurse
		// in their own coroutine, and other values are skipped.
		foreach (object arr in array)
		{
			if (arr is Dictionary<object, object>)
			{
				DeserializeData((Dictionary<object, object>)arr);
				
				if (UnityEngine.Random.value < arrayYieldProbability)
					yield return null;
			}
			else
			{
				// ProcessArray for arrays.
				if (arr.GetType().IsArray)
				{
					yield return StartCoroutine(ProcessArray((object[])arr));
				}
			}
		}
	}

	public static Vector2 LatLngToTilePos(double lat, double lng)
	{
		// These are Web Mercator tile indices at zoomLevel. Longitude 0 gives x = 180/360 * 32768
		// = 16384, and latitude 0 gives y = (1 - ln(0 + 1)/π)/2 * 32768 = 16384. The fraction is
		// the position inside the tile.
		return new Vector2(
           (float)((lng + 180.0) / 360.0 * (1 << zoomLevel)),
           (float)((1 - Mathf.Log(Mathf.Tan((float)lat * Mathf.PI / 180f) + 1 / Mathf.Cos((float)lat * Mathf.PI / 180f)) / Mathf.PI) / 2 * (1 << zoomLevel)));
	}

	public static Vector2 LatLngToWorldPos(double lat, double lng)
	{
		Vector2 pos = new Vector2();
		
		// x is longitude times 1000. y is the negated Mercator row scaled to 360000 per full map,
		// so latitude 0 gives y = -180000.
		pos.x = (float)(lng * 1000.0);
		pos.y = -(float)((1 - Mathf.Log(Mathf.Tan((float)(lat * Mathf.PI / 180.0)) + 1 / Mathf.Cos((float)(lat * Mathf.PI / 180.0))) / Mathf.PI) / 2 * 360000.0);

        if (Single.IsNaN(pos.x) || Single.IsNaN(pos.y))
        {
            pos.x = 0;
            pos.y = 0;
        }
			
		return pos;
	}
	
	public static Vector2 TileToLatLng(double tile_x, double tile_y)
	{
		Vector2 pos = new Vector2();
		
		// Inverts LatLngToTilePos for a tile corner, with latitude taken as atan(sinh n). Tile
		// 16384, 16384 gives n = 0, and so longitude 0 and latitude 0.
		double n =  Mathf.PI - 2.0 * Mathf.PI * tile_y / Mathf.Pow(2, zoomLevel);
		
		pos.x = (float)(tile_x / Mathf.Pow(2, zoomLevel) * 360.0 - 180.0);
		pos.y = 180f / Mathf.PI * Mathf.Atan(0.5f * (Mathf.Exp((float)n) - Mathf.Exp((float)-n)));
		
		return pos;
	}
	
	public static Vector2 LatLngPlusWorld(double lat, double lng, Vector2 worldXY)
	{
        Vector2 xy = new Vector2();
        // One world x unit moves longitude by 1/1000 and one world y unit moves latitude by
        // 1/2000, so an offset of (500, 1000) adds 0.5 to both.
        xy.x = (float)lng + (worldXY.x/1000f);
        xy.y = (float)lat + (worldXY.y/2000f);

		return xy;
	}

    // Restricts BinaryFormatter map data to plain values and collections.
    private class MapDataBinder : SerializationBinder
    {
        /// <summary>
        /// BinaryFormatter asks the binder for each type in the stream. An unknown or unlisted type
        /// throws SerializationException and aborts Deserialize.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsAllowed(type))
            {
                throw new SerializationException("Type not allowed in map data: " + typeName);
            }

            return type;
        }

        private static bool IsAllowed(Type type)
        {
            if (type.IsArray)
            {
                return IsAllowed(type.GetElementType());
            }

            if (type.IsPrimitive || type == typeof(string) || type == typeof(object) || type == typeof(decimal))
            {
                return true;
            }

            if (type.IsGenericType)
            {
                Type definition = type.GetGenericTypeDefinition();
                // Equality comparers from the core library's System.Collections.Generic are
                // accepted because BinaryFormatter writes a Dictionary's comparer along with its
                // contents.
                bool isComparer = definition.Assembly == typeof(object).Assembly &&
                                  definition.Namespace == "System.Collections.Generic" &&
                                  definition.Name.EndsWith("EqualityComparer`1");

                if (definition != typeof(Dictionary<,>) && definition != typeof(List<>) &&
                    definition != typeof(KeyValuePair<,>) && !isComparer)
                {
                    return false;
                }

                // Every generic argument must be allowed as well. Dictionary<object, object>
                // passes, but List<DateTime> fails because DateTime is not primitive.
                foreach (Type argument in type.GetGenericArguments())
                {
                    if (!IsAllowed(argument))
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }
    }
}
