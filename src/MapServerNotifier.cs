/*
 * Collects tile coordinates reported through AddTile. A coroutine started in Start sends them to
 * the game server as one event per second whenever any are pending. Each send turns the list into
 * an array of x/y dictionaries, stores it in the shared event object and clears the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// Notify game server map of tiles that hav been loaded.
public class MapServerNotifier : MonoBehaviour
{
	public FeralEvent EVENT_TILE_NOTIFY 	= new FeralEvent("event_tiles_notify", "cast");

    // Keep track of tiles to notify.
    private List<TileData> notifyTiles = new List<TileData>();

	void Start()
	{
		StartCoroutine(NotifyUpdate());
	}

	public void AddTile(int x, int y)
	{
		// A disabled notifier drops tiles instead of queuing them.
		if (!enabled)
		{
			return;
		}

        TileData tileData = new TileData();
        tileData.x = x; tileData.y = y;
        notifyTiles.Add(tileData);
	}

    private IEnumerator NotifyUpdate()
    {
        while (true)
        {
            yield return new WaitForSeconds(1.0f);

			// The tiles added since the last send go out together, once a second.
			if (notifyTiles.Count > 0)
			{
            	SendNotify();
			}
        }
    }

	public void SendNotify()
	{
		GADebug.Log("Send event_tiles_notify.");

		Dictionary<object, object> eventData = new Dictionary<object, object>();
        List<Dictionary<object, object>> tiles = new List<Dictionary<object, object>>();

        foreach (TileData tile in notifyTiles)
        {
            Dictionary<object, object> tileData = new Dictionary<object, object>();

            tileData["x"] = tile.x;
            tileData["y"] = tile.y;

            tiles.Add(tileData);
        }

        // If tiles (3,4) and (3,5) are queued within one second, the event's tiles value is an
        // array of two dictionaries.
        eventData["tiles"] = tiles.ToArray();
		
		EVENT_TILE_NOTIFY.data = eventData;
		Talker.instance.SendMsg(EVENT_TILE_NOTIFY);

        notifyTiles.Clear();
	}
    
    private struct TileData
    {
        public int x;
        public int y; 
    }
}
