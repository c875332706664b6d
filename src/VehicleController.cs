/*
 * Moves a vehicle along a path, and also runs the same movement code as a dry run to predict where
 * a move will end. A target set through moveTarget, moveTargetWorld or movePath reaches MoveTo,
 * and the currentPath setter turns it into accuratePath: extra waypoints are added and leading
 * waypoints already passed are skipped. Each frame, Update copies transform.position into
 * physicsState and calls UpdatePhysics, which moves the vehicle by changing location.pos, not the
 * transform. SimulateMovement runs UpdatePhysics on a copy of that state with the simulating flag
 * set. Start must run before any of these, because it creates physicsState; its coroutines handle
 * visibility, radar blips and team colour.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class VehicleController : MonoBehaviour
{
	/// <summary>
	/// Set to the speed of whichever state UpdatePhysics last stepped, so a SimulateMovement call
	/// leaves the simulated speed here.
	/// </summary>
	public float currentSpeed;

	public Location location;
	public float initialForward;
	public bool canTurnInPlace;
	public float maxSpeed;
	public float acceleration;
	public float minDriveSpeedWhenTurning;
	public float turnSpeed;
	public ParticleSystem dust;
	public ParticleSystem radarBlips;
	public TankTurret turret;
	public GameObject bodyMesh;
	public GameObject turretMesh;
	public GameObject tankMarker;

	/// <summary>
	/// STEER turns toward the current waypoint, DRIVE_STRAIGHT speeds up heading straight at it,
	/// STOPPING slows down near the end of the path, and STOPPED does nothing.
	/// </summary>
	public enum DriveState
	{
		STOPPED,
		STEER,
		DRIVE_STRAIGHT,
		STOPPING
	}

	/// <summary>
	/// The movement state is kept in its own object so that SimulateMovement can run UpdatePhysics
	/// on a copy and leave the live physicsState alone.
	/// </summary>
	private class PhysicsState
	{
		public DriveState driveState;
		public bool reverse;
		public Vector3 position;
		public Vector3 velocity;
		public Vector3 forward;
		public Vector3 lastMoveDir;
		public int pathIndex;
		public bool slowingToACurve;
	}

	/// <summary>
	/// Created in Start; the currentPath and MoveTo code reads it, so those fail if they are used
	/// before Start.
	/// </summary>
	private PhysicsState physicsState;

	public PlayerController playerController;

	private float collisionRadius;

	public Vector3 _moveTarget;
	public float[] _movePath;
	public float ppos; // Path position, 0.0-1.0. Only synced when out of local control.
	public float pposAge; // Age in milliseconds since ppos was last valid and in sync
	/// <summary>
	/// Worked out again by every UpdatePhysics call: distance from the state position to the
	/// current waypoint, plus the length of all later segments.
	/// </summary>
	public float remainingPathLength;
	/// <summary>
	/// Set by MoveTo as the full length of accuratePath; the ppos sync correction uses it to turn
	/// the 0–1 fraction into a distance.
	/// </summary>
	public float totalPathLength;

	/// <summary>
	/// The path Update actually follows. Setting it to null makes UpdatePhysics take its coasting
	/// branch.
	/// </summary>
	private Vector3[] accuratePath;
	private Vector3[] _currentPath;
	/// <summary>
	/// Result of SimulateMovement. It starts as the first path point and is replaced by a collision
	/// hit point or a backed-off position.
	/// </summary>
	private Vector3 simulationMoveTarget;
	/// <summary>
	/// While true, UpdatePhysics leaves location.pos alone and makes no PlayerController calls.
	/// Several branches clear it to end a simulation.
	/// </summary>
	private bool simulating;
	/// <summary>
	/// Simulated seconds. Each simulated step adds deltaTime, and ending at top speed adds an
	/// estimate of the remaining distance divided by maxSpeed.
	/// </summary>
	private float simulationTimer;

	/// <summary>
	/// Along with moveLoops, adds up time and frames spent moving live since the last MoveTo.
	/// </summary>
	private float moveTimer;
	private int moveLoops;

	/// <summary>
	/// False until the first UpdatePhysics call, which only pushes the vehicle out of collision
	/// polygons and then returns.
	/// </summary>
	private bool firstUpdateDone;

	public ObjectInfo objectInfo;

	private const float DEFAULT_COLLISION_RADIUS = 0.04f;

	private bool showingHUD;
	private bool showingModel;
	/// <summary>
	/// Holds at most 10 positions, one taken every 2 seconds; it is emptied while the player can
	/// see the vehicle, and radar blips are placed at these points.
	/// </summary>
	private List<Vector3> recentPositions;

	private bool losToPlayer;

	/// <summary>
	/// Used by fromTargetWorld as a distance limit, and by the bounce code in Update as the
	/// smallest allowed value of its slow sine factor.
	/// </summary>
	private const float MOVEMENT_START_SYNC_LIMIT = 0.3f;

	/// <summary>
	/// Fixed time step of about 1/30 second for each SimulateMovement step.
	/// </summary>
	private const float UPDATE_INTERVAL = 0.03333f;

	/// <summary>
	/// Name of the clip that Start loads from "Audio/Sfx/".
	/// </summary>
	private const string MOVE_SOUND = "b25_mitchell_external_idle_loop_03";
	private AudioSource moveSound;

	public Vector3 moveTarget
	{
		get
		{
			return _moveTarget;
		}
		set
		{
			// _moveTarget is stored even when MoveTo ignores the call because the target equals
			// the current position.
			_moveTarget = value;
			MoveTo(_moveTarget);
		}
	}

	public float[] movePath
	{
		get
		{
			return _movePath;
		}
		set
		{
			_movePath = value;
			// Setting null stores null but doesn't stop a move already under way.
			if (value != null)
			{
				// The flat array holds x,y pairs in world coordinates, so an odd trailing value is
				// dropped: [1,2,3,4,5] gives the points (1,2) and (3,4).
				Vector3[] fixedMovePath = new Vector3[movePath.Length >> 1];
				for (int i = 0; i < fixedMovePath.Length; i++)
				{
					fixedMovePath[i] = Location.WorldToUnity(new DVector2(movePath[i << 1], movePath[(i << 1) + 1]));
				}
				MoveTo(fixedMovePath);
			}
		}
	}

	public Vector3[] currentPath
	{
		get
		{
			return _currentPath;
		}
		set
		{
			_currentPath = value;
			// Drive state and waypoint index are reset even when the new path is null.
			physicsState.driveState = DriveState.STEER;
			physicsState.pathIndex = 0;

			if (value != null)
			{
				accuratePath = ConstructAccuratePath(value);
				// Skips up to three leading waypoints the vehicle has already passed. A waypoint
				// counts as passed when the vehicle lies beyond it along the direction of the next
				// segment. The skip is refused, and the loop stops, if the line to the next point
				// collides, either from the current position or from the position the current
				// velocity reaches in 0.7 s. The bound keeps pathIndex + 1 inside the array.
				for (int i = 0; i < Mathf.Min(accuratePath.Length - 1, 3); i++)
				{
					Vector3 currentPoint = accuratePath[physicsState.pathIndex];
					Vector3 nextPoint = accuratePath[physicsState.pathIndex + 1];

					if (Vector3.Dot(nextPoint - currentPoint, currentPoint - transform.position) >= 0)
					{
						break;
					}

					Vector3 anticipatedPos = physicsState.position + physicsState.velocity * 0.7f;
					if (CollisionData.DoesLineCollide(physicsState.position.x, physicsState.position.z, nextPoint.x, nextPoint.z, 65535)
						|| CollisionData.DoesLineCollide(anticipatedPos.x, anticipatedPos.z, nextPoint.x, nextPoint.z, 65535))
					{
						break;
					}
					physicsState.pathIndex++;
				}
			}
		}
	}

	public DVector2 moveTargetWorld
	{
		set
		{
			moveTarget = Location.WorldToUnity(value);
		}
	}

	public DVector2 fromTargetWorld
	{
		set
		{
			// Only a gap of more than 0.3 in the 2D distance snaps both location and transform to
			// the given start; smaller gaps are left for the path correction.
			if (Vector2.Distance(value.ToVector2(), this.location.pos.ToVector2()) > MOVEMENT_START_SYNC_LIMIT)
			{
				GADebug.Log("Movement start position out of sync for '" + name + "'. Correcting.", GADebug.Set.StateSync);

				this.location.pos = value;
				transform.position = Location.WorldToUnity(value);
			}
		}
	}

	void Start()
	{
		// The Location and ObjectInfo components are both required; without either one, this
		// component destroys itself before any state is created.
		if (location == null)
		{
			location = GetComponent<Location>();
			if (location == null)
			{
				GADebug.Error("VehicleController didn't manage to attach itself to Location. Destroying VehicleController.");
				Destroy(this);
				return;
			}
		}

		objectInfo = GetComponent<ObjectInfo>();
		if (objectInfo == null)
		{
			GADebug.Error(name + ": No ObjectInfo component found! Destroying VehicleController.");
			Destroy(this);
			return;
		}

		physicsState = new PhysicsState();
		physicsState.driveState = DriveState.STOPPED;
		physicsState.reverse = false;
		physicsState.position = transform.position;
		physicsState.velocity = Vector3.zero;
		physicsState.forward = transform.forward;
		physicsState.lastMoveDir = Vector3.zero;
		physicsState.pathIndex = 0;
		physicsState.slowingToACurve = false;
		simulating = false;
		simulationTimer = 0.0f;

		moveTimer = 0.0f;
		moveLoops = 0;

		if (playerController == null)
		{
			playerController = GetComponent<PlayerController>();
		}

		SphereCollider sc = GetComponent<SphereCollider>();
		if (sc != null)
		{
			collisionRadius = sc.radius;
		}
		else
		{
			GADebug.Warning("No sphere collider found for " + name + ". Using " + DEFAULT_COLLISION_RADIUS + " as default.");
			collisionRadius = DEFAULT_COLLISION_RADIUS;
		}

		firstUpdateDone = false;

		// Registers with ShootTargets here; OnDestroy removes the registration.
		ShootTargets.AddObject(gameObject);

		// showingHUD starts from the label's real active state, so the change check in ShowHUD
		// compares against what is really shown.
		showingHUD = objectInfo.nameLabel.gameObject.active;
		showingModel = true;
		// Only a player-controlled vehicle starts with its HUD shown; TrackPlayerLOS changes this
		// later.
		if (playerController != null)
		{
			ShowHUD(true);
		}
		else
		{
			ShowHUD(false);
		}

		recentPositions = new List<Vector3>();

		losToPlayer = (playerController != null);

		// Init radar blip functionality
		StartCoroutine(TrackPlayerLOS());
		StartCoroutine(CollectRecentPositions());
		// UpdateRadarBlips uses radarBlips without a null check, so it is only started when blips
		// exist.
		if (radarBlips != null)
		{
			if (radarBlips.isPlaying)
			{
				radarBlips.Stop();
			}
			StartCoroutine(UpdateRadarBlips());
		}

		StartCoroutine(WaitForTeamColor());

		// The AudioSource is added even if the clip fails to load; Update plays and stops it by
		// drive state.
		moveSound = gameObject.AddComponent<AudioSource>();
		AudioClip loadedClip = ResourceSystem.Load("Audio/Sfx/" + MOVE_SOUND) as AudioClip;
		if (loadedClip == null)
		{
			GADebug.Error("Failed to load tank move sound: " + MOVE_SOUND);
		}
		else
		{
			moveSound.clip = loadedClip;
			moveSound.loop = true;
			moveSound.minDistance = 0.5f;
			moveSound.maxDistance = 22.0f;
			moveSound.playOnAwake = false;
		}
	}

	void OnDestroy()
	{
		ShootTargets.RemoveObject(gameObject);
	}

	/// <summary>
	/// Constructs an accurate path via a series of waypoints that are set so that
	/// the vehicle doesn't hit anything as it moves, and it follows the basic idea in
	/// the provided path.
	/// </summary>
	/// <param name="path">A very rough path where the vehicle should move through.</param>
	/// <returns>A series of waypoints that model the rough path above with bigger accuracy.</returns>
	public Vector3[] ConstructAccuratePath(Vector3[] path)
	{
		// Each segment gets floor(d/0.4) − 1 evenly spaced inner points, which puts neighbouring
		// points 0.4 to under 0.8 apart. For d = 1.0 that is one point at 0.5, and for d < 0.8 it
		// is none. The first waypoint is path[0], not the vehicle position.
		List<Vector3> accuratePath = new List<Vector3>();

		for (int i = 0; i < path.Length; i++)
		{
			if (i > 0)
			{
				// Make sure the edges have points that are a few units away from each other.
				// That way the vehicle doesn't hit corners.
				Vector3 start = path[i - 1];
				float dist = Vector3.Distance(start, path[i]);
				int inBetweens = (int)Mathf.Floor(dist / 0.4f - 1);
				for (int j = 0; j < inBetweens; j++)
				{
					accuratePath.Add(start + (path[i] - start).normalized * (j + 1) * (dist / (inBetweens + 1)));
				}
			}
			accuratePath.Add(path[i]);
		}

		// Make sure the path never crosses edges.
		PathFinder.FinalizePath(accuratePath, 0.1f, 5);
		return accuratePath.ToArray();
	}

	public void ConfigureMesh(TankInfo tankInfo)
	{
		string modelName = tankInfo.modelName;
		UnityEngine.Object prefab = ResourceSystem.Load(modelName);
		if (prefab == null)
		{
			GADebug.Error("Failed to configure tank mesh: " + modelName + ". Couldn't load object.");
			return;
		}
		GameObject meshObj = UnityEngine.Object.Instantiate(prefab) as GameObject;
		gameObject.transform.localScale = Vector3.one;

		Vector3 scale = new Vector3(tankInfo.tankScale, tankInfo.tankScale, tankInfo.tankScale);
		meshObj.transform.parent = gameObject.transform;
		meshObj.transform.localPosition = Vector3.zero;
		// The model is parented at the vehicle origin, scaled by tankScale, and the muzzle offsets
		// are scaled to match.
		meshObj.transform.localScale = scale;
		turret.muzzle.transform.localPosition *= tankInfo.tankScale;
		turret.muzzle.transform.localScale = scale;
		turret.muzzleFire.transform.localPosition *= tankInfo.tankScale;
		turret.muzzleFire.transform.localScale = scale;

		Utils.SetTankColors(meshObj, tankInfo.tankColor);

		turret = gameObject.GetComponent<TankTurret>(); 
		bodyMesh = meshObj;
		// Puts the gun under the turret part, and the turret part under turret.turretObject, so
		// rotating the turret object carries both; the gun's resting local position is saved for
		// the turret.
		turretMesh = Utils.FindFromChild(meshObj, "tank_gun_01");
		GameObject turretObj = Utils.FindFromChild(meshObj, "tank_turret_01");
		turretObj.transform.parent = turret.turretObject.transform;
		turretMesh.transform.parent = turretObj.transform;
		turret.turretMesh = turretMesh;
		turret.turretMeshOrigLocalPosition = turretMesh.transform.localPosition;

		SphereCollider sc = GetComponent<SphereCollider>();
		if (sc != null)
		{
			// Multiplies the current radius, so each call scales it again. collisionRadius is
			// copied from this collider only in Start.
			sc.radius *= tankInfo.tankScale;
		}
	}

	public Vector3 GetVelocity()
	{
		return physicsState.velocity;
	}

	public void HealthComponentAdded(Health health)
	{
		// Gives a health bar added later the same visibility as the rest of the HUD.
		if (health.healthBarObject != null)
		{
			health.healthBarObject.SetActiveRecursively(showingHUD);
		}
	}

	public void ShowHUD(bool show)
	{
		// Does nothing when the visibility is unchanged, so TrackPlayerLOS can call it every pass.
		if (show != showingHUD)
		{
			objectInfo.nameLabel.gameObject.active = show;

			Health health = GetComponent<Health>();
			if (health != null && health.healthBarObject != null)
			{
				health.healthBarObject.SetActiveRecursively(show);
			}

			showingHUD = show;
		}
	}

	IEnumerator TrackPlayerLOS()
	{
		// The random wait makes the polling interval vary from one vehicle to the next.
		while (PlayerController.instance == null)
		{
			// Wait until the player controller is initialized
			yield return new WaitForSeconds(0.25f + UnityEngine.Random.value * 0.5f);
		}
		while (true)
		{
			if (PlayerController.instance != null)
			{
				if (PlayerController.instance.playerTank == this)
				{
					// Never become invisible for the player
					losToPlayer = true;
					// On the player's own tank the coroutine ends with visibility fixed on.
					break;
				}

				bool cameraInFarMode = (GameCamera.instance.GetCameraMode() == GameCamera.CameraMode.FAR);
				// 2D line test in the x/z plane from this vehicle to the player, with mask 1. The
				// HUD follows line of sight, and the model also stays visible when the camera is
				// not in far mode and is not switching modes.
				losToPlayer = !CollisionData.DoesLineCollide(transform.position.x, transform.position.z, PlayerController.instance.transform.position.x, PlayerController.instance.transform.position.z, 1);
				ShowHUD(losToPlayer);
				ShowModel(losToPlayer || (!cameraInFarMode && !GameCamera.instance.IsSwitchingCameraMode()));

				// Blips play only in far camera mode while the vehicle is hidden from the player.
				bool showRadarBlips = cameraInFarMode && !losToPlayer;
				if (radarBlips != null && showRadarBlips && !radarBlips.isPlaying)
				{
					radarBlips.Play();
				}
				else if (radarBlips != null && !showRadarBlips && radarBlips.isPlaying)
				{
					radarBlips.Stop();
				}

				if (losToPlayer)
				{
					// No pings if the tank is visible.
					recentPositions.Clear();
					// Clearing the history keeps blips from showing where a visible vehicle used
					// to be.
					if (radarBlips != null)
					{
						radarBlips.transform.position = transform.position;
					}
				}
			}

			yield return new WaitForSeconds(1.25f);
		}
	}

	IEnumerator CollectRecentPositions()
	{
		while (true)
		{
			// With 10 entries taken every 2 seconds, the history covers about the last 20 seconds.
			yield return new WaitForSeconds(2.0f);

			recentPositions.Add(transform.position);
			if (recentPositions.Count > 10)
			{
				recentPositions.RemoveAt(0);
			}
		}
	}

	IEnumerator UpdateRadarBlips()
	{
		while (true)
		{
			if (GameCamera.instance.GetCameraMode() == GameCamera.CameraMode.FAR)
			{
				if (recentPositions.Count > 0)
				{
					// Every 0.5 s in far mode the blip jumps to a random recent position;
					// Random.Range with ints excludes the upper bound.
					radarBlips.transform.position = recentPositions[UnityEngine.Random.Range(0, recentPositions.Count)];
				}
			}
			else
			{
				radarBlips.Stop();
			}
			yield return new WaitForSeconds(0.5f);
		}
	}

	IEnumerator WaitForTeamColor()
	{
		while (PlayerController.instance == null)
		{
			yield return new WaitForSeconds(0.25f);
		}

		// Needs the player's playerTank to be set once the instance exists.
		Color activeColor = ((PlayerController.instance.playerTank.objectInfo.team == objectInfo.team) ? 
			Constants.teamColor : Constants.enemyColor);

		if (radarBlips != null)
		{
			radarBlips.startColor = activeColor;
		}
		if (tankMarker != null)
		{
			MeshRenderer markRenderer = tankMarker.GetComponent<MeshRenderer>();
			if (markRenderer != null)
			{
				markRenderer.material.color = activeColor;
			}
		}
	}

	private void ShowModel(bool show)
	{
		if (show != showingModel)
		{
			MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
			foreach (MeshRenderer renderer in renderers)
			{
				// Keep muzzle fire rendered at all times.
				if (renderer.gameObject != turret.muzzleFire) 
				{
					// Every child MeshRenderer except the muzzle fire object is switched.
					renderer.enabled = show;
				}
			}

			// Hiding turns dust off, but showing does not turn it back on.
			if (!show && dust != null)
			{
				dust.enableEmission = false;
			}

			showingModel = show;
		}
	}

	public void StopMovement()
	{
		// currentPath keeps its value; only the followed path is cleared, so UpdatePhysics coasts
		// to a halt.
		accuratePath = null;
		physicsState.driveState = DriveState.STOPPED;
		if (dust != null)
		{
			dust.enableEmission = false;
		}
	}

	public List<Vector3> GetRecentPositions()
	{
		return recentPositions;
	}

	void Update()
	{
		// Reloading from transform.position every frame keeps in step with anything else that
		// moved the transform, since UpdatePhysics changes location.pos.
		physicsState.position = transform.position;
		UpdatePhysics(physicsState, accuratePath, Time.deltaTime);
		transform.forward = physicsState.forward;

		if (PlatformOptions.instance.GetSoundsOn())
		{
			if (physicsState.driveState != DriveState.STOPPED && !moveSound.isPlaying)
			{
				moveSound.Play();
			}
			else if (physicsState.driveState == DriveState.STOPPED && moveSound.isPlaying)
			{
				moveSound.Stop();
			}

			if (moveSound.isPlaying)
			{
				// Volume is speed/maxSpeed + 0.5 and pitch is speed/maxSpeed + 0.2, both capped at
				// 1. With maxSpeed 1 and speed 0.25, volume is 0.75 and pitch 0.45.
				moveSound.volume = Mathf.Min(physicsState.velocity.magnitude / maxSpeed + 0.5f, 1.0f);
				moveSound.pitch = Mathf.Min(physicsState.velocity.magnitude / maxSpeed + 0.2f, 1.0f);
			}
		}
		else
		{
			if (moveSound.isPlaying)
			{
				moveSound.Stop();
			}
		}

		if (physicsState.velocity.magnitude > 0.0f)
		{
			// First bounce the tank up and down.
			Vector3 rot = transform.localEulerAngles;
			// transform.forward has just been reassigned, so this tilt starts from the plain
			// heading each frame instead of building up. Each axis is a fast sine scaled by a slow
			// sin² factor raised to at least 0.3. The tilt is capped at 0.6 on z and 0.4 on x,
			// reached at speeds 0.3 and 0.2.
			float frequency = Mathf.Sin(Time.realtimeSinceStartup * 0.17567f);
			frequency *= frequency;
			if (Mathf.Abs(frequency) < MOVEMENT_START_SYNC_LIMIT)
			{
				frequency = frequency / Mathf.Abs(frequency) * MOVEMENT_START_SYNC_LIMIT;
			}
			float sinus = Mathf.Sin(Time.realtimeSinceStartup * 13.427f);
			rot.z += frequency * sinus * Mathf.Min(physicsState.velocity.magnitude * 2.0f, 0.6f);

			frequency = Mathf.Sin(Time.realtimeSinceStartup * 0.2321f);
			frequency *= frequency;
			if (Mathf.Abs(frequency) < MOVEMENT_START_SYNC_LIMIT)
			{
				frequency = frequency / Mathf.Abs(frequency) * MOVEMENT_START_SYNC_LIMIT;
			}
			sinus = Mathf.Sin(Time.realtimeSinceStartup * 11.03423f);
			rot.x += frequency * sinus * Mathf.Min(physicsState.velocity.magnitude * 2.0f, 0.4f);

			transform.localEulerAngles = rot;
		}

		if (tankMarker != null && GameCamera.instance != null)
		{
			// The marker is hidden in CLOSE camera mode and shown in every other mode.
			if (GameCamera.instance.GetCameraMode() == GameCamera.CameraMode.CLOSE)
			{
				if (tankMarker.active)
				{
					tankMarker.active = false;
				}
			}
			else
			{
				if (!tankMarker.active)
				{
					tankMarker.active = true;
				}
			}
		}
	}

	void UpdatePhysics(PhysicsState state, Vector3[] path, float deltaTime)
	{
		// The first call moves the position to the point the polygon test reports, then 2
		// collision radii further in the same direction. It repeats while still inside a polygon,
		// gives up after 100 moves, and returns without driving this frame.
		if (!firstUpdateDone)
		{
			// Figure out where we are placed on the map and correct 
			// if we're placed there to escape a polygon collision.
			float placeX = 0.0f;
			float placeY = 0.0f;
			int loopLimit = 0;
			while (CollisionData.IsPointInAPolygon(state.position.x, state.position.z, ref placeX, ref placeY, 1))
			{
				Vector3 newPos = new Vector3(placeX, state.position.y, placeY);
				Vector3 diff = newPos - state.position;
				Vector3 translate = diff + diff.normalized * collisionRadius * 2.0f;// Make sure it gets out.
				state.position += translate;
				location.pos += new DVector2(translate.x, translate.z);
				loopLimit++;
				if (loopLimit > 100)
				{
					GADebug.Error("Cannot move " + name + " out of polygon collision. Too many loops.");
					break;
				}
			}
			firstUpdateDone = true;
			return;
		}

		// With no path, the vehicle brakes at twice its acceleration and keeps drifting until it
		// stops.
		if (path == null || path.Length == 0)
		{
			SlowDown(state, deltaTime);
			Vector3 move = state.velocity * deltaTime;
			location.pos += new DVector2(move.x, move.z);
			return;
		}

		// Movement update loop starts here.
		Vector3 target = path[state.pathIndex];
		// dif is the unit direction to the current waypoint; standing right on the waypoint leaves
		// it zero, so the heading is used instead.
		Vector3 dif = target - state.position;
		float distToTarget = dif.magnitude;
		dif.Normalize();
		if (dif.sqrMagnitude == 0.0f)
		{
			dif = state.forward;
		}

		remainingPathLength = Vector3.Distance(state.position, path[state.pathIndex]);
		for (int i = state.pathIndex; i < path.Length - 1; i++)
		{
			remainingPathLength += Vector3.Distance(path[i], path[i + 1]);
		}

		// Corrects only remote vehicles in live updates. The received ppos, moved forward by
		// pposAge at maxSpeed, is compared with the distance already covered. Example: total 10,
		// ppos 0.5, age 500 ms, maxSpeed 2 gives 6; with 5 covered, 6 > 5.1, so the vehicle jumps
		// to 6 along the path. Being ahead is never corrected, and a target past the end finds no
		// segment.
		if (!simulating && playerController == null && ppos * totalPathLength + pposAge / 1000.0f * maxSpeed >
			totalPathLength - remainingPathLength + 0.1f)
		{
			// Apply state sync correction based on the received ppos value.
			GADebug.Log("Path pos correction. ppos=" + ppos + " pposAge=" + pposAge, GADebug.Set.StateSync);
			
			float targetPathPos = ppos * totalPathLength + pposAge/1000.0f * maxSpeed;
			float curPos = 0.0f;
			for (int i = 0; i < path.Length - 1; i++)
			{
				float diff = Vector3.Distance(path[i], path[i + 1]);
				if (curPos + diff < targetPathPos)
				{
					curPos += diff;
				}
				else
				{
					Vector3 n = (path[i + 1] - path[i]).normalized;
					state.position = path[i] + n * (targetPathPos - curPos);
					state.forward = state.reverse ? -n : n;
					state.velocity = n * state.velocity.magnitude;
					state.driveState = DriveState.STEER;
					state.pathIndex = i + 1;
					target = path[state.pathIndex];

					location.pos = Location.UnityToWorld(state.position);
					break;
				}
			}
		}

		// Stopping starts when the rest of the path is within half a second of travel and the
		// vehicle is not moving away from the waypoint: at speed 2, within 1.0.
		if (state.driveState != DriveState.STOPPING &&
			state.driveState != DriveState.STOPPED &&
			Vector3.Dot(state.velocity, dif) >= 0.0f &&
			remainingPathLength <= state.velocity.magnitude * 0.5f)
		{
			state.driveState = DriveState.STOPPING;
			if (!simulating && playerController != null)
			{
				playerController.DisableMoveTargetIndicator();
			}
		}

		switch (state.driveState)
		{
			case DriveState.STOPPED:
				// Do nothing.
				break;

			case DriveState.STEER:
				// dir is the direction of travel, which is the heading flipped when reversing.
				Vector3 dir = state.reverse ? -state.forward : state.forward;
				float dDif = Vector3.Dot(dir, dif);
				float dirDif = Vector3.Dot(state.velocity, dir);
				bool forwardNow = false;
				// The vehicle turns while driving when the waypoint is ahead and it is already
				// moving that way, or whenever it cannot turn in place.
				if ((dDif > 0.0f && dirDif > 0.0f) || !canTurnInPlace)
				{
					// Turn more if moving very slowly.
					float speed = state.velocity.magnitude;
					// Speed rises toward minDriveSpeedWhenTurning and falls toward it from above
					// at half the acceleration. A vehicle that cannot turn in place doesn't turn
					// until it has reached that speed.
					if (speed < minDriveSpeedWhenTurning)
					{
						speed += acceleration * deltaTime;
					}

					if (speed >= minDriveSpeedWhenTurning || canTurnInPlace)
					{
						// Slow down while turning.
						if (speed > minDriveSpeedWhenTurning)
						{
							speed = Mathf.Max(minDriveSpeedWhenTurning, speed - (acceleration / 2.0f) * deltaTime);
						}

						// The cross product gives the perpendicular, flipped by mul to the
						// target's side. Slerp toward it with t = turnSpeed/90·dt turns 90·t, so
						// turnSpeed works as degrees per second.
						Vector3 right = Vector3.Cross(dir, Vector3.up);
						float mul = 1.0f;
						if (Vector3.Dot(right, dif) < 0.0f)
						{
							mul = -1.0f;
						}

						dir = Vector3.Slerp(dir, right * mul, turnSpeed / 90.0f * deltaTime);

						if (!state.reverse)
						{
							state.forward = dir;
						}
						else
						{
							state.forward = -dir;
						}
						forwardNow = true;
					}

					state.velocity = dir * speed;
				}
				else if (state.velocity.magnitude == 0.0f)
				{
					// Can turn in place and is not moving, so just steer.
					Vector3 right = Vector3.Cross(dir, Vector3.up);
					// Stopped and able to turn in place: it rotates without moving.
					float mul = 1.0f;
					if (Vector3.Dot(right, dif) < 0.0f)
					{
						mul = -1.0f;
					}

					dir = Vector3.Slerp(dir, right * mul, turnSpeed / 90.0f * deltaTime);

					if (!state.reverse)
					{
						state.forward = dir;
					}
					else
					{
						state.forward = -dir;
					}
					forwardNow = true;
				}
				else
				{
					// Can turn in place but is moving with the target behind or across: it brakes
					// first.
					SlowDown (state, deltaTime);
				}

				// When a turn makes the heading line up worse than before, it has swung past the
				// target, so the heading is snapped onto the target and the state becomes
				// DRIVE_STRAIGHT; this is how STEER normally ends.
				if (forwardNow && Vector3.Dot(dir, dif) < dDif)
				{
					// We've steered over the target. Set the vehicle straight at once.
					if (!state.reverse)
					{
						state.forward = dif;
					}
					else
					{
						state.forward = -dif;
					}
					state.velocity = dif * state.velocity.magnitude;
					state.driveState = DriveState.DRIVE_STRAIGHT;
				}
				break;

			case DriveState.DRIVE_STRAIGHT:
				// Velocity is aimed at the current waypoint every frame. While slowingToACurve is
				// set, speed is held so the curve braking is not undone.
				float topSpeed = state.reverse ? maxSpeed * 0.6f : maxSpeed; // Reverse 60% of the possible speed.
				float dirSpeed;
				if (!state.slowingToACurve)
				{
					dirSpeed = Mathf.Min(state.velocity.magnitude + acceleration * deltaTime, topSpeed);
				}
				else
				{
					dirSpeed = state.velocity.magnitude;
				}
				state.velocity = dif * dirSpeed;
				// The speed was clamped with Min, so an exact match means top speed. A simulation
				// ends there. A collision on the line to the waypoint becomes the result; the
				// remaining distance at maxSpeed is added to the timer.
				if (simulating && dirSpeed == topSpeed)
				{
					// Calculate re-aiming dynamically.
					float x = 0.0f;
					float y = 0.0f;
					if (CollisionData.DoesLineCollide(state.position.x, state.position.z, target.x, target.z, ref x, ref y, 65535))
					{
						simulationMoveTarget = new Vector3(x, 0.0f, y);
					}
						
					simulationTimer += Vector3.Distance(state.position, simulationMoveTarget) / maxSpeed;
					simulating = false;
				}
				break;

			case DriveState.STOPPING:
				float newVel = state.velocity.magnitude;
				// Speed is capped at 4 × remaining distance (0.1 left allows 0.4), and below 0.003
				// it becomes 0.
				newVel = Mathf.Min(newVel, remainingPathLength * 4.0f);
				if (newVel < 0.003f)
				{
					newVel = 0.0f;
				}
				state.velocity = state.velocity.normalized * newVel;

				// Go to steering if we're misaimed
				float anticip = Vector3.Dot(state.reverse ? -state.forward : state.forward, dif);
				// With more than 0.05 left and the heading off by more than about 11° (dot below
				// 0.98), the vehicle goes back to STEER.
				if (remainingPathLength > 0.05f && anticip < 0.98f)
				{
					state.driveState = DriveState.STEER;
				}

				// Go to stopped state if we've reached our target and our velocity is close to zero.
				if (state.velocity.magnitude == 0.0f &&
					Vector3.Distance(state.position, target) < 0.05f)
				{
					// Stopped with zero speed within 0.05 of the waypoint. Only a live
					// player-controlled vehicle gets DestinationReached, and a running simulation
					// ends here too.
					if (!simulating && playerController != null)
					{
						playerController.DestinationReached();
					}
					state.driveState = DriveState.STOPPED;
					if (!simulating)
					{
						if (dust != null)
						{
							dust.enableEmission = false;
						}
					}
					simulating = false;
				}
				break;
		}
		// Draws a cross at each waypoint, red for the current one, in the editor's Scene view;
		// this also runs during simulation.
		for (int i = 0; i < path.Length; i++)
		{
			Color color = Color.green;
			if (i == state.pathIndex)
			{
				color = Color.red;
			}
			Debug.DrawLine(path[i] + Vector3.left * 0.2f, path[i] + Vector3.right * 0.2f, color);
			Debug.DrawLine(path[i] + Vector3.forward * 0.2f, path[i] + Vector3.back * 0.2f, color);
		}
		if (distToTarget < state.velocity.magnitude * 0.5f && state.pathIndex < path.Length - 1)
		{
			// If coming up to a sharp turn in the path, slow down smoothly.
			Vector3 nextTarget = (path[state.pathIndex + 1] - target).normalized;
			float c = Vector3.Dot(dif, nextTarget);
			float slowingness = (1.0f - Mathf.Max(0.0f, c)) * (1.0f - distToTarget / state.velocity.magnitude);
			state.slowingToACurve = slowingness > 0.0f;
			SlowDown(state, deltaTime, slowingness, 0.05f);
		}
		else
		{
			state.slowingToACurve = false;
		}

		currentSpeed = state.velocity.magnitude;
		Vector3 oldPos = state.position;
		Vector3 vel = state.velocity * deltaTime;
		// Only the horizontal part of the velocity is applied, so y never changes here.
		state.position += new Vector3(vel.x, 0.0f, vel.z);
		// The waypoint counts as passed once it no longer lies ahead of the new position pushed
		// 0.02 further along dif; the last waypoint is never passed.
		if (state.pathIndex < path.Length - 1 && Vector3.Dot(target - oldPos, target - (state.position + dif * 0.02f)) <= 0.0f)
		{
			state.pathIndex++;
			state.driveState = DriveState.STEER;
		}

		// Check for line collisions due to rounding error.
		Vector3 from = oldPos;
		Vector3 to = state.position + state.velocity.normalized * collisionRadius;
		if (simulating && CollisionData.DoesLineCollide(from.x, from.z, to.x, to.z, 65535))
		{
			state.velocity = Vector3.zero;
			Vector3 backMove = state.lastMoveDir * -1.0f;
			float backOffSpeed = collisionRadius * 4.5f;
			Vector3 curMove = backMove * backOffSpeed * deltaTime;
			state.position = oldPos + curMove;
			simulationMoveTarget = state.position;
			simulating = false;
		}
		else if (!simulating)
		{
			// Only move the actual unit when not simulating path.
			location.pos += new DVector2(vel.x, vel.z);

			// The counters grow only for live movement in a moving state; MoveTo resets them.
			if (state.driveState != DriveState.STOPPED)
			{
				moveTimer += deltaTime;
				moveLoops++;
			}
		}
		if (state.velocity.magnitude > 0.0f)
		{
			// lastMoveDir keeps the last nonzero direction, so backing off still works after
			// stopping.
			state.lastMoveDir = state.velocity.normalized;
		}
		if (simulating)
		{
			simulationTimer += deltaTime;
		}
	}

	void SlowDown(PhysicsState state, float deltaTime)
	{
		// Brakes at twice the acceleration and clamps at zero; a zero vector stays zero once
		// normalized.
		state.velocity = state.velocity.normalized * Mathf.Max(0.0f,
			state.velocity.magnitude - acceleration * 2.0f * deltaTime);
	}

	void SlowDown(PhysicsState state, float deltaTime, float amount, float minSpeed)
	{
		state.velocity = state.velocity.normalized * Mathf.Max(minSpeed,
			state.velocity.magnitude - amount * deltaTime);
	}

	public float CalculatePathLength(Vector3[] path)
	{
		float length = 0.0f;
		// Sum of segment lengths; one point or none gives 0.
		for (int i = 0; i < path.Length - 1; i++)
		{
			length += Vector3.Distance(path[i], path[i + 1]);
		}
		return length;
	}

	private void MoveTo(Vector3 target)
	{
		// Vector3 == in Unity matches within a tiny distance, so a near-identical target is
		// ignored.
		if (target == physicsState.position)
		{
			return;
		}
		Vector3[] path = new Vector3[1];
		path[0] = target;
		MoveTo(path);
	}

	public void MoveTo(Vector3[] path)
	{
		// The setter builds accuratePath and picks the first waypoint, so the length and reverse
		// test must come after it. Reverse is chosen only for moves shorter than 0.4 in total
		// whose first waypoint is behind the heading.
		currentPath = path;
		totalPathLength = CalculatePathLength(accuratePath);
		remainingPathLength = totalPathLength;
		physicsState.reverse = (totalPathLength < 0.4f && Vector3.Dot(transform.forward, 
			accuratePath[physicsState.pathIndex] - transform.position) < 0.0f);
		if (playerController != null)
		{
			playerController.UnlockMoveTarget();
			playerController.EnableLocationErrorCorrect(true);
		}
		moveTimer = 0.0f;
		moveLoops = 0;
	}

	public Vector3 SimulateMovement(Vector3 target)
	{
		Vector3[] path = new Vector3[1];
		path[0] = target;
		return SimulateMovement(path);
	}

	public Vector3 SimulateMovement(Vector3[] path)
	{
		// The result defaults to the first point if nothing ends the run early.
		simulationMoveTarget = path[0];

		simulating = true;
		simulationTimer = 0.0f;

		// A copy of the live state, starting over in STEER at waypoint 0, so the real vehicle is
		// not moved. The raw path is used without adding extra waypoints.
		PhysicsState simState = new PhysicsState();
		simState.driveState = DriveState.STEER;
		simState.reverse = physicsState.reverse;
		simState.forward = physicsState.forward;
		simState.position = physicsState.position;
		simState.velocity = physicsState.velocity;
		simState.lastMoveDir = physicsState.lastMoveDir;
		simState.pathIndex = 0;
		simState.slowingToACurve = physicsState.slowingToACurve;

		int loop = 0;
		do
		{
			UpdatePhysics(simState, path, UPDATE_INTERVAL);
			if (simulating)
			{
				// Calculate estimated path duration only if not ended.
				loop++;
			}
			// 20000 steps of 1/30 s is about 667 simulated seconds; only steps taken while the run
			// was still going are counted.
			if (loop > 20000)
			{
				GADebug.Warning("Movement simulation exceeded 20000 loops. Stopping simulation.");
				simulating = false;
			}
		} while (simulating);

		if (playerController != null)
		{
			playerController.UnlockMoveTarget();
		}

		return simulationMoveTarget;
	}

	public bool HasLineOfSight(Vector3 pos)
	{
		// The same mask-1 2D line test that TrackPlayerLOS uses.
		return !CollisionData.DoesLineCollide(transform.position.x, transform.position.z, pos.x, pos.z, 1);
	}

	public bool NotInsideABuilding()
	{
		// Becomes true only after the first UpdatePhysics call has done the polygon push-out.
		return firstUpdateDone;
	}

	public float GetSimulationTimer()
	{
		return simulationTimer;
	}
}
