using UnityEngine;

public class AutoDestroyParticleSystem : MonoBehaviour {

	public ParticleSystem particles;

	// Use this for initialization
	void Start () {
		if(particles == null)
			particles = GetComponent<ParticleSystem>();
		
		// Without any particle system, only this component is removed and the object stays.
		if(particles == null)
			Destroy(this);
	}
	
	// Update is called once per frame
	void Update () {
		if(particles != null && !particles.isPlaying)
			Destroy(gameObject);
	}
}
