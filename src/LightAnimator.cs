using UnityEngine;

public class LightAnimator : MonoBehaviour {

	public Light light;

	float time = 0;
	public float explosionLightTime = 1.0f;
	public float maxIntensity = 10.0f;

	// Use this for initialization
	void Start ()
	{
		if(light == null)
			light = GetComponent<Light> ();
		if(light == null)
			Destroy(this);
	}

	// Update is called once per frame
	void Update ()
	{
		if(light != null)
		{
			time += Time.deltaTime;
			// Half a sine wave: with 1 s and 10, the light peaks at 10 after 0.5 s and is back to
			// 0 at 1 s, where it stays.
			light.intensity = maxIntensity * Mathf.Sin(Mathf.Min(time / explosionLightTime, 1.0f) * 3.14159f);
		}
	}
}
