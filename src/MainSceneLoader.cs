using UnityEngine;
using System.Collections;

public class MainSceneLoader : MonoBehaviour {

	// Use this for initialization
	IEnumerator Start () {
		// Now load the actual level
		yield return Application.LoadLevelAdditiveAsync("Main");

		// Destroyed only after the additive load finishes, so this object outlives the loading.
		Destroy(gameObject);
	}
}
