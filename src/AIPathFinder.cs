using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Handles one request at a time; new targets set while working are picked up only after the
/// current path is sent.
/// </summary>
public class AIPathFinder : MonoBehaviour {
	/**
	 * Calculates path to a Vector or a GameObject in an AI format.
	 * 
	 * Request a path by setting targetObject or targetPos.
	 * Once the path has been calculated it is respectively sent.
	 */
	
	public enum PathType {
		PATH_TO_LOS,
		PATH_TO_TARGET,
		PATH_TO_RECENT_POSITIONS
	};
	
	public PathType pathType;
	public GameObject targetObject;
	public DVector2 targetPos;
	
	bool working;
	Vector3[] path;
	
	// Initialize all values
	void Start () {
		pathType = PathType.PATH_TO_LOS;
		targetObject = null;
		targetPos = null;
		working = false;
		path = null;
	}
	
	// Update performs an action such as finding path this frame.
	void Update () {
		if(working) {
			// Work is complete!
			if(path != null) {
				
				if(pathType == PathType.PATH_TO_LOS) {
					// Trim the path until the last point of LOS, discarding
					// the rest.
					int indexToTrimBeyond = path.Length-1;
					Vector3 top = path[indexToTrimBeyond];
					for(int i=indexToTrimBeyond-1;i>=0;i--) {
						if (CollisionData.DoesLineCollide(top.x,top.z,path[i].x,path[i].z,1)) {
							break;
						}
						indexToTrimBeyond--;
					}
					// Copies only when trimming happened; e.g. a 10 point path whose last 4 points
					// see the end becomes 7 points, ending at the first of those 4.
					if(indexToTrimBeyond != path.Length-1) {
						Vector3[] newPath = new Vector3[indexToTrimBeyond+1];
						for(int i=0;i<newPath.Length;i++) {
							newPath[i] = path[i];
						}
						path = newPath;
					}
				}
							
				// Return a message regarding the path
				Dictionary<object,object> data = new Dictionary<object,object>();
				data["id"] = gameObject.name;
				// Each point is converted to world coordinates as a double array for the server
				// message.
				double[][] array = new double[path.Length][];
				for(int i=0;i<array.Length;i++) {
					array[i] = Location.UnityToWorld(path[i]).ToDoubleArray();
				}
				data["path"] = array;
				
				FeralEvent e = new FeralEvent("ai_path","cast",data);
				Talker.instance.SendMsg(e);
				
				// rework complete!
				path = null;
				working = false;
			}
		} else if(targetObject != null) {
			// Set before FindPath so Update does not start a second request while the callback is
			// pending.
			working = true;
			
			Vector3 target = targetObject.transform.position;
			
			if(pathType == PathType.PATH_TO_RECENT_POSITIONS) {
				VehicleController vc = targetObject.GetComponent<VehicleController>();
				if(vc!=null) {
					List<Vector3> targets = new List<Vector3>();
					targets.Add(targetObject.transform.position);
					targets.AddRange(vc.GetRecentPositions());
					// Picks uniformly among the current position and the recent positions, so the
					// current position is always one of the choices.
					System.Random random = new System.Random();
					target = targets[random.Next(targets.Count)];
				}
			}
						
			PathFinder.FindPath(transform.position,target,AIPathFindComplete);
			// Clearing targetObject and targetPos as the path is requested makes each request
			// one-shot; a target set while it is worked out is requested after it is sent.
			targetObject = null;
			targetPos = null;
			
		} else if(targetPos != null) {
			working = true;
			
			PathFinder.FindPath(transform.position,Location.WorldToUnity(targetPos),AIPathFindComplete);
			targetPos = null;
		}
	}
			
	/// <summary>
	/// Update waits on path being non-null; a null result leaves working set and blocks further
	/// requests.
	/// </summary>
	public void AIPathFindComplete(Vector3[] path) {
		this.path = path;
	}
	
}
