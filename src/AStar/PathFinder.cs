/*
 * Finds a walkable path on the ground plane between two points, steering around lines and polygons
 * registered in CollisionData. FindPath settles three cases at once: a start inside a polygon gets
 * a short exit path to the nearest crossing, a clear straight line becomes a two-point path with
 * its end clipped and nudged, and anything else goes to the AStarSearch coroutine. Only one search
 * runs at a time, on the single instance set in Awake; later requests wait in taskQueue and are
 * chained when each search ends. A search builds grid nodes on demand through GetNode, expands
 * them with a binary min-heap ordered by f, reduces the node chain to corner points and then
 * pushes points away from walls with FinalizePath. Results reach the caller through the
 * PathFindComplete callback, either immediately or after the coroutine has spread work over
 * several frames.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PathFinder : MonoBehaviour
{
	/// <summary>
	/// Passed to every CollisionData query in this class.
	/// </summary>
	private const int FLOODFILL_DATA_MASK = 65535;
	
	/// <summary>
	/// Keyed by grid X, then grid Z; replaced at the start of each search and cleared to null
	/// afterwards, so GetNode only works while a search is running.
	/// </summary>
	private static Dictionary<int, Dictionary<int, AStar.Node>> nodes;
	/// <summary>
	/// Read by CostEstimate; a search that gives up replaces it with the closest node reached.
	/// </summary>
	private static AStar.Node goalNode;
	private static PathFinder instance;
	
	private bool working = false;
	private List<AStarTask> taskQueue;
	
	/// <summary>
	/// Costs are counted in grid cells, so the length cap is 6.5 / 0.2 = 32.5 cells of travel.
	/// </summary>
	private static float GRID_SIZE = 0.2f;
	private static float MAX_PATH_LENGTH = 6.5f;
	private static float DESIRED_PATH_MIN_DISTANCE_TO_WALLS = 0.15f;

	private void Awake()
	{		
		// FindPath reaches the queue and coroutine through this static, so a blocked request
		// before Awake has nowhere to go.
		instance = this;
		taskQueue = new List<AStarTask>();
	}
	
	public static void FindPath(Vector3 start, Vector3 end, PathFindComplete complete)
	{			
		if(CollisionData.IsPointInAPolygon(start.x, start.z, FLOODFILL_DATA_MASK))
		{
			// Are we starting from *inside* the annotation object?  Let's find our nearest wall and start from there...
			float intersectX = 0;
			float intersectZ = 0;
			float resultX = 0;
			float resultZ = 0;			
			float found = -1;
			
			// Casts rays 10 units long in the grid directions around the start and keeps the
			// crossing with the smallest squared distance.
			for(int x=-1; x<2; x++)
			{
				for(int z=-1; z<2; z++)
				{
					Vector2 checkDir = new Vector2(x,z).normalized;
					float checkRange = 10;
					
					if(CollisionData.DoesLineCollide(start.x, start.z, start.x + (checkDir.x * checkRange), start.z + (checkDir.y * checkRange), ref intersectX, ref intersectZ, FLOODFILL_DATA_MASK))
					{
						float inToOutDist = (start.x - intersectX) * (start.x - intersectX) + (start.z - intersectZ) * (start.z - intersectZ);
						if(found < 0 || inToOutDist < found)
						{
							found = inToOutDist;
							resultX = intersectX;
							resultZ = intersectZ;
						}
					}
				}
			}
			
			// No crossing, or one at zero distance, yields a null path.
			if(found > 0)
			{
				List<Vector3> res = new List<Vector3>();
				
				// Add a starting node just inside the wall we found...
				res.Add(start);
				
				Vector3 wayin = new Vector3(resultX, 0, resultZ);					
				// The added point lies 0.01 past the crossing, continuing along the
				// start-to-crossing direction.
				res.Add(wayin + (wayin - start).normalized * 0.01f); // Slightly inside the wall so the path doesn't start on the border...
				
				complete(res.ToArray());
			}
			else
			{
				complete(null);
			}
		}
		else if(!CollisionData.DoesLineCollide(start.x, start.z, end.x, end.z, FLOODFILL_DATA_MASK))
		{
			// Check for a clear path first
			Vector3 dirStart = (end - start).normalized;
			
			float tempX = 0;
			float tempZ = 0;
			// The end is tested 0.07 beyond itself; on a hit it is pulled back to 0.07 short of
			// the crossing so it does not touch the wall.
			float checkEndBuffer = 0.07f;
				
			// Clip path to collision data of annotation...
			if(CollisionData.DoesLineCollide(start.x, start.z, end.x+(dirStart.x*checkEndBuffer), end.z+(dirStart.z*checkEndBuffer), ref tempX, ref tempZ, FLOODFILL_DATA_MASK))
			{									
				end = new Vector3(tempX-(dirStart.x*checkEndBuffer), 0, tempZ-(dirStart.z*checkEndBuffer));
			}
			
			// Check to see if we can shift over the final destination point a little to make a collision free path
			Vector3 dirDest = Vector3.Cross(dirStart, Vector3.down).normalized;
			
			// Crossing the direction with down gives a horizontal perpendicular, used to probe
			// 0.07 to either side of the end.
			float leftX = 0;
			float leftZ = 0;
			bool leftIntersect = CollisionData.DoesLineCollide(start.x, start.z, end.x+(dirDest.x*checkEndBuffer), end.z+(dirDest.z*checkEndBuffer), ref leftX, ref leftZ, FLOODFILL_DATA_MASK);
			float rightX = 0;
			float rightZ = 0;
			bool rightIntersect = CollisionData.DoesLineCollide(start.x, start.z, end.x-(dirDest.x*checkEndBuffer), end.z-(dirDest.z*checkEndBuffer), ref rightX, ref rightZ, FLOODFILL_DATA_MASK);
			
			// If only one side is blocked, the end moves 0.07 back from that side's crossing
			// toward the open side; if both or neither are blocked it stays put.
			if(leftIntersect && !rightIntersect)
			{
				end = new Vector3(leftX-(dirDest.x*checkEndBuffer), 0, leftZ-(dirDest.z*checkEndBuffer));
			}
			else if(rightIntersect && !leftIntersect)
			{
				end = new Vector3(rightX+(dirDest.x*checkEndBuffer), 0, rightZ+(dirDest.z*checkEndBuffer));
			}
			
			List<Vector3> path = new List<Vector3>();
			
			path.Add(start);
			path.Add(end);
			
			complete(path.ToArray());
		}
		else
		{
			// Path finding is already working??
			if(instance.working)
			{
				// Queue the next task to run when the current one finishes...
				AStarTask task = new AStarTask();
				
				task.start = start;
				task.end = end;
				task.complete = complete;
				
				instance.taskQueue.Add(task);
			}
			else
			{
				// Set before the coroutine starts so any request made meanwhile is queued instead
				// of starting a second search.
				instance.working = true;
				instance.StartCoroutine(instance.AStarSearch(start, end, complete));	
			}
		}
	}
	
	private class AStarTask
	{
		public Vector3 start;
		public Vector3 end;
		public PathFindComplete complete;
	}
	
	/// <summary>
	/// Receives points ordered from the start; null when the start is inside a polygon and no exit
	/// crossing was found.
	/// </summary>
	public delegate void PathFindComplete(Vector3[] path);
	
	protected IEnumerator AStarSearch(Vector3 start, Vector3 end, PathFindComplete complete)
	{

		List<Vector3> path = new List<Vector3>();
		bool pathFound = false;

		nodes = new Dictionary<int, Dictionary<int, AStar.Node>>();
		// Created first, so the goal node keeps the exact end position as its world coordinates.
		goalNode = GetNode(end.x, end.z);
		
		AStar.BinaryMinHeap open = new AStar.BinaryMinHeap(10);
		
		AStar.Node startNode = GetNode(start.x, start.z);
		startNode.gValue = 0;
		startNode.fValue = CostEstimate(startNode.x, startNode.y);
		open.Insert(startNode);
		
		AStar.Node closestToGoal = startNode;
		float minDistanceToGoal = Distance(startNode, goalNode);
		
		float lastPause = Time.realtimeSinceStartup;
		
		while(open.Size() > 0)
		{
			// Yields once more than 0.05 s of real time has passed since the last pause.
			if(Time.realtimeSinceStartup - lastPause > 0.05f)
			{
				// Every 50 ms let other things run...
				yield return null;
				lastPause = Time.realtimeSinceStartup;
			}
			
			// A node is inserted again whenever its g improves rather than updated in place, so
			// the heap can hold several entries for one node.
			AStar.Node current = open.ExtractMinF();
			current.open = false;
			
			float distanceToGoal = Distance(current, goalNode);
			
			if(distanceToGoal < minDistanceToGoal)
			{
				closestToGoal = current;
				minDistanceToGoal = distanceToGoal;
			}
			
			if(current == goalNode)
			{
				pathFound = true;
				break;
			}
			
			// Stops early and uses the node that got closest to the goal.
			if((current.gValue * GRID_SIZE) > MAX_PATH_LENGTH)
			{
				// We've gone as far as we wanted to go... return the best path we've got so far...
				GADebug.Log("Max path length reached!");
				goalNode = closestToGoal;
				pathFound = true;
				break;
			}
			
			current.closed = true;
			
			for(int x=-1; x<2; x++)
			{
				for(int y=-1; y<2; y++)
				{
					if(x == 0 && y == 0)
					{
						continue;
					}
					
					// Neighbour positions offset the current node's stored, unsnapped world
					// position; GetNode rounds them to cells, e.g. 0.31 / 0.2 = 1.55 rounds to
					// cell 2.
					AStar.Node neighbour = GetNode(current.worldX + (x * GRID_SIZE), current.worldZ + (y * GRID_SIZE));
					
					if(neighbour.closed)
					{
						continue;
					}
					
					if(CollisionData.DoesLineCollide(current.worldX, current.worldZ, neighbour.worldX, neighbour.worldZ, FLOODFILL_DATA_MASK))
					{
						continue;
					}						
						
					// Step costs are in cells: 1 for straight moves, about 1.414 for diagonals.
					float tentativeG = current.gValue + Distance(current, neighbour);
					
					if(!neighbour.open || tentativeG < neighbour.gValue)
					{
						neighbour.open = true;
						neighbour.parent = current;
						neighbour.gValue = tentativeG;
						neighbour.fValue = tentativeG + CostEstimate(neighbour.x, neighbour.y);
						open.Insert(neighbour);
					}
				}
			}
		}
		
		// We didn't find the full path, take the shortest one we found...
		if(!pathFound)
		{
			goalNode = closestToGoal;
			pathFound = true;
		}
		
		if(pathFound)
		{
			AStar.Node currentNode = goalNode;		
			
			Vector3 prevPathPoint = new Vector3(currentNode.worldX, 0, currentNode.worldZ);
			path.Add(prevPathPoint);			
			
			while(currentNode.parent != null)
			{
				// As soon as a node can see the start directly, it becomes the first corner and
				// the rest of the chain is skipped.
				if(!CollisionData.DoesLineCollide(currentNode.worldX, currentNode.worldZ, start.x, start.z, FLOODFILL_DATA_MASK))
				{
					path.Insert(0, new Vector3(currentNode.worldX, 0, currentNode.worldZ));
					break;
				}
				else if(CollisionData.DoesLineCollide(prevPathPoint.x, prevPathPoint.z, currentNode.parent.worldX, currentNode.parent.worldZ, FLOODFILL_DATA_MASK))
				{
					// A node is kept as a corner only when the line from the last kept point to
					// its parent is blocked.
					prevPathPoint = new Vector3(currentNode.worldX, 0, currentNode.worldZ);
					path.Insert(0, prevPathPoint);										
				}
				
				currentNode = currentNode.parent;
			}
			
			path.Insert(0, start);
			
			// Keeps points about 0.15 away from walls, probing in 7 directions.
			FinalizePath(path, DESIRED_PATH_MIN_DISTANCE_TO_WALLS, 7);
		}
		else
		{			
			path.Add(start);
		}
		
		// Drops the grid so the next search starts empty.
		nodes = null;
		complete(path.ToArray());
		
		if(taskQueue.Count > 0)
		{
			// We have another path find request queued up, so run that next...
			AStarTask task = taskQueue[0];
			taskQueue.RemoveAt(0);
			
			// working stays true while queued requests are chained one after another.
			instance.StartCoroutine(instance.AStarSearch(task.start, task.end, task.complete));
		}
		else
		{	
			working = false;
		}
	}
	
	/// <summary>
	/// Moves each point after the first away from nearby walls, in place, so each later point is
	/// checked against its already moved predecessor. The last point is checked only against the
	/// point before it.
	/// </summary>
	public static void FinalizePath(List<Vector3> path, float distToWalls, int numDirections = 7)
	{		
		List<Vector3> queryDirs = new List<Vector3>();
		
		for(int i=0; i<numDirections; i++)
		{
			// Directions are evenly spaced around the circle; with 7 they are about 51.4 degrees
			// apart.
			float rot = (float)i / (float)numDirections * Mathf.PI * 2.0f;
			
			queryDirs.Add(new Vector3(Mathf.Sin(rot), 0, Mathf.Cos(rot)));
		}
		
		List<Vector3> intersections = new List<Vector3>();
				
		for(int i=1; i<path.Count; i++)
		{			
			intersections.Clear();
			
			Vector3 temp = path[i];
						
			for(int dirIdx=0; dirIdx<queryDirs.Count; dirIdx++)
			{
				Vector3 checkPos = temp + queryDirs[dirIdx]*distToWalls;
				
				float intersectX = 0;
				float intersectZ = 0;
				
				if(CollisionData.DoesLineCollide(temp.x, temp.z, checkPos.x, checkPos.z, ref intersectX, ref intersectZ,FLOODFILL_DATA_MASK))
				{
					intersections.Add(new Vector3(intersectX - temp.x, 0, intersectZ - temp.z));
				}
			}
			
			if(intersections.Count > 0)
			{	
				Vector3 avgDir = Vector3.zero;
								
				for(int j=0; j<intersections.Count; j++)
				{
					// Want to move furthest away from closest point...
					Vector3 dir = intersections[j];
					
					// For a wall hit at 0.05 with distToWalls 0.15, the repel vector is dir minus
					// 3 times dir, so the point moves 0.10 directly away from the wall.
					Vector3 repelNormal = dir - (dir.normalized * distToWalls);					
					avgDir += repelNormal;
				}
				
				// Averaging the repel vectors lets walls on opposite sides partly cancel each
				// other out.
				avgDir *= (1.0f / intersections.Count);
				
				Vector3 newPos = temp + avgDir;
				
				bool valid = true;
				
				// Make sure our move doesn't cause a collision in either direction...
				if(CollisionData.DoesLineCollide(newPos.x, newPos.z, path[i-1].x, path[i-1].z, FLOODFILL_DATA_MASK))
				{
					valid = false;
				}
				else if(i < path.Count - 1)
				{
					if(CollisionData.DoesLineCollide(newPos.x, newPos.z, path[i+1].x, path[i+1].z, FLOODFILL_DATA_MASK))
					{
						valid = false;
					}
				}
				
				if(valid)
				{
					path[i] = newPos;
				}
			}
		}
	}
	
	private static AStar.Node GetNode(float x, float z)
	{
		// Rounds to the nearest cell; the node keeps the world position of the first request that
		// created it.
		int gridX = (int) Mathf.Round(x / GRID_SIZE);
		int gridZ = (int) Mathf.Round(z / GRID_SIZE);
		
		AStar.Node res = null;
		
		if(!nodes.ContainsKey(gridX))
		{
			nodes[gridX] = new Dictionary<int, AStar.Node>();
		}
		
		if(!nodes[gridX].TryGetValue(gridZ, out res))
		{
			res = new AStar.Node();
			res.x = gridX;
			res.y = gridZ;
			res.worldX = x;
			res.worldZ = z;
			nodes[gridX][gridZ] = res;
		}
			
		return res;
	}
	
	private static float CostEstimate(int x, int y)
	{
		// Straight-line distance in cells, the same measure as Distance, so estimates and step
		// costs are comparable.
		return Mathf.Sqrt((x - goalNode.x) * (x - goalNode.x) + (y - goalNode.y) * (y - goalNode.y));
	}
	
	private static float Distance(AStar.Node a, AStar.Node b)
	{
		return Mathf.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
	}
}

namespace AStar
{
	/// <summary>
	/// Search state for one grid cell; x and y are cell indices, and worldX and worldZ are a world
	/// position.
	/// </summary>
	internal class Node
	{
		public float gValue;
		public float fValue;
		
		public int x;
		public int y;
		
		public float worldX;
		public float worldZ;
		
		public Node parent;
		
		public bool closed;
		public bool open;
		
		public Node()
		{
			gValue = 0;
			fValue = 0;
			parent = null;
			open = false;
			closed = false;
		}
	}
	
	/// <summary>
	/// Array-backed heap in which the children of slot i are 2i+1 and 2i+2, ordered by fValue.
	/// </summary>
	internal class BinaryMinHeap
	{
		private int heapSize;
		
		private Node[] nodes;
		
		public BinaryMinHeap(int initialArrayCapacity)
		{
			heapSize = 0;
			nodes = new Node[initialArrayCapacity];
		}
		
		public int Size() { return heapSize; }
		
		public void Insert(Node node)
		{
			int initialIndex = heapSize;
			heapSize++;
			
			// Doubles the array once the count reaches its length and copies the old entries
			// across.
			if(heapSize >= nodes.Length)
			{
				Node[] resizedNodes = new Node[nodes.Length * 2]; // We double the size at the current resize level...
				
				for(int i=0; i<nodes.Length; i++)
				{
					resizedNodes[i] = nodes[i];
				}
				
				nodes = resizedNodes;
			}
			
			int parentIndex = (initialIndex - 1) >> 1;
			
			// Sifts up, e.g. a node placed at slot 4 compares with slot (4-1)>>1 = 1; ties stay
			// below their parent.
			while(initialIndex > 0 && node.fValue < nodes[parentIndex].fValue)
			{
				nodes[initialIndex] = nodes[parentIndex];
				
				initialIndex = parentIndex;
				parentIndex = (initialIndex - 1) >> 1;
			}
			
			nodes[initialIndex] = node;
		}
		
		public Node ExtractMinF()
		{
			// Returns null when empty; otherwise the last entry moves to the root and sifts down.
			if(heapSize == 0)
			{
				return null;
			}
			
			Node result = nodes[0];
				
			heapSize--;
			
			if(heapSize > 0)
			{	
				nodes[0] = nodes[heapSize];
			
				Heapify(0);
			}
			
			return result;
		}
		
		/// <summary>
		/// Swaps the entry with its smaller child and recurses until neither child is smaller.
		/// </summary>
		private void Heapify(int i)
		{
			int leftChild = (i << 1) + 1;
			int rightChild = (i << 1) + 2;
			int min = i;
			
			if(leftChild < heapSize && nodes[leftChild].fValue < nodes[i].fValue)
			{
				min = leftChild;
			}
			
			if(rightChild < heapSize && nodes[rightChild].fValue < nodes[min].fValue)
			{
				min = rightChild;
			}
			
			if(min != i)
			{
				Node temp = nodes[min];
				nodes[min] = nodes[i];
				nodes[i] = temp;
				
				Heapify(min);
			}
		}
	
		/// <summary>
		/// Logs every array slot and shows "-" for slots beyond heapSize.
		/// </summary>
		public void Print()
		{
			string res = "[";
			for(int i=0; i<nodes.Length; i++)
			{
				res += i + ": ";
				if(i < heapSize)
				{
					res += nodes[i].fValue;
				}
				else
				{
					res += "-";
				}
				
				if(i < nodes.Length-1)
				{
					res += ", ";
				}
			}
			res += "]";
			Debug.Log(res);
		}
	}
}
