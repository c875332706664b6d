/*
 * Keeps line segments and polygons that belong to map tiles in a sparse grid of 0.5-unit cells on
 * the XZ plane, and answers segment-crossing and point-in-polygon queries against them. AddLine
 * and AddPolygon append each shape to its tile's list and put a DataRef into each cell the shape
 * touches. The tile-to-cell maps remember those cells, so MapTileDestroyed can strip one tile's
 * references without scanning the whole grid. Queries turn world coordinates into cells with
 * WorldToGrid, gather the DataRefs there and test the real geometry through
 * Collisions.LinesIntersect or the polygon's own test. The public methods are static and work on
 * the instance set in Awake, so Awake must run first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CollisionData : MonoBehaviour {
	
	/// <summary>
	/// A stored segment; its Vector2 x and y hold world x and z. mask is a bit set that queries AND
	/// with their own mask, and the line is skipped when they share no bit.
	/// </summary>
	private struct Line {
		public Vector2 p1,p2;
		public int mask;
	}
	
	/// <summary>
	/// Locates a shape as a tile id plus an index into that tile's list. As a struct with no custom
	/// equality, two refs are equal when both fields match, so a HashSet cell holds each shape
	/// once.
	/// </summary>
	private struct DataRef {
		public long tileId;
		public int listIndex;
	}

	private class GridSquare
	{
		public int x,y;

		public GridSquare (int x, int y)
		{
			this.x = x;
			this.y = y;
		}
	}
	
	/// <summary>
	/// Cell side in world units. WorldToGrid, the sampling step of the line walks and the half-cell
	/// probe offsets all derive from it. The 0.15 and 0.35 offsets of the debug crosses in Update
	/// are fixed and only fit inside a 0.5 cell.
	/// </summary>
	private const float GRID_SQUARE_SIZE = 0.5f;
	
	/// <summary>
	/// Per-tile lists are only appended to or dropped whole, because a DataRef's listIndex would
	/// point at the wrong shape if an item inside a list moved.
	/// </summary>
	private Dictionary<long, List<Line>> lines;
	private Dictionary<long, List<PolygonCollider>> polygons;
	
	/// <summary>
	/// Sparse grids keyed by cell column, then row. Each cell holds refs to the shapes registered
	/// there, from any tile.
	/// </summary>
	private Dictionary<int, Dictionary<int, HashSet<DataRef>>> lineGrid;
	private Dictionary<int, Dictionary<int, HashSet<DataRef>>> polygonGrid;

	/// <summary>
	/// Reverse index from tile id to column to the rows where that tile has refs, so a tile's cells
	/// can be found without scanning the grid.
	/// </summary>
	private Dictionary<long, Dictionary<int, HashSet<int>>> tileToLineGrid;
	private Dictionary<long, Dictionary<int, HashSet<int>>> tileToPolygonGrid;

	/// <summary>
	/// Shared empty set that the Get*GridEntry methods return on a miss; callers only iterate it
	/// and must never add to it.
	/// </summary>
	private HashSet<DataRef> emptyGridEntry;

	public bool showDebugGrid = true;
	public bool showDebugLines = true;
	public bool showDebugPolygons = true;
	public bool geometryDebugEnabled = false;
	public int gridToShowSize = 5;
	/// <summary>
	/// Bounds of the cells created so far, used only by the grid debug drawing. They start at 0, so
	/// the drawn range always includes cell 0.
	/// </summary>
	private int gridMinX;
	private int gridMaxX;
	private int gridMinY;
	private int gridMaxY;
	public int gridXToShow;
	public int gridYToShow;

	/// <summary>
	/// Set in Awake; every static method reaches the data through it.
	/// </summary>
	private static CollisionData instance;

	/// <summary>
	/// Builds empty stores. The last instance to wake is the one that all static calls use.
	/// </summary>
	void Awake ()
	{
		lines = new Dictionary<long, List<Line>> ();
		polygons = new Dictionary<long, List<PolygonCollider>> ();

		lineGrid = new Dictionary<int, Dictionary<int, HashSet<DataRef>>> ();
		polygonGrid = new Dictionary<int, Dictionary<int, HashSet<DataRef>>> ();

		tileToLineGrid = new Dictionary<long, Dictionary<int, HashSet<int>>> ();
		tileToPolygonGrid = new Dictionary<long, Dictionary<int, HashSet<int>>> ();

		emptyGridEntry = new HashSet<DataRef> ();
		instance = this;
	}

	/// <summary>
	/// Draws the stored geometry on the y = 0 plane for one frame per call, with stored y mapped to
	/// world z. Lines and polygons come from a square window of cells around (gridXToShow,
	/// gridYToShow); with gridToShowSize 5 that is offsets -5..+5 on each axis, or 121 cells. A
	/// shape that spans several cells is drawn once per cell.
	/// </summary>
	void Update ()
	{
		if (geometryDebugEnabled) {
			if (showDebugLines) {
				for (int y = gridYToShow - gridToShowSize; y < gridYToShow + gridToShowSize + 1; y++) {
					for (int x = gridXToShow - gridToShowSize; x < gridXToShow + gridToShowSize + 1; x++) {
						if (lineGrid.ContainsKey (x) && lineGrid [x].ContainsKey (y)) {
							HashSet<DataRef> entry = lineGrid [x] [y];
							foreach (DataRef dataRef in entry) {
								Line line = GetLine (dataRef);
								Debug.DrawLine (new Vector3 (line.p1.x, 0, line.p1.y), new Vector3 (line.p2.x, 0, line.p2.y), Color.white, 0, false);
							}
						}
					}
				}
			}
			if (showDebugPolygons) {
				for (int y = gridYToShow - gridToShowSize; y < gridYToShow + gridToShowSize + 1; y++) {
					for (int x = gridXToShow - gridToShowSize; x < gridXToShow + gridToShowSize + 1; x++) {
						if (polygonGrid.ContainsKey (x) && polygonGrid [x].ContainsKey (y)) {
							HashSet<DataRef> entry = polygonGrid [x] [y];
							foreach (DataRef dataRef in entry) {
								// The tint depends only on the cell's indices, so neighbouring
								// cells usually differ. For y = 1, the integer product and
								// remainder give 223, then 223 / 384 ≈ 0.58, so r ≈ 0.91.
								float r = 0.33f + Mathf.Abs (y) * 223 % 256 / 384f;
								float g = 0.33f + Mathf.Abs (x) * 193 % 256 / 384f;
								float b = 0.33f + Mathf.Abs (x) * 313 % 256 / 384f;
								List<Vector2> points = GetPolygon (dataRef).GetPoints ();
								for (int i = 0; i < points.Count; i++) {
									// j wraps to 0 on the last point so that the closing edge is
									// drawn.
									int j = (i + 1) % (points.Count);
									Color color = new Color (r, g, b, 1);
									Debug.DrawLine (new Vector3 (points [i].x, 0, points [i].y), new Vector3 (points [j].x, 0, points [j].y), color, 0, false);
								}
							}
						}
					}
				}
			}
			if (showDebugGrid) {
				// Walks the whole bounding range of created cells and outlines only the occupied
				// ones, marking each with a small grey cross.
				for (int x = gridMinX; x <= gridMaxX; x++) {
					for (int y = gridMinY; y <= gridMaxY; y++) {
						if ((lineGrid.ContainsKey (x) && lineGrid [x].ContainsKey (y)) ||
						    (polygonGrid.ContainsKey (x) && polygonGrid [x].ContainsKey (y))) {
							float s = x * GRID_SQUARE_SIZE;
							float t = y * GRID_SQUARE_SIZE;
							Debug.DrawLine (new Vector3 (s, 0, t), new Vector3 (s + GRID_SQUARE_SIZE, 0, t), Color.black, 0, false);
							Debug.DrawLine (new Vector3 (s, 0, t), new Vector3 (s, 0, t + GRID_SQUARE_SIZE), Color.black, 0, false);
							Debug.DrawLine (new Vector3 (s + GRID_SQUARE_SIZE, 0, t), new Vector3 (s + GRID_SQUARE_SIZE, 0, t + GRID_SQUARE_SIZE), Color.black, 0, false);
							Debug.DrawLine (new Vector3 (s, 0, t + GRID_SQUARE_SIZE), new Vector3 (s + GRID_SQUARE_SIZE, 0, t + GRID_SQUARE_SIZE), Color.black, 0, false);
							Debug.DrawLine (new Vector3 (s + 0.15f, 0, t + 0.35f), new Vector3 (s + 0.35f, 0, t + 0.15f), Color.grey, 0, false);
							Debug.DrawLine (new Vector3 (s + 0.35f, 0, t + 0.35f), new Vector3 (s + 0.15f, 0, t + 0.15f), Color.grey, 0, false);
						}
					}
				}
			}
			float recticleX = gridXToShow * GRID_SQUARE_SIZE;
			float recticleY = gridYToShow * GRID_SQUARE_SIZE;
			Debug.DrawLine (new Vector3 (recticleX + GRID_SQUARE_SIZE, 0, recticleY), new Vector3 (recticleX, 0, recticleY + GRID_SQUARE_SIZE), Color.yellow, 0, false);
			Debug.DrawLine (new Vector3 (recticleX, 0, recticleY), new Vector3 (recticleX + GRID_SQUARE_SIZE, 0, recticleY + GRID_SQUARE_SIZE), Color.yellow, 0, false);
		}
	}

	////
	//// Adding geometry
	////

	public static void AddLine (float x1, float z1, float x2, float z2, int tileX, int tileY, int mask = 1)
	{
		// Zero-length segments are dropped before anything is stored.
		if (x1 == x2 && z1 == z2) {
			return;
		}

		Line line = new Line ();
		
		line.p1 = new Vector2 (x1, z1);
		line.p2 = new Vector2 (x2, z2);
		line.mask = mask;
		long tileId = GetTileID (tileX, tileY);
		if (!instance.lines.ContainsKey (tileId)) {
			instance.lines [tileId] = new List<Line> ();
		}
		
		// The count is read before Add, so it equals the new item's position in the list.
		int lineIndex = instance.lines [tileId].Count;
		instance.lines [tileId].Add (line);
		
		DataRef lineDataRef = new DataRef ();
		lineDataRef.tileId = tileId;
		lineDataRef.listIndex = lineIndex;
		
		// Collects the cell sets themselves. CreateLineGridEntry returns the same set object for
		// the same cell, so a cell hit by several samples is kept once and receives the ref once.
		HashSet<HashSet<DataRef>> linesEntries = new HashSet<HashSet<DataRef>> ();
		
		//Data entries for parts of the line within grid square
		Vector2 direction = (line.p2 - line.p1).normalized;
		float totalLength = (line.p2 - line.p1).magnitude;
		float lengthLeft = totalLength;
		float distanceTravelled = 0;
		// Samples the segment every GRID_SQUARE_SIZE and always ends on p2. For length 1.2 the
		// samples fall at 0, 0.5 and 1.0; lengthLeft 0.2 then moves the walk to 1.2, and that last
		// sample sees lengthLeft 0, so the loop stops.
		do {
			Vector2 startPoint = line.p1 + direction * distanceTravelled;
			linesEntries.Add (CreateLineGridEntry (startPoint.x, startPoint.y, tileId));
			//Data entries for lines near the line that are part of the line
			float newX;
			float newY;
			// The four cells one step away along x and z are added only when the segment really
			// crosses one of their sides, which catches cells that the sample spacing can pass
			// over, such as a clipped corner.
			newX = startPoint.x + GRID_SQUARE_SIZE;
			newY = startPoint.y;
			if (DoesLineCollideWithGrid (line.p1, line.p2, WorldToGrid (newX), WorldToGrid (newY))) {
				linesEntries.Add (CreateLineGridEntry (newX, newY, tileId));
			}
			newX = startPoint.x - GRID_SQUARE_SIZE;
			newY = startPoint.y;
			if (DoesLineCollideWithGrid (line.p1, line.p2, WorldToGrid (newX), WorldToGrid (newY))) {
				linesEntries.Add (CreateLineGridEntry (newX, newY, tileId));
			}
			newX = startPoint.x;
			newY = startPoint.y + GRID_SQUARE_SIZE;
			if (DoesLineCollideWithGrid (line.p1, line.p2, WorldToGrid (newX), WorldToGrid (newY))) {
				linesEntries.Add (CreateLineGridEntry (newX, newY, tileId));
			}
			newX = startPoint.x;
			newY = startPoint.y  - GRID_SQUARE_SIZE;
			if (DoesLineCollideWithGrid (line.p1, line.p2, WorldToGrid (newX), WorldToGrid (newY))) {
				linesEntries.Add (CreateLineGridEntry (newX, newY, tileId));
			}
			// lengthLeft is measured before the step, so the final iteration runs with
			// distanceTravelled already at totalLength.
			lengthLeft = totalLength - distanceTravelled;
			distanceTravelled += Mathf.Min (lengthLeft, GRID_SQUARE_SIZE);
		} while(lengthLeft > 0);
		foreach (HashSet<DataRef> lineSet in linesEntries) {
			lineSet.Add (lineDataRef);
		}
	}

	public static void AddPolygon (PolygonCollider polygon, int tileX, int tileY)
	{
		List<Vector2> points = polygon.GetPoints ();
		if (points.Count < 3) {
			return;
		}
		// Registers the polygon and adds its ref to each cell its outline or interior covers.
		// Outline cells come from walking each edge; interior cells come from filling each row
		// between its outermost outline cells.
		long tileId = GetTileID (tileX, tileY);
		if (!instance.polygons.ContainsKey (tileId)) {
			instance.polygons [tileId] = new List<PolygonCollider> ();
		}

		int polygonIndex = instance.polygons [tileId].Count;
		instance.polygons [tileId].Add (polygon);
		
		DataRef polygonDataRef = new DataRef ();
		polygonDataRef.tileId = tileId;
		polygonDataRef.listIndex = polygonIndex;

		// Bounding box in cell coordinates, seeded from the first vertex.
		int minX = WorldToGrid (points[0].x);
		int maxX = WorldToGrid (points[0].x);
		int minY = WorldToGrid (points[0].y);
		int maxY = WorldToGrid (points[0].y);
		for (int i = 1; i < points.Count; i++)
		{
			minX = Mathf.Min (minX, WorldToGrid (points[i].x));
			maxX = Mathf.Max (maxX, WorldToGrid (points[i].x));
			minY = Mathf.Min (minY, WorldToGrid (points[i].y));
			maxY = Mathf.Max (maxY, WorldToGrid (points[i].y));
		}

		// A polygon inside one cell needs only that cell. The cell centre is passed so that
		// WorldToGrid maps back to the same indices.
		if (minX == maxX && minY == maxY)
		{
			CreatePolygonGridEntry (minX * GRID_SQUARE_SIZE + GRID_SQUARE_SIZE / 2, minY * GRID_SQUARE_SIZE + GRID_SQUARE_SIZE / 2, tileId).Add(polygonDataRef);
			return;
		}

		// Maps row y to the columns touched in that row. Rows exist only for minY..maxY, and a
		// column may appear many times until the sort below removes repeats.
		Dictionary<int, List<int>> squares = new Dictionary<int, List<int>>();
		for (int y = minY; y <= maxY; y++)
		{
			squares[y] = new List<int> ();
		}

		Vector2 dif;
		for (int i = 0; i < points.Count; i++)
		{
			// The start vertex's cell is added even for edges that stay in one cell; the end
			// vertex is covered as the next edge's start.
			squares[WorldToGrid (points[i].y)].Add (WorldToGrid (points[i].x));
			Vector2 nextPoint = points[(i+1) % points.Count];
			dif = nextPoint - points[i];
			if (WorldToGrid (points[i].x) - WorldToGrid (nextPoint.x) == 0 && WorldToGrid (points[i].y) - WorldToGrid (nextPoint.y) == 0)
			{
				continue;
			}
			HandlePolygonsGridSquareNeighbours (points[i], nextPoint, WorldToGrid (points[i].x), WorldToGrid (points[i].y), squares);

			// Steps along the axis where the edge moves further, one cell size at a time, and
			// derives the other coordinate from m, the absolute slope given the sign of that
			// axis's change. For an edge from (0.25, 0.25) to (1.75, 0.55), m = 0.2: x = 0.75
			// gives y = 0.35 and cell (1, 0); x = 1.25 gives y = 0.45 and cell (2, 0); x = 1.75
			// fails the < test, so the walk stops.
			if (Mathf.Abs (dif.x) > Mathf.Abs (dif.y)) {
				float m = Mathf.Abs (dif.y / dif.x);
				if (dif.y < 0) {
					m *= -1;
				}
				float change = (dif.x > 0) ? GRID_SQUARE_SIZE : -1 * GRID_SQUARE_SIZE;
				for (float x = points [i].x + change; (change > 0 && x < nextPoint.x) || (change < 0 && x > nextPoint.x); x += change) {
					float y = points [i].y + Mathf.Abs (x - points [i].x) * m;
					int xGridEntry = WorldToGrid (x);
					int yGridEntry = WorldToGrid (y);
					squares [yGridEntry].Add (xGridEntry);
					HandlePolygonsGridSquareNeighbours (points[i], nextPoint, xGridEntry, yGridEntry, squares);
				}
			} else {
				float m = Mathf.Abs (dif.x / dif.y);
				if (dif.x < 0) {
					m *= -1;
				}
				float change = (dif.y > 0) ? GRID_SQUARE_SIZE : -1 * GRID_SQUARE_SIZE;
				for (float y = points [i].y + change; (change > 0 && y < nextPoint.y) || (change < 0 && y > nextPoint.y); y += change) {
					float x = points [i].x + Mathf.Abs (y - points [i].y) * m;
					int xGridEntry = WorldToGrid (x);
					int yGridEntry = WorldToGrid (y);
					squares [yGridEntry].Add (xGridEntry);
					HandlePolygonsGridSquareNeighbours (points[i], nextPoint, xGridEntry, yGridEntry, squares);
				}
			}
		}

		// Second pass per row: sort, drop repeats, then test the centres of cells strictly between
		// the leftmost and rightmost outline cell, appending those found inside.
		for (int y = minY; y <= maxY; y++)
		{
			List<int> rowSquares = squares[y]; 
			if (rowSquares.Count == 0)
			{
				continue;
			}
			for (int i = 0; i < rowSquares.Count; i++)
			{
				for (int j = i+1; j < rowSquares.Count; j++)
				{
					if (rowSquares[i] > rowSquares[j])
					{
						int temp = rowSquares[j];
						rowSquares[j] = rowSquares[i];
						rowSquares[i] = temp;
					}
				}
			}
			// Adjacent equal values are removed after sorting; for example, [3, 1, 3, 2] sorts to
			// [1, 2, 3, 3] and then becomes [1, 2, 3].
			int k = 0;
			while (k < rowSquares.Count-1)
			{
				if (rowSquares[k] == rowSquares[k+1])
				{
					rowSquares.RemoveAt(k);
				}
				else
				{
					k++;
				}
			}
			int min = 0;
			int max = 0;
			bool first = true;
			foreach (int x in rowSquares)
			{
				if (first)
				{
					min = x;
					max = x;
					first = false;
				}
				else
				{
					min = Mathf.Min (min, x);
					max = Mathf.Max (max, x);
				}
			}
			// Only cells whose centre is inside the polygon are appended. They may repeat outline
			// columns, and the HashSet cells below absorb the repeat.
			for (int x = min+1; x < max; x++)
			{
				if (polygon.IsPointInside (x * GRID_SQUARE_SIZE + GRID_SQUARE_SIZE / 2, y * GRID_SQUARE_SIZE + GRID_SQUARE_SIZE / 2))
				{
					squares[y].Add (x);
				}
			}
		}

		// Each collected cell receives the polygon's ref, with the cell looked up by its centre.
		for (int y = minY; y <= maxY; y++)
		{
			List<int> rowSquares = squares[y]; 
			foreach (int x in rowSquares)
			{
				//Add entries for each square
				CreatePolygonGridEntry (x * GRID_SQUARE_SIZE + GRID_SQUARE_SIZE / 2, y * GRID_SQUARE_SIZE + GRID_SQUARE_SIZE / 2, tileId).Add (polygonDataRef);
			}
		}
	}

	/// <summary>
	/// For the edge p1-p2 and cell (gridX, gridY), adds the neighbour across each cell side the
	/// edge crosses. The left and right sides add gridX - 1 and gridX + 1 in the same row, and the
	/// top and bottom sides add the cell above or below. The ContainsKey checks skip rows outside
	/// the bounding box; the current row is assumed to exist.
	/// </summary>
	private static void HandlePolygonsGridSquareNeighbours (Vector2 p1, Vector2 p2, int gridX, int gridY, Dictionary<int, List<int>> squares)
	{
		if (Collisions.LinesIntersect (gridX * GRID_SQUARE_SIZE, gridY * GRID_SQUARE_SIZE, gridX * GRID_SQUARE_SIZE, (gridY + 1) * GRID_SQUARE_SIZE, p1.x, p1.y, p2.x, p2.y))
		{
			squares [gridY].Add (gridX - 1);
		}
		if (Collisions.LinesIntersect ((gridX + 1) * GRID_SQUARE_SIZE, gridY * GRID_SQUARE_SIZE, (gridX + 1) * GRID_SQUARE_SIZE, (gridY + 1) * GRID_SQUARE_SIZE, p1.x, p1.y, p2.x, p2.y))
		{
			squares [gridY].Add (gridX + 1);
		}
		if (squares.ContainsKey(gridY + 1) && Collisions.LinesIntersect (gridX * GRID_SQUARE_SIZE, (gridY + 1) * GRID_SQUARE_SIZE, (gridX + 1) * GRID_SQUARE_SIZE, (gridY + 1) * GRID_SQUARE_SIZE, p1.x, p1.y, p2.x, p2.y))
		{
			squares [gridY + 1].Add (gridX);
		}
		if (squares.ContainsKey(gridY - 1) && Collisions.LinesIntersect (gridX * GRID_SQUARE_SIZE, gridY * GRID_SQUARE_SIZE, (gridX + 1) * GRID_SQUARE_SIZE, gridY * GRID_SQUARE_SIZE, p1.x, p1.y, p2.x, p2.y))
		{
			squares [gridY - 1].Add (gridX);
		}
	}



	////
	//// Checking for geometry
	////
	
	public static bool DoesLineCollide (float x1, float z1, float x2, float z2, int mask = 1)
	{
		// Returns true at the first stored line that shares a mask bit and crosses the segment; no
		// hit point is computed.
		float dx = x2 - x1;
		float dz = z2 - z1;
		float length = Mathf.Sqrt (dx * dx + dz * dz);
		// Zero-length segments and segments longer than 30 report no collision without looking at
		// the grid.
		if (length == 0) {
			return false;
		}
		if (length > 30) {
			return false;
		}
		float dirX = dx / length;
		float dirZ = dz / length;
		
		float lengthLeft = length;
		float distanceTravelled = 0;
		// Uses the same sampling walk as AddLine. At each sample it reads the cell at the point
		// plus the cells 0.25 units to either side on x and on z; i = 0 checks the centre only
		// once, so there are five lookups in all.
		do {
			float lineX = x1 + dirX * distanceTravelled;
			float lineZ = z1 + dirZ * distanceTravelled;
			for (int i = -1; i < 2; i++)
			{
				HashSet<DataRef> entry = GetLineGridEntry (lineX + i * GRID_SQUARE_SIZE / 2, lineZ);
				foreach (DataRef dataRef in entry) {
					Line line = GetLine (dataRef);
					// With mask 1, a line masked 2 is skipped; mask 3 would test lines masked 1 or
					// 2.
					if ((mask & line.mask) == 0)
					{
						continue;
					}
					if (Collisions.LinesIntersect (x1, z1, x2, z2, line.p1.x, line.p1.y, line.p2.x, line.p2.y)) {
						return true;
					}
				}
				if (i != 0)
				{
					entry = GetLineGridEntry (lineX, lineZ + i * GRID_SQUARE_SIZE / 2);
					foreach (DataRef dataRef in entry) {
						Line line = GetLine (dataRef);
						if ((mask & line.mask) == 0)
						{
							continue;
						}
						if (Collisions.LinesIntersect (x1, z1, x2, z2, line.p1.x, line.p1.y, line.p2.x, line.p2.y)) {
							return true;
						}
					}
				}
			}
			lengthLeft = length - distanceTravelled;
			distanceTravelled += Mathf.Min (lengthLeft, GRID_SQUARE_SIZE);
		} while(lengthLeft > 0);
		return false;
	}

	public static bool DoesLineCollide (float x1, float z1, float x2, float z2, ref float collisionX, ref float collisionY, int mask = 1)
	{
		// Works like the other overload, but first gathers candidate refs into one set, so a line
		// seen in several cells is tested once. It then keeps the crossing nearest to (x1, z1).
		float dx = x2 - x1;
		float dz = z2 - z1;
		float length = Mathf.Sqrt (dx * dx + dz * dz);
		if (length == 0) {
			return false;
		}
		if (length > 30) {
			return false;
		}
		float dirX = dx / length;
		float dirZ = dz / length;
		HashSet<DataRef> lineToCheck = new HashSet<DataRef> ();
		
		float lengthLeft = length;
		float distanceTravelled = 0;
		do {
			float lineX = x1 + dirX * distanceTravelled;
			float lineZ = z1 + dirZ * distanceTravelled;
			// Samples half a cell to each side along x and along z, as the other overload does, so
			// a cell whose corner the line clips between steps is also visited.
			for (int i = -1; i < 2; i++)
			{
				HashSet<DataRef> entry = GetLineGridEntry (lineX + i * GRID_SQUARE_SIZE / 2, lineZ);
				foreach (DataRef dataRef in entry) {
					lineToCheck.Add (dataRef);
				}
				if (i != 0)
				{
					entry = GetLineGridEntry (lineX, lineZ + i * GRID_SQUARE_SIZE / 2);
					foreach (DataRef dataRef in entry) {
						lineToCheck.Add (dataRef);
					}
				}
			}
			lengthLeft = length - distanceTravelled;
			distanceTravelled += Mathf.Min (lengthLeft, GRID_SQUARE_SIZE);
		} while(lengthLeft > 0);

		bool collided = false;
		float bestCollisionX = 0;
		float bestCollisionY = 0;
		// A crossing lies on the segment, so its squared distance is at most length². Starting
		// just above that lets the first hit be accepted.
		float minSqrDistance = length * length + 1;
		foreach (DataRef dataRef in lineToCheck) {
			Line line = GetLine (dataRef);
			float newCollisionX = 0;
			float newCollisionY = 0;
			if ((mask & line.mask) == 0)
			{
				continue;
			}
			if (Collisions.LinesIntersect (x1, z1, x2, z2, line.p1.x, line.p1.y, line.p2.x, line.p2.y, ref newCollisionX, ref newCollisionY)) {
				collided = true;
				float sqrDistance = (newCollisionX - x1) * (newCollisionX - x1) + (newCollisionY - z1) * (newCollisionY - z1);
				if (sqrDistance < minSqrDistance) {
					minSqrDistance = sqrDistance;
					bestCollisionX = newCollisionX;
					bestCollisionY = newCollisionY;
				}
			}
		}
		// The ref outputs are written only on a hit; on a miss they keep the caller's values.
		if (collided) {
			collisionX = bestCollisionX;
			collisionY = bestCollisionY;
		}
		return collided;
	}

	/// <summary>
	/// Checks only the cell that contains the point, relying on AddPolygon having registered each
	/// cell the polygon overlaps.
	/// </summary>
	public static bool IsPointInAPolygon (float x, float z, int mask = 1)
	{
		HashSet<DataRef> entry = GetPolygonGridEntry (x, z);
		foreach(DataRef dataRef in entry)
		{
			PolygonCollider polygon = GetPolygon (dataRef);
			if ((polygon.mask & mask) == 0)
			{
				continue;
			}
			if (polygon.IsPointInside (x,z))
			{
				return true;
			}
		}
		return false; 
	}

	/// <summary>
	/// Stops at the first polygon whose mask matches and whose IsPointInside accepts the point,
	/// passing the ref pair through to that call.
	/// </summary>
	public static bool IsPointInAPolygon (float x, float z, ref float randomPointOnEdgeX, ref float randomPointOnEdgeY, int mask = 1)
	{
		HashSet<DataRef> entry = GetPolygonGridEntry (x, z);
		foreach(DataRef dataRef in entry)
		{
			PolygonCollider polygon = GetPolygon (dataRef);
			if ((polygon.mask & mask) == 0)
			{
				continue;
			}
			if (polygon.IsPointInside (x,z, ref randomPointOnEdgeX, ref randomPointOnEdgeY))
			{
				return true;
			}
		}
		return false;
	}

	////
	//// Map tile destruction
	////

	public static void MapTileDestroyed (int tileX, int tileY)
	{
		// Uses the reverse index to visit only the cells this tile wrote to. The tile's lists are
		// then dropped whole, which keeps other tiles' listIndex values valid because each tile
		// has its own list.
		long id = GetTileID (tileX, tileY);
		if (instance.tileToLineGrid.ContainsKey (id)) {
			Dictionary<int, HashSet<int>> dict = instance.tileToLineGrid [id];
			foreach (KeyValuePair<int, HashSet<int>> pair in dict) {
				int x = pair.Key;
				if (instance.lineGrid.ContainsKey (x)) {
					HashSet<int> set = pair.Value;
					foreach (int y in set) {
						instance.lineGrid [x] [y].RemoveWhere (r => r.tileId == id);
						if (instance.lineGrid [x] [y].Count == 0) {
							instance.lineGrid [x].Remove (y);
						}
						// Once a column is empty and removed, this tile's remaining rows in it no
						// longer exist and indexing them would throw, so the loop stops for this
						// column.
						if (instance.lineGrid [x].Count == 0) {
							instance.lineGrid.Remove (x);
							break;
						}
					}
				}
			}
			// Only this tile's references leave the cells; a cell is dropped once no tile's
			// references are left in it.
			instance.tileToLineGrid.Remove (id);
		}
		if (instance.lines.ContainsKey (id)) {
			instance.lines.Remove (id);
		}
		if (instance.tileToPolygonGrid.ContainsKey (id)) {
			Dictionary<int, HashSet<int>> dict = instance.tileToPolygonGrid [id];
			foreach (KeyValuePair<int, HashSet<int>> pair in dict) {
				int x = pair.Key;
				if (instance.polygonGrid.ContainsKey (x)) {
					HashSet<int> set = pair.Value;
					foreach (int y in set) {
						instance.polygonGrid [x] [y].RemoveWhere (r => r.tileId == id);
						if (instance.polygonGrid [x] [y].Count == 0) {
							instance.polygonGrid [x].Remove (y);
						}
						if (instance.polygonGrid [x].Count == 0) {
							instance.polygonGrid.Remove (x);
							break;
						}
					}
				}
			}
			instance.tileToPolygonGrid.Remove (id);
		}
		if (instance.polygons.ContainsKey (id)) {
			instance.polygons.Remove (id);
		}
	}
	
	/// <summary>
	/// Empties all the stores; emptyGridEntry and the debug bounds keep their current values.
	/// </summary>
	public static void Clear ()
	{
		instance.lines.Clear ();
		instance.polygons.Clear ();
		instance.lineGrid.Clear ();
		instance.polygonGrid.Clear ();
		instance.tileToLineGrid.Clear ();
		instance.tileToPolygonGrid.Clear ();
	}
	
	////
	//// Grid
	////
	
	private static HashSet<DataRef> CreateLineGridEntry (float x, float z, long tileId)
	{
		// Creates the cell on demand, widens the debug bounds, records the cell under the tile in
		// the reverse index, and returns the live set for the caller to add to.
		int xGridEntry = WorldToGrid (x);
		int yGridEntry = WorldToGrid (z);
		if (!instance.lineGrid.ContainsKey (xGridEntry)) {
			instance.lineGrid [xGridEntry] = new Dictionary<int, HashSet<DataRef>> ();
		}
		if (!instance.lineGrid [xGridEntry].ContainsKey (yGridEntry)) {
			instance.lineGrid [xGridEntry] [yGridEntry] = new HashSet<DataRef> ();
		}
		instance.gridMinX = Mathf.Min (instance.gridMinX, xGridEntry);
		instance.gridMaxX = Mathf.Max (instance.gridMaxX, xGridEntry);
		instance.gridMinY = Mathf.Min (instance.gridMinY, yGridEntry);
		instance.gridMaxY = Mathf.Max (instance.gridMaxY, yGridEntry);
		
		if (!instance.tileToLineGrid.ContainsKey (tileId)) {
			instance.tileToLineGrid [tileId] = new Dictionary<int, HashSet<int>> ();
		}
		if (!instance.tileToLineGrid [tileId].ContainsKey (xGridEntry)) {
			instance.tileToLineGrid [tileId] [xGridEntry] = new HashSet<int> ();
		}
		instance.tileToLineGrid [tileId] [xGridEntry].Add (yGridEntry);
		
		return instance.lineGrid [xGridEntry] [yGridEntry];
	}

	/// <summary>
	/// Polygon counterpart of CreateLineGridEntry, doing the same steps on polygonGrid and
	/// tileToPolygonGrid.
	/// </summary>
	private static HashSet<DataRef> CreatePolygonGridEntry (float x, float z, long tileId)
	{
		int xGridEntry = WorldToGrid (x);
		int yGridEntry = WorldToGrid (z);
		if (!instance.polygonGrid.ContainsKey (xGridEntry)) {
			instance.polygonGrid [xGridEntry] = new Dictionary<int, HashSet<DataRef>> ();
		}
		if (!instance.polygonGrid [xGridEntry].ContainsKey (yGridEntry)) {
			instance.polygonGrid [xGridEntry] [yGridEntry] = new HashSet<DataRef> ();
		}
		instance.gridMinX = Mathf.Min (instance.gridMinX, xGridEntry);
		instance.gridMaxX = Mathf.Max (instance.gridMaxX, xGridEntry);
		instance.gridMinY = Mathf.Min (instance.gridMinY, yGridEntry);
		instance.gridMaxY = Mathf.Max (instance.gridMaxY, yGridEntry);
		
		if (!instance.tileToPolygonGrid.ContainsKey (tileId)) {
			instance.tileToPolygonGrid [tileId] = new Dictionary<int, HashSet<int>> ();
		}
		if (!instance.tileToPolygonGrid [tileId].ContainsKey (xGridEntry)) {
			instance.tileToPolygonGrid [tileId] [xGridEntry] = new HashSet<int> ();
		}
		instance.tileToPolygonGrid [tileId] [xGridEntry].Add (yGridEntry);
		
		return instance.polygonGrid [xGridEntry] [yGridEntry];
	}

	/// <summary>
	/// Returns the cell's set or the shared empty set, never null, so queries can iterate without
	/// checks.
	/// </summary>
	private static HashSet<DataRef> GetLineGridEntry (float x, float z)
	{
		int xGridEntry = WorldToGrid (x);
		int yGridEntry = WorldToGrid (z);
		if (instance.lineGrid.ContainsKey (xGridEntry) && instance.lineGrid [xGridEntry].ContainsKey (yGridEntry)) {
			return instance.lineGrid [xGridEntry] [yGridEntry];
		}
		return instance.emptyGridEntry;
	}
	
	private static HashSet<DataRef> GetPolygonGridEntry (float x, float z)
	{
		int xGridEntry = WorldToGrid (x);
		int yGridEntry = WorldToGrid (z);
		if (instance.polygonGrid.ContainsKey (xGridEntry) && instance.polygonGrid [xGridEntry].ContainsKey (yGridEntry)) {
			return instance.polygonGrid [xGridEntry] [yGridEntry];
		}
		return instance.emptyGridEntry;
	}
	
	/// <summary>
	/// Floors rather than truncates, so negative coordinates go to the cell below: 1.3 becomes 2.6
	/// and then 2, while -0.2 becomes -0.4 and then -1, where a plain cast would give 0.
	/// </summary>
	private static int WorldToGrid (float val)
	{
		return (int)Mathf.Floor (val / GRID_SQUARE_SIZE);
	}
	
	/// <summary>
	/// The parameters are Vector3, so the Vector2 arguments convert implicitly with z = 0, and only
	/// x and y are read. Because only the sides are tested, a segment lying wholly inside the cell
	/// returns false.
	/// </summary>
	private static bool DoesLineCollideWithGrid (Vector3 p1, Vector3 p2, int gridX, int gridY)
	{
		//Check if the line crosses any edge of the grid square
		if (Collisions.LinesIntersect (p1.x, p1.y, p2.x, p2.y, gridX * GRID_SQUARE_SIZE, gridY * GRID_SQUARE_SIZE, gridX * GRID_SQUARE_SIZE, (gridY + 1) * GRID_SQUARE_SIZE)) {
			return true;
		} else if (Collisions.LinesIntersect (p1.x, p1.y, p2.x, p2.y, gridX * GRID_SQUARE_SIZE, gridY * GRID_SQUARE_SIZE, (gridX + 1) * GRID_SQUARE_SIZE, gridY * GRID_SQUARE_SIZE)) {
			return true;
		} else if (Collisions.LinesIntersect (p1.x, p1.y, p2.x, p2.y, (gridX + 1) * GRID_SQUARE_SIZE, gridY * GRID_SQUARE_SIZE, (gridX + 1) * GRID_SQUARE_SIZE, (gridY + 1) * GRID_SQUARE_SIZE)) {
			return true;
		} else if (Collisions.LinesIntersect (p1.x, p1.y, p2.x, p2.y, gridX * GRID_SQUARE_SIZE, (gridY + 1) * GRID_SQUARE_SIZE, (gridX + 1) * GRID_SQUARE_SIZE, (gridY + 1) * GRID_SQUARE_SIZE)) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Packs tile coordinates into one key with a row stride of (1 &lt;&lt; MapTile.zoomLevel) + 1.
	/// With a stride of 17, tile (3, 2) gives 2 * 17 + 3 = 37. Keys stay distinct only while tileX
	/// is below the stride.
	/// </summary>
	private static long GetTileID (int tileX, int tileY)
	{
		return tileY * ((1 << MapTile.zoomLevel)+1) + tileX;
	}
	
	/// <summary>
	/// Throws if the tile's list is gone or the index is past its end, so refs must be removed
	/// together with their lists, as MapTileDestroyed does.
	/// </summary>
	private static Line GetLine (DataRef dataRef)
	{
		return instance.lines [dataRef.tileId] [dataRef.listIndex];
	}

	private static PolygonCollider GetPolygon (DataRef dataRef)
	{
		return instance.polygons [dataRef.tileId] [dataRef.listIndex];
	}
}
