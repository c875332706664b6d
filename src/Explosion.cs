/*
 * Moves itself under the world transform on wake, plays all its particle systems, including those
 * on children, and destroys its GameObject once none is still playing.
 */
using UnityEngine;

public class Explosion : MonoBehaviour {
	
	ParticleSystem[] particleSystems;

	void Awake() {
		transform.parent = GameController.instance.worldTransform;
	}
	
	void Start () {
		particleSystems = GetComponentsInChildren<ParticleSystem>();
		for(int i = 0; i < particleSystems.Length; i++) {
			particleSystems[i].Play();
		}
	
	}
	
	void Update () {
		foreach(ParticleSystem p in particleSystems) {
			if(p.isPlaying)
				return;
		}
		Destroy(gameObject);
	}
}
