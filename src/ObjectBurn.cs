/*
 * Turns an object into a burning wreck. Start puts a fire effect at its origin, stops a vehicle's
 * movement, clears a player's path line and destroys the object after destroyTime seconds, which
 * is 60 by default.
 */
using UnityEngine;
using System.Collections;

public class ObjectBurn : MonoBehaviour {
	
	public float destroyTime = 60.0f;
	
	private GameObject smoke;
	
	void Start () {	
		AddSmoke();
		
		VehicleController vc = gameObject.GetComponent<VehicleController>();		
		if (vc != null) {
			vc.StopMovement();
		}
		
		PlayerController pc = gameObject.GetComponent<PlayerController>();
		if (pc != null) {
			pc.ClearPathLine();
		}
		
		StartCoroutine(Timer());
	}
	
	void AddSmoke() {
		smoke = Instantiate(ResourceSystem.Load("Prefabs/Effects/Fire 1")) as GameObject;
		if (smoke == null) {
			GADebug.Warning("Failed to instantiate Smoke 1.");
		}
		else {
			smoke.transform.parent = transform;
			smoke.transform.localPosition = Vector3.zero;
		}
		
		if (GetComponent<VehicleController>() != null) {
			// Only vehicles also get a TankDeformer, which distorts their meshes once.
			gameObject.AddComponent<TankDeformer>();
		}
	}
	
	IEnumerator Timer() {
		yield return new WaitForSeconds(destroyTime);
		Destroy(gameObject);
	}
	
}
