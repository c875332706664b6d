using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// Class responsible for creating MapTileGroups around the center tile.
// MapTileGroup consists of several MapTilles, which correspond to a 
// rectangular128x128m for current zoom level 15. MapTiles are cached to
// the MapTileGroups and the MapTileGroups are instantiated to a grid.
public class MapPopulator : MonoBehaviour
{
    public static MapPopulator instance;

    // Server notifier is used to notify the game server of the loaded tiles.
	public MapServerNotifier serverNotifier;
	
	public bool initialized = false;
	public Location origo;

    public float completionPercentage = 0;
    private float loadingStartTime = 0;
    public int downloadedBytes = 0;
	
	// The number of tiles. For loading indicators.
	// numGroups is the group diameter in tiles - 1:
    // (numGroups==0==> 1 group, numGroups==1==>9 groups, numGroups==2==>25 groups, numGroups==3==>49 groups, ..)
	public int numGroups = 2;
	/// <summary>
	/// Size of one group in tiles; the grid steps by these amounts.
	/// </summary>
	public int groupXSize = 1, groupYSize = 1;
	private int totalTiles;
	
	// Used to check when a wall of new tiles need to be created.
	private int centerTileX = 0, centerTileY = 0;
	
	// Size of the grid is uneven in order ti have one tile exactly in the center.
	private int gridXSize, gridYSize;

	/// <summary>
	/// Indexed [y, x]; the center cell holds the group containing the tile under the follow object.
	/// </summary>
	private GameObject[,] tileObjects;

    // Game object can be set and it will be a pivot for new tiles.
    private string _followObjectName;
    public string followObjectName
    {
        get { return _followObjectName; }
        set
        {
            _followObjectName = value;

            // Looked up once on assignment; a later rename or respawn of that object is not
            // tracked.
            followObject = GameObject.Find(_followObjectName);

            if (followObject == null)
            {
                GADebug.Error("Failed to assign MapPopulator's followObject. Reasong: gameObject '" + _followObjectName + "' not found.");
            }
        }
    }
    public GameObject followObject;

    void Awake()
    {
        if (instance != null)
        {
            GADebug.Error("Tried to instantiate many MapPopulators!");
            return;
        }

        instance = this;
    }

	void Start()
	{
        if (serverNotifier == null)
        {
            serverNotifier = GetComponent<MapServerNotifier>();
        }
	}

	void Update()
	{
        // Initialisation waits until a Location exists on this object, then generates the first
        // grid once.
        if (origo == null)
        {
            origo = GetComponent<Location>();

            if (origo == null)
            {
                return;
            }

            GenerateTiles(origo.lat, origo.lng);
            loadingStartTime = Time.realtimeSinceStartup;

            initialized = true;
            return;
        }

		if (followObject != null && origo != null)
		{
            // The follow object's Unity x and z are offset by origo before converting back to
            // lat/lng.
            DVector2 pos = Location.WorldToLoc(new DVector2(followObject.transform.position.x + origo.x, followObject.transform.position.z + origo.y));
            Vector2 newTile = MapTile.LatLngToTilePos(pos.x, pos.y);

            TileUpdate(newTile);
		}

        // While loading, budgets are generous early and tighten once p^exponent reaches 0.65. E.g.
        // with exponent 1.5, p=0.75 gives about 0.65, so the tighter limits start near 75%;
        // exponent 30 keeps them loose until about 98.6%.
        if (completionPercentage < 100.0f)
        {
            // percentage ranges 0-1:
            float p = completionPercentage / 100.0f;
            
            float exponent = 1.5f;
            
            if (MapLoading.instance.loading)
            {
                exponent = 30.0f;
            }

            Geometry.maxGeometriesPerFrame = 256;
            // -1 is passed through as the loose value; its meaning is defined by the receiving
            // class.
            Geometry.maxElementsPerFrame = Mathf.Pow(p, exponent) < 0.65f ? -1 : 4;
            MapTile.maxDeserializeProcesses = Mathf.Pow(p, exponent) < 0.65f ? 64 : 1;
            MapTileGroup.maxCombinesPerFrame = Mathf.Pow(p, exponent) < 0.65f ? -1 : 2;
            MapTileGroup.maxCombineVerticesPerFrame = Mathf.Pow(p, exponent) < 0.65f ? 1000000 : 100000;
            MapTile.arrayYieldProbability = Mathf.Pow(p, exponent) < 0.65f ? 0.0f : 0.75f;
            PropsInstantiator.numPropsPerFrame = Mathf.Pow(p, exponent) < 0.65f ? 1000000 : 10;
        }
        else
        {
            // Keep advancing the loading time once loading has finished. Avoids the glitch where
            // camera is frozen on instant-finish in the beginning.
            loadingStartTime += Time.deltaTime;
        }
	}

    public void MapTileCompletionUpdate(int percentage)
    {
        // Each tile reports 100 on completion, so completion sums to 100 when all totalTiles tiles
        // finish. E.g. with 25 tiles each adds 4.
        completionPercentage += ((float)percentage) / ((float)totalTiles);
    }

    public void SwitchCameraMode(GameCamera.CameraMode mode)
    {
        MapTile[] tiles = GetComponentsInChildren<MapTile>();
        foreach (MapTile tile in tiles)
        {
            tile.SwitchFarMode(mode);
        }
    }

    /// <summary>
    /// Ignored until the first grid has been generated.
    /// </summary>
    public void ChangePlace(double lat, double lng)
    {
        GADebug.Log("ChangePlace(" + lat + ", " + lng + ")");

        if (!initialized)
        {
            return;
        }

        // Clearing before moving origo ensures old tiles are destroyed rather than shifted.
        ClearMapTiles();

        loadingStartTime = Time.realtimeSinceStartup;
        origo.loc = new DVector2(lat, lng);

        GenerateTiles(lat, lng);
    }

	public void ClearMapTiles()
	{
        GADebug.Log("ClearMapTiles()");

        if (!initialized)
        {
            return;
        }

		if (tileObjects != null)
		{
			// Cleared instantly; the array keeps the destroyed references until GenerateTiles
			// overwrites them.
			foreach (GameObject go in tileObjects)
			{
				CleanupTile(go);
			}
		}

        // Resets progress since every tile is about to be regenerated.
        completionPercentage = 0;
	}

    public void DetachOrigo()
    {
        GADebug.Log("DetachOrigo()");

        // Clearing origo makes Update recreate the grid once a Location appears again.
        origo = null;
        initialized = false;

        Location loc = GetComponent<Location>();
        if (loc != null)
        {
            Destroy(loc);
        }
    }

	// Generate a grid of tile groups.
	private void GenerateTiles(double lat, double lng)
	{
        GADebug.Log("GenerateTiles " + lat + ", " + lng);

		// The center tile points to origo and it will later on remain unchanged
		// when the player is not moving outside of the center tile.
		Vector2 tilePos = MapTile.LatLngToTilePos(lat, lng);
		centerTileX = (int)tilePos.x;
		centerTileY = (int)tilePos.y;

		// We initially generate a wall of tiles per direction.
		// The outer wall is on the coordinate where grid = (0 or m) and the absolute tile position
		// is origo +- numGroups.
		gridXSize = numGroups*2+1;
		gridYSize = numGroups*2+1;
		
		// Tile count for a (2n+1)x(2n+1) grid of groups. E.g. numGroups=2 with 1x1 groups: 16 + 8
		// + 1 = 25.
		totalTiles = ((numGroups*2)*groupYSize) * ((numGroups*2)*groupXSize) +
                     (numGroups*2)*2*groupXSize*groupYSize + 1;
		
		// The array is reused after ClearMapTiles, so numGroups must not change between
		// generations.
		if (tileObjects == null)
		{
			tileObjects = new GameObject[gridYSize,gridXSize];
		}
		else
		{
			// A grid that no ClearMapTiles removed, as after DetachOrigo, goes before it is
			// overwritten.
			foreach (GameObject go in tileObjects)
			{
				CleanupTile(go);
			}
			completionPercentage = 0;
		}

		// Clockwise spiral out to generate the grid.
		int absTileX = centerTileX;
		int absTileY = centerTileY;
		int tilesGenerated = 0;

		// Spiral run lengths; each leg grows by one after a horizontal and a vertical turn.
		int xLegLength = 1;
		int yLegLength = 1;

		int xLegSteps = 0;
		int yLegSteps = 0;
		
		Direction dir = Direction.Left;
		// Stops when the tile count reaches totalTiles, so the spiral ends exactly when every grid
		// cell is filled.
		while (tilesGenerated < totalTiles)
		{
			// Generate a tile group
			tileObjects[gridYSize/2 + absTileY-centerTileY, gridXSize/2 + absTileX-centerTileX] = AddTileGroup(absTileX, absTileY);
			tilesGenerated += groupXSize*groupYSize;
			
			// Update direction.
			switch (dir)
			{
				case Direction.Right:
					absTileX += groupXSize;
					xLegSteps += 1;
					break;
				case Direction.Left:
					absTileX -= groupXSize;
					xLegSteps += 1;
					break;
				case Direction.Up:
					absTileY -= groupYSize;
					yLegSteps += 1;
					break;
				case Direction.Down:
					absTileY += groupYSize;
					yLegSteps += 1;
					break;
			}

			
			// When current direction has repeated enough times, switch direction to a
			// vertical direction if we are moving in a horizontal direction and
			// vice-versa.
			if (xLegSteps == xLegLength)
			{
				xLegLength++;
				xLegSteps = 0;
				
				if (dir == Direction.Right)
					dir = Direction.Down;
				else
					dir = Direction.Up;
			}
			
			if (yLegSteps == yLegLength)
			{
				yLegLength++;
				yLegSteps = 0;
				
				if (dir == Direction.Down)
					dir = Direction.Left;
				else
					dir = Direction.Right;
			}
		}
	}

	public void TileUpdate(Vector2 newTile)
	{
        if (!initialized)
        {
            return;
        }

		int tilePosX = (int)newTile.x;
		int tilePosY = (int)newTile.y;
		
		// Deltas are in tiles; the grid index shift assumes one-tile groups.
		int deltaX = tilePosX - centerTileX;
		int deltaY = tilePosY - centerTileY;

		if (deltaX != 0 || deltaY != 0)
		{
			// In X-axis we have cursor right or left, update opposite side tiles to the cursor position.
			// The tile group can be moved to the opposite side and the old LOD meshes can be hidden.
			deltaX = tilePosX - centerTileX;
			// Remaps the grid before updating the center so old indices stay valid during the
			// copy.
			UpdateTileGrid(deltaX, deltaY);
			
			centerTileX = tilePosX;
			centerTileY = tilePosY;
		}
	}

	/// <summary>
	/// Shifts the grid by the delta: retained groups are reindexed and vacated cells get new
	/// groups.
	/// </summary>
	private void UpdateTileGrid(int deltaX, int deltaY)
	{
		// Swap the tile group objects instead of physically moving them to another location.
		GameObject[,] tempTileObjects = new GameObject[gridYSize,gridXSize];

		// Copy the non-moving tile groups to the temporarily new array.		
		for (int y=0; y < gridYSize; y++)
		{
			for (int x=0; x < gridXSize; x++)
			{
				int currGridX = x+deltaX;
				int currGridY = y+deltaY;

				// Both have to be in the grid.
				if (currGridX >= 0 && currGridX < gridXSize && currGridY >= 0 && currGridY < gridYSize)
				{
					// A cell keeps the group that was deltaX/deltaY cells away in the old grid.
					tempTileObjects[y,x] = tileObjects[currGridY,currGridX];
				}
				else
				{
					// The outer switched tiles must be updated.
					int oldInvGridX = gridXSize-1-x;
					int oldInvGridY = gridYSize-1-y;

					
					// Hide the tile groups that will be switched.
					if (tileObjects != null && tileObjects[oldInvGridY,oldInvGridX] != null)
					{
                        CleanupTile(tileObjects[oldInvGridY, oldInvGridX], true);
                        // Any replaced group restarts the loading timer.
                        loadingStartTime = Time.realtimeSinceStartup;
					}

					int absTileX = centerTileX - gridXSize/2 + x + deltaX;
					int absTileY = centerTileY - gridYSize/2 + y + deltaY;

					// New groups are created lazily with a random delay to spread the loading
					// load.
					tempTileObjects[y,x] = AddTileGroup(absTileX, absTileY, true);
				}
			}
		}
		
		tileObjects = tempTileObjects;
	}
	
    /// <summary>
    /// Lazy cleanup spreads destruction over time; instant cleanup destroys in the same frame.
    /// </summary>
    private void CleanupTile(GameObject go, bool lazy = false)
    {
        if (lazy)
        {
            StartCoroutine(LazyCleanupTile(go));
        }
        else
        {
            InstantCleanupTile(go);
        }
    }

    // Lazily destroys meshes of the tiles to avoid a lag peak when releasing meshes of large mesh's loading screen.
    private IEnumerator LazyCleanupTile(GameObject go)
    {
		if (go == null)
		{
			yield break;
		}
        
        MapTileGroup mtg = go.GetComponent<MapTileGroup>();

        // Prematurely destroyed?
        if (mtg == null)
        {
            GameObject.DestroyImmediate(go);
            yield break;
        }
        
						// Stop all startWWW and other processes of map tiles.
        foreach (MapTile mapTile in mtg.mapTiles)
        {
            // Stopping coroutines first keeps downloads and mesh builds from running on a tile
            // about to be destroyed.
            mapTile.StopAllCoroutines();
            if (mapTile.geometry != null)
            {
                mapTile.geometry.StopAllCoroutines();
            }
        }

        // Withdraws this group's share of progress so the percentage counts only live tiles.
        MapTileCompletionUpdate(-mtg.completion);
        
        // Wait a random interval of seconds to minimize lag on destroy wave.
        yield return new WaitForSeconds(Random.value*5f);

        // Remove combined meshes.
        MeshFilter[] filters = go.GetComponentsInChildren<MeshFilter>();
        foreach (MeshFilter filter in filters)
        {
            // Only the combined meshes are destroyed explicitly; other meshes go with the object.
            if (filter.gameObject.name.StartsWith("Combined"))
            {
                filter.sharedMesh.Clear();
                GameObject.Destroy(filter.sharedMesh);  // Only destroys video memory, can't remove CPU-side mesh.

                // One mesh per frame to keep each frame's release cost small.
                yield return null;
            }
        }

        yield return null;

        // Remove everything else, hopefully including the CPU-side meshes.
        GameObject.Destroy(go);
	}

    private void InstantCleanupTile(GameObject go)
    {
        // Already destroyed by an earlier ClearMapTiles?
        if (go == null)
        {
            return;
        }

        // Remove combined meshes.
        MeshFilter[] filters = go.GetComponentsInChildren<MeshFilter>();
        foreach (MeshFilter filter in filters)
        {
            if (filter.gameObject.name.StartsWith("Combined"))
            {
                filter.sharedMesh.Clear();
                GameObject.Destroy(filter.sharedMesh);  // Only destroys video memory, can't remove CPU-side mesh.
            }
        }

        // Remove everything else, hopefully including the CPU-side meshes.
        GameObject.Destroy(go);
    }

    private enum Direction : int
    {
        Up = 0, Right, Down, Left
    }

	// Add a tile group. This spawns tile group containers which are populated with real data when rendered.
    // Most of the time world grid consists of rendered tile groups.
    private GameObject AddTileGroup(int tileX, int tileY, bool lazy = false)
    {
        GameObject go = new GameObject("MapTileGroup " + tileX + "x" + tileY);
        go.transform.parent = transform;

        // Up to 3 seconds of random delay spreads out loads of a newly exposed row or column.
        float delay = lazy ? Random.value * 3.0f : 0.0f;
        StartCoroutine(AddTileGroupTiles(go, delay, tileX, tileY));

        return go;
    }

    private IEnumerator AddTileGroupTiles(GameObject go, float delay, int tileX, int tileY)
    {
        yield return new WaitForSeconds(delay);

		// The group may have been destroyed during the delay.
		if (go == null)
		{
			yield break;
		}

        MapTileGroup tileGroup = go.AddComponent<MapTileGroup>();

        // Add tiles to the group.
        for (int gy = 0; gy < groupYSize; gy++)
        {
            for (int gx = 0; gx < groupXSize; gx++)
            {
				tileGroup.AddTile(tileX + gx, tileY + gy);
                // Every tile added is also queued for the server notification.
                serverNotifier.AddTile(tileX + gx, tileY + gy);
            }
        }
        
        go.isStatic = true;
    }
}
