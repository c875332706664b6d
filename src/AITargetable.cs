/*
 * Registers its GameObject with AIManager on Start and removes it again when destroyed.
 */
using UnityEngine;

public class AITargetable : MonoBehaviour {
	
	void Start() {
		AIManager.instance.AddAITargetable(gameObject);
	}
	
	void OnDestroy() {
		if(AIManager.instance != null) {
			AIManager.instance.RemoveAITargetable(gameObject);
		}
	}
}
