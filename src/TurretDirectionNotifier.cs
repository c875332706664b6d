using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/**
 * This component notifies when the turret is on target and has a target
 * close by. Used for preparing a shoot.
 */
public class TurretDirectionNotifier : MonoBehaviour {
	/// <summary>
	/// Dot of 0.99 is about 8 degrees off the turret's forward.
	/// </summary>
	private const float DOT_LIMIT = 0.99f;		// How close the turret must be on target before sending info.
	private const float AREA_RADIUS = 4.0f;		// How close the target has to be to send info.

	public float checkInterval = 1.0f;			// How often to check if turret is on target.
	public float maxUpdateInterval = 5.0f;		// If target is close, this tells what's the max possible time to go without sending an update.

	private GameObject turret;					// Turret game object
	private GameObject previousTarget;

	private float timeSinceLastUpdate;


	// Use this for initialization
	void Start () {
		TankTurret tankTurret = GetComponent<TankTurret>();
		if(tankTurret != null) {
			turret = tankTurret.turretObject;
		}

		if(turret == null) {
			// We need the turret to check where it is pointing
			GADebug.Error("Turret object not found. Removing TurretDirectionNotifier...");
			Destroy(this);
			return;
		}

		timeSinceLastUpdate = 0;

		StartCoroutine(TurretDirectionUpdate());
	}

	// Check every now and then. This also may cause delays but let's rather delay this
	// than the updating from main loop to logic. Updating is executed a bit later but we don't need to catch the frame
	IEnumerator TurretDirectionUpdate() {
		while(true) {
			yield return new WaitForSeconds(checkInterval);

			CheckTurretDirection();
		}
	}

	/**
	 * Check where the turret is pointing.
	 */
	void CheckTurretDirection() {
		GameObject target = null;

		// Search the targets on the scene
		float closestDistance = -1;
		float closestTargetDistance = -1;
		// The nearest target of any direction decides whether to report; the aimed target only
		// decides when to report again.
		foreach(GameObject t in ShootTargets.GetGameObjects()) {
			if(t != gameObject) {
				Vector3 direction = (t.transform.position - transform.position).normalized;
				float dist = Vector3.Distance(t.transform.position, transform.position);
			
				// Search closest target
				if(closestDistance < 0 || dist < closestDistance) {
					closestDistance = dist;
				}

				float dot = Vector3.Dot(turret.transform.forward, direction);
			
				if(dot >= DOT_LIMIT) {
					// Found a possible target to shoot at
					if(closestTargetDistance < 0 || dist < closestTargetDistance) {
						target = t;
						closestTargetDistance = dist;
					}
				}
			}
		}

		// Reports only when some target is within 4 units, and then either on a change of aimed
		// target or after maxUpdateInterval.
		if(closestDistance > 0 && closestDistance < AREA_RADIUS) {
			if(target != previousTarget || timeSinceLastUpdate >= maxUpdateInterval) {
				Dictionary<object, object> eventData = new Dictionary<object, object>();
				eventData["dirX"] = turret.transform.forward.x;
				// The world Z component is sent as dirY for the server's 2D plane.
				eventData["dirY"] = turret.transform.forward.z;
				
				FeralEvent msg = new FeralEvent("turret_dir", "cast", eventData);
				Talker.instance.SendMsg(msg);

				timeSinceLastUpdate = 0;
			}
			else {
				// Just count the update interval. When it reaches maxUpdateInterval...send the update
				// even when nothing changes
				timeSinceLastUpdate += checkInterval;
			}
		}
		else {
			// No target close by. Keep counting the update interval
			timeSinceLastUpdate += checkInterval;
		}

		// Updated even when nothing is sent, so a target change seen out of range will not trigger
		// a report later.
		previousTarget = target;
	}
}
