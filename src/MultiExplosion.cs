/*
 * Spawns a cluster of staggered explosion effects under one parent and destroys the parent once
 * they are gone. Start creates the children with growing start delays, the first Update scatters
 * them around the parent, and every Update after that checks whether any child is left.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiExplosion : MonoBehaviour {
	
	private List<GameObject> explosions; 
	private bool positionsSet;
	
	public int numExplosions = 3;
	public float maxDistance = 0.1f;
	
	private void Awake() {
		transform.parent = GameController.instance.worldTransform;
	}
		
	// Use this for initialization
	void Start () {
		explosions = new List<GameObject>();
		string assetName = "Prefabs/Explosions/Explosion";
		Object prefab = ResourceSystem.Load(assetName);
		if (prefab != null) {
			float delay = 0;
			for (int i = 0; i < numExplosions; ++i) {
				GameObject exp = Instantiate(prefab) as GameObject;
				exp.transform.parent = transform;
				exp.GetComponent<ParticleSystem>().startDelay = delay;
				// Each gap is 0.2 s plus up to 0.15 s, so the default three explosions start at 0
				// s, 0.2–0.35 s and 0.4–0.7 s.
				delay += 0.2f + Random.value * 0.15f;
				explosions.Add(exp);
			}
		}
		else {
			GADebug.Error("Cannot load prefab: " + assetName);	
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (!positionsSet) {
			foreach (GameObject go in explosions) {
				// Offsets are uniform in [-maxDistance/2, maxDistance/2] on x and z, so ±0.05 for
				// the default 0.1, with y kept at the parent's height.
				go.transform.localPosition = new Vector3(Random.value * maxDistance - maxDistance/2f, 0, Random.value * maxDistance - maxDistance/2f);
			}
			positionsSet = true;
		}
		
		// If the prefab failed to load there are no children, and the object is destroyed on its
		// first Update.
		if (transform.GetChildCount() == 0) { Destroy(gameObject); }
	
	}
}
