/*
 * Spawns the APS Effect prefab as a child centered on this object, scaled uniformly by scale, and
 * destroys it along with this object.
 */
using UnityEngine;

public class APSEffect : MonoBehaviour {

	GameObject apsEffect;
	public float scale = 3.0f;

	// Use this for initialization
	void Start () {
		apsEffect = Instantiate(ResourceSystem.Load("Prefabs/Effects/APS Effect")) as GameObject;
		apsEffect.transform.parent = gameObject.transform;
		apsEffect.transform.localPosition = Vector3.zero;
		apsEffect.transform.localScale = Vector3.one * scale;

	}

	void OnDestroy() {
		Destroy (apsEffect);
	}

}
