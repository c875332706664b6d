using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Ionic.Zip;
using System.IO;

/// <summary>
/// Drives the local player's tank: tap-to-move via PathFinder, path line and move marker, and move
/// or position-correction messages to the server.
/// </summary>
public class PlayerController : MonoBehaviour {
	public	Camera					cam;
	public	VehicleController		playerTank;
	public	TankTurret				playerTurret;
	public	GameObject				moveTargetIndicator;
	private	bool					moveTargetLocked;
	/// <summary>
	/// Static so the scale is captured once across scene reloads, before any camera-based scaling
	/// alters localScale.
	/// </summary>
	private	static Vector3?			moveTargetIndicatorOriginalScale;

	public	static PlayerController	instance;

	public	float					locationErrorCorrectionInterval = 5;
	public	float					moveTargetFadeoutTime = 0.5f;
	private	bool					initialMoveSent;
	private	Dictionary<object, object> errorCorrectionData = new Dictionary<object, object>();
	public	bool					drawPathLine = true;
	private	VectorLine				pathLine;
	public	float					maxTargetSelectionDistance = 6.0f;
	private	Material				pathMaterial;
	private	bool					waitingForPathFinder;
	public	bool					alive = true;
	private static float			OFF_MAP_TAP_MOVE_DISTANCE = 20.0f;
	private static float			PATHLINE_CLOSE_CAMERA_WIDTH = 0.004f;
	private static float			PATHLINE_FAR_CAMERA_WIDTH = 0.02f;
	private static float			MOVETARGET_FAR_CAMERA_MULTIPLIER = 3.0f;

	public	bool					clearMoveTarget {
		set {
			if(value) {
				moveTargetLocked = false;
				if(moveTargetIndicator != null) {
					moveTargetIndicator.renderer.enabled = false;
				}
				ClearPathLine();
			}
		}
	}

	void Awake() {
		if(cam == null) {
			cam = GameController.instance.mainCamera;
		}

		// Get MoveTarget object if we don't have this through editor
		if(moveTargetIndicator == null) {
			moveTargetIndicator = GameObject.Find("MoveTarget");
		}
			
		// Store original scale for move target indicator
		if(moveTargetIndicatorOriginalScale == null && moveTargetIndicator != null) {
			// Read before Update rescales the marker; Update later dereferences .Value, so
			// this must be set whenever the marker exists.
			moveTargetIndicatorOriginalScale = moveTargetIndicator.transform.localScale;
		}

		// Get reference for VehicleController
		if(playerTank == null) {
			playerTank = GetComponent<VehicleController>();
			if(playerTank == null) {
				GADebug.Error("PlayerController requires VehicleController!");
			}
		}

		// Get reference for TankTurret
		if(playerTurret == null) {
			playerTurret = GetComponent<TankTurret>();
			if(playerTurret == null) {
				GADebug.Error("PlayerController requires TankTurret!");
			}
		}

		if(moveTargetIndicator != null) {
			moveTargetIndicator.renderer.enabled = false;
		}

		// The newest controller always replaces instance even after the error is logged.
		if(instance != null) {
			// We accept only one instance. If there ever are multiple PlayerControllers,
			// we should change way to access the PlayerController.
			GADebug.Error("Multiple PlayerController components");
		}

		instance = this;

		initialMoveSent = false;

		pathMaterial = GameObject.Instantiate(ResourceSystem.Load("Materials/Path Material")) as Material;

		waitingForPathFinder = false;

		// Start sending turret direction updates
		gameObject.AddComponent<TurretDirectionNotifier>();
	}

	// Use this for initialization
	void Start () {
		VehicleController vehicle = GetComponent<VehicleController>();
		if(vehicle != null) {
			// Set desginator as vehicle controller
			vehicle.playerController = this;

			vehicle.ShowHUD(true);

			// Disable radar blips
			if(vehicle.radarBlips != null) {
				vehicle.radarBlips.gameObject.active = false;
			}
			if(vehicle.tankMarker != null) {
				vehicle.tankMarker.active = false;
			}
		}

		// Attach ash effect to the player
		Object ashPrefab = ResourceSystem.Load("Prefabs/Effects/Ash");
		if(ashPrefab != null) {
			GameObject ashEffect = GameObject.Instantiate(ashPrefab) as GameObject;
			ashEffect.transform.parent = gameObject.transform;
		}

		// Switch to camera aiming
		GetComponent<TankTurret>().UseCameraAiming(true);
	}

	void OnDestroy() {
		if(TargetSelection.instance != null) {
			TargetSelection.instance.SetVisible(false);
		}

		instance = null;
	}

	// Update is called once per frame
	void Update () {
		Vector2 tapPosition;
		// Taps are ignored while a path request is pending, so only one request is in flight at a
		// time.
		if(!waitingForPathFinder && Pointer.Tapped(out tapPosition)) {
			// Select a target and move to that point
			int collisionMask = 1 << LayerMask.NameToLayer("Map Inaccurate Collider");
			collisionMask |= 1 << LayerMask.NameToLayer("Targets");

			// The raycast and the off-map fallback below use render-space coordinates.
			Vector3 direction = cam.ScreenPointToRay(Pointer.ConvertToRenderSpace(tapPosition)).direction;
		
			RaycastHit hit = new RaycastHit();
			bool targetHit = Physics.Raycast(cam.transform.position, direction, out hit, Mathf.Infinity, collisionMask);

			if(!moveTargetLocked) {
				// Selected to move
				Vector3 destination;
				if(targetHit && hit.collider.gameObject.layer == LayerMask.NameToLayer("Map Inaccurate Collider")) {
					// We clicked somewhere from the map
					destination = hit.point;
				}
				else {
					// We clicked somewhere outside the map. In this case, decide a destination rather
					// far away in the direction that the player selected
					direction = cam.ScreenPointToRay(Pointer.ConvertToRenderSpace(tapPosition)).direction;
					direction.y = 0.0f;
					direction.Normalize();
					// Off-map taps drive 20 units along the flattened view direction, e.g. facing
					// +X from (0,0,0) gives (20,0,0).
					destination = transform.position + direction * OFF_MAP_TAP_MOVE_DISTANCE;
				}

				// Check that the destination is in a valid polygon, if not, make sure that the
				// movement to selected destination doesn't cut any polygon boundaries. If cutting,
				// use that cut point as a destination
				if(CollisionData.IsPointInAPolygon(destination.x, destination.z)) {
					float hitPointX = 0;
					float hitPointZ = 0;
					// The line runs from destination back to the tank, so the hit is the boundary
					// crossing nearest the destination.
					if(CollisionData.DoesLineCollide(destination.x, destination.z, transform.position.x, transform.position.z, ref hitPointX, ref hitPointZ) == true) {

						//3D point of the move destination point
						Vector3 hitPoint = new Vector3(hitPointX, 0, hitPointZ);

						// Direction towards the actual tank movement (tank movement starts tank center
						// + tank radius from start point to the destination)
						Vector3 dir = (transform.position - destination).normalized;

						// Set the destination
						destination = hitPoint + dir * 0.1f;
					}
				}

				waitingForPathFinder = true;
				PathFinder.FindPath(transform.position, destination, PathFindComplete);
			}
		}

		// Send initial move path in case we didn't click anywhere before moving
		if(!initialMoveSent) {
			// Don't send it when we are inside something because it would happen too early
			if(playerTank.NotInsideABuilding()) {
				// Rotate the camera so that it's behind the player tank
				float angle = 360 - (playerTank.initialForward + 270) % 360;
				if(GameCamera.instance != null) {
					Vector3 newDir = GameCamera.instance.cameraCenter.position - GameCamera.instance.transform.position;
					newDir.y = 0;
					// Angle of the camera-to-centre direction from +X in degrees (57.29578 =
					// 180/pi); Acos only gives 0..180, so negative z is mirrored below.
					float cameraAngle = Mathf.Acos(Vector3.Dot(new Vector3(1,0,0), newDir.normalized)) * 57.29578f;
					if(newDir.z < 0) {
						cameraAngle = 360 - cameraAngle;
					}
					GameCamera.instance.transform.RotateAround(GameCamera.instance.cameraCenter.position, Vector3.up, -(angle - cameraAngle));
				}

				Dictionary<object, object> data = new Dictionary<object, object>();
				
				data["fromX"] = playerTank.location.x;
				data["fromY"] = playerTank.location.y;
				// The initial move is a single-point path at the current location, which announces
				// position without moving.
				double[][] destList = new double[1][];
				destList[0] = playerTank.location.pos.ToDoubleArray();

				data["path"] = destList;

				FeralEvent msg = new FeralEvent("move", "cast", data);
				Talker.instance.SendMsg(msg);

				initialMoveSent = true;
			}
		}

		if(moveTargetIndicator != null) {
			Vector3 originalScale = moveTargetIndicatorOriginalScale.Value;

			if(GameCamera.instance.IsSwitchingCameraMode()) {
				if(GameCamera.instance.GetCameraMode() == GameCamera.CameraMode.CLOSE) {
					// Mid-switch the scale blends between 1x and 3x by phase; entering CLOSE
					// starts at 3x and shrinks to 1x.
					moveTargetIndicator.transform.localScale = originalScale + originalScale * (1 - GameCamera.instance.GetCameraModeSwitchPhase()) * (MOVETARGET_FAR_CAMERA_MULTIPLIER - 1);
				}
				else {
					moveTargetIndicator.transform.localScale = originalScale + originalScale * GameCamera.instance.GetCameraModeSwitchPhase() * (MOVETARGET_FAR_CAMERA_MULTIPLIER - 1);
				}
			}
			else {
				// Camera is not switching: set normal original scale
				if(GameCamera.instance.GetCameraMode() == GameCamera.CameraMode.CLOSE) {
					moveTargetIndicator.transform.localScale = originalScale;
				}
				else {
					moveTargetIndicator.transform.localScale = originalScale * MOVETARGET_FAR_CAMERA_MULTIPLIER;
				}
			}
		}

		if(pathLine != null) {
			if(GameCamera.instance.IsSwitchingCameraMode()) {
				float phase = GameCamera.instance.GetCameraModeSwitchPhase();
				if(GameCamera.instance.GetCameraMode() == GameCamera.CameraMode.CLOSE) {
					pathLine.lineWidth = PATHLINE_FAR_CAMERA_WIDTH - (PATHLINE_FAR_CAMERA_WIDTH - PATHLINE_CLOSE_CAMERA_WIDTH) * phase;
				}
				else {
					pathLine.lineWidth = PATHLINE_CLOSE_CAMERA_WIDTH + (PATHLINE_FAR_CAMERA_WIDTH - PATHLINE_CLOSE_CAMERA_WIDTH) * phase;
				}

				Vector.DrawLine3D(pathLine);
			}
			else {
				// When not switching, redraw only if the width actually changed, to avoid
				// rebuilding the line every frame.
				if(GameCamera.instance.GetCameraMode() == GameCamera.CameraMode.CLOSE && pathLine.lineWidth != PATHLINE_CLOSE_CAMERA_WIDTH) {
					pathLine.lineWidth = PATHLINE_CLOSE_CAMERA_WIDTH;
					Vector.DrawLine3D(pathLine);
				}
				else if(GameCamera.instance.GetCameraMode() == GameCamera.CameraMode.FAR && pathLine.lineWidth != PATHLINE_FAR_CAMERA_WIDTH) {
					pathLine.lineWidth = PATHLINE_FAR_CAMERA_WIDTH;
					Vector.DrawLine3D(pathLine);
				}
			}
		}
	}

	public void ClearPathLine() {
		if(pathLine != null) {
			Vector.DestroyLine(ref pathLine);
			pathLine = null;
		}
	}

	/// <summary>
	/// A null path means failure; an empty path still clears the waiting flag but sends nothing.
	/// </summary>
	public void PathFindComplete(Vector3[] path) {
		if(path == null) {
			// Path finding failed
			waitingForPathFinder = false;
			return;
		}
		
		if(path.Length > 0 && moveTargetIndicator != null) {
			// Delete path flag before. This also clears the actual path itself.
			if(pathLine != null) {
				Vector.DestroyLine(ref pathLine);
				pathLine = null;
			}

			if(drawPathLine) {
				// Get accurate path and draw PathLine
				Vector3[] tmpPath = playerTank.ConstructAccuratePath(path);

				VectorLine.createObject = true;

				// The drawn line starts at the tank's current position, then follows the accurate
				// path points.
				Vector3[] detailed = new Vector3[tmpPath.Length + 1];
				detailed[0] = transform.position;

				for(int i = 0; i < tmpPath.Length; i++) {
					detailed[i + 1] = tmpPath[i];
				}

				pathLine = new VectorLine("path", detailed, new Color(0.83f, 0.86f, 1.0f), pathMaterial, PATHLINE_CLOSE_CAMERA_WIDTH, LineType.Continuous, Joins.None);
				pathLine.vectorObject.transform.parent = GameObject.Find("World").GetComponent<Transform>();
				Vector.SetTextureScale(pathLine, 6.0f);
				Vector.DrawLine3D(pathLine);
				
				// Use more accurate path here. The last point in the accurate path is the actual end point
				// Position move target on the end point
				moveTargetIndicator.transform.position = tmpPath[tmpPath.Length-1];
				moveTargetIndicator.renderer.enabled = true;
				moveTargetIndicator.renderer.material.color = new Color(1.0f, 0.3f, 0.3f, 1.0f);
				moveTargetLocked = true;
				// Cancels a running fade so it cannot hide the marker just placed.
				StopCoroutine("MoveTargetFadeOut");
			}
			else {
				moveTargetIndicator.renderer.enabled = false;
			}
			
			// Send steering data to logic server
			Dictionary<object, object> moveEvent = new Dictionary<object, object>();
			
			double[][] destList = new double[path.Length][];

			for(int i = 0; i < destList.Length; i++) {
				// The server gets the raw path in world coordinates, not the accurate path that is
				// drawn.
				destList[i] = Location.UnityToWorld(path[i]).ToDoubleArray();
			}
		
			moveEvent["path"] = destList;
			moveEvent["fromX"] = playerTank.location.x;
			
			moveEvent["fromY"] = playerTank.location.y;
		
			// Stops periodic corrections before the new move is sent; something else must turn
			// them back on.
			EnableLocationErrorCorrect(false);	// Disable before the next update is send

			FeralEvent msg = new FeralEvent("move", "cast", moveEvent);
			Talker.instance.SendMsg( msg );
		}

		// Path finding finished
		waitingForPathFinder = false;
	}

	public void EnableLocationErrorCorrect(bool enable) {
		if(enable) {
			StartCoroutine("LocationErrorCorrect");
		}
		else {
			StopCoroutine("LocationErrorCorrect");
		}
	}

	/// <summary>
	/// Sends a position correction every locationErrorCorrectionInterval seconds until stopped by
	/// name.
	/// </summary>
	public IEnumerator LocationErrorCorrect() {
		while(true) {
			yield return new WaitForSeconds(locationErrorCorrectionInterval);

			SendLocationErrorCorrect();
		}
	}

	private void SendLocationErrorCorrect() {
		// Also guards the division below against a zero total length.
		if(playerTank.totalPathLength == 0) {
			// We are arrived at destination, no need to send error correct info anymore
			return;
		}

		errorCorrectionData.Clear();

		errorCorrectionData["locX"] = playerTank.location.x;
		errorCorrectionData["locY"] = playerTank.location.y;

		// Send how much we have already gone in the path (1.0*[this] - [value of drive_update_pending which downloads from the server] = [how much we have gone])
		errorCorrectionData["ppos"] = 1 - (playerTank.remainingPathLength / playerTank.totalPathLength);

		FeralEvent msg = new FeralEvent("pos_update", "cast", errorCorrectionData);
		Talker.instance.SendMsg(msg);
	}

	public static Vector3 GetPosition() {
		if(instance != null) {
			return instance.transform.position;
		}
		else {
			return Vector3.zero;
		}
	}

	public static bool IsTurretOnTarget() {
		if(instance != null) {
			return instance.playerTurret.OnTarget();
		}
		else {
			return false;
		}
	}

	// Get current turrets direction
	public static Vector3 GetTurretDirection() {
		if(instance != null) {
			return instance.playerTurret.GetDirection();
		}
		else {
			// Small error handler to make sure we don't crash when there's no player
			return Vector3.zero;
		}
	}

	/// <summary>
	/// A final correction is sent after stopping the timer, unless totalPathLength is already 0.
	/// </summary>
	public void DestinationReached() {
		EnableLocationErrorCorrect(false);

		SendLocationErrorCorrect();

		if(pathLine != null) {
			Vector.DestroyLine(ref pathLine);
			pathLine = null;
		}
	}

	public void DisableMoveTargetIndicator() {
		// A locked marker (a path just chosen) is not faded until UnlockMoveTarget runs.
		if(moveTargetIndicator != null && !moveTargetLocked) {
			StartCoroutine("MoveTargetFadeOut");
		}
	}

	public void UnlockMoveTarget() {
		moveTargetLocked = false;
		moveTargetIndicator.renderer.material.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	}

	private IEnumerator MoveTargetFadeOut() {
		float t = 0;
		while(t < moveTargetFadeoutTime) {
			t += Time.deltaTime;
			// Alpha goes linearly from 1 to 0 over moveTargetFadeoutTime; the last frame may
			// overshoot below 0.
			moveTargetIndicator.renderer.material.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - t/moveTargetFadeoutTime);
			yield return null;
		}

		moveTargetIndicator.renderer.enabled = false;
	}

	public static void TargetableDestroyed(GameObject targetable) {
	}
}
