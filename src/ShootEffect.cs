/*
 * A one-shot effect object placed under a firing vehicle. Start takes the hit point from hitTarget
 * when set, or else from hitPosition converted to Unity space, and picks a tank-hit or
 * building-hit explosion to match. It aims a non-player turret, spawns the delayed explosion and a
 * weapon trail, plays the fire and impact sounds, and shakes the camera when the player is hit.
 * Update then destroys the object on its first frame, so all the work is done in Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShootEffect : MonoBehaviour {
	
	public DVector2 hitPosition;
	public GameObject hitTarget;
	
	private VehicleController vehicle;
	
	void Start() {
		// The parent is the shooter, so without a parent or its VehicleController nothing can be
		// fired.
		if (transform.parent == null) {
			GADebug.Error("ShootEffect: A parent with VehicleController component is required! Effect cancelled.");
			Destroy(gameObject);
			return;
		}
		
		vehicle = transform.parent.GetComponent<VehicleController>();
		
		if (vehicle == null) {
			GADebug.Error("ShootEffect: No VehicleController found in parent. Effect cancelled.");
			Destroy(gameObject);
			return;
		}
		
		if (hitTarget == null && hitPosition == null) {
			Destroy(gameObject);
			return;
		}
		
		Vector3 hitPos;
		string effectPrefab;
		
		if (hitTarget != null) {
			hitPos = hitTarget.transform.position;
			effectPrefab = "Prefabs/Explosions/TankHit";
		}
		else {
			hitPos = Location.WorldToUnity(hitPosition);
			effectPrefab = "Prefabs/Explosions/BuildingHit";	
		}
		
		if (transform.parent.GetComponent<PlayerController>() == null && vehicle.turret != null) { // If not the player
			Vector3 dir = hitPos - transform.parent.position;
			dir.y = 0; // Make sure that the turret is turned only horizontally
			dir.Normalize();

			vehicle.turret.turretObject.transform.forward = dir;
		}
		
		// The explosion waits for travel at 40 units per second, so a target 20 units away blows
		// up 0.5 s after the shot.
		float explosionDelay = Vector3.Distance(vehicle.transform.position, hitPos) / 40.0f;
		
		Object prefab;
		prefab = ResourceSystem.Load(effectPrefab);
		if (prefab != null) {
			GameObject hit = Instantiate(prefab) as GameObject;
			hit.transform.position = hitPos;
			
			// Every particle system in the hit effect gets the same delay, so the whole effect
			// starts together.
			ParticleSystem[] pss = hit.GetComponentsInChildren<ParticleSystem>();
			for (int i = 0; i < pss.Length; ++i) {
				pss[i].startDelay = explosionDelay;	
			}
			
			if (hit.GetComponent<ParticleSystem>() != null) {
				hit.GetComponent<ParticleSystem>().startDelay = explosionDelay;
			}
		}
		
		TankTurret turret = vehicle.GetComponent<TankTurret>();
		
		prefab = ResourceSystem.Load("Prefabs/Effects/WeaponTrail");
		if (prefab != null) {
			GameObject trail = Instantiate(prefab) as GameObject;
			WeaponTrail wt = trail.GetComponent<WeaponTrail>();
			// The trail starts at the muzzle when a TankTurret exists, otherwise at the vehicle's
			// centre.
			wt.startPos = turret != null ? turret.muzzle.position : vehicle.transform.position;
			wt.endPos = hitPos;
		}
		
		if (turret != null) {		
			turret.ShowMuzzleFire();
			turret.AnimateShoot();
		}
		
		// If target is player, shake camera
				
		if (PlayerController.instance != null && hitTarget == PlayerController.instance.gameObject) {
			GameCamera.instance.Shake();
			
			// If the line from shooter to player crosses blocking collision data, a
			// shot_through_wall event is sent with both ids and names.
			if (CollisionData.DoesLineCollide(vehicle.transform.position.x, vehicle.transform.position.z,
				hitTarget.transform.position.x, hitTarget.transform.position.z, 1)) {
					
				Dictionary<object,object> eventParams = new Dictionary<object,object>();
				eventParams["shooter_id"] = vehicle.name;
				eventParams["shooter_name"] = vehicle.objectInfo.name;
				eventParams["target_id"] = PlayerController.instance.name;
				eventParams["target_name"] = PlayerController.instance.playerTank.objectInfo.name;
								
				FeralEvent ev = new FeralEvent("shot_through_wall", "cast", eventParams);
				Talker.instance.SendMsg(ev);
			}
		}	
		
		float soundDist = Vector3.Distance(vehicle.transform.position, GameCamera.instance.transform.position);
		// Sound delays assume 50 units per second to the camera. A shot 100 units from the camera
		// is heard 2 s late, and the impact sound adds the explosion delay on top of its own
		// distance.
		float soundDelay = soundDist/50.0f;
		
		Sound.PlaySound("tank_fire06_pitchdown", vehicle.transform.position, 0.3f, 1.0f, soundDelay);
		
		soundDist = Vector3.Distance(hitPos, GameCamera.instance.transform.position);
		soundDelay = explosionDelay + soundDist/50.0f;
		
		Sound.PlaySound("distant_explosion02", hitPos, 1.0f, 1.0f, soundDelay);
	}
	
	void Update() {
		Destroy(gameObject);
	}
}
