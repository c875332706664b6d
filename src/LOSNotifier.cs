using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LOSNotifier : MonoBehaviour {
	/**
	 * Checks whether the target can be seen by the current object.
	 * 
	 * Useful for allowing AI to pursue its target more efficiently.
	 */
	public float updateFrequency = 1.0f;
	public string[] targetList;
	public bool checkOnStart = true;
	public bool oneShot= false;

	Dictionary<string,bool> losValues;
	Dictionary<object,object> dataToSend;
	
	// Initial setup
	void Awake() {
		losValues = new Dictionary<string,bool>();
		dataToSend = new Dictionary<object,object>();
	}
	
	// Run LOSUpdate at intervals determined by updateFrequency 
	void Start() {
		// Floors the interval at 0.01 seconds so the coroutine cannot check every frame with a
		// zero wait.
		if(updateFrequency < 0.01f) {
			GADebug.Warning ("LOSNotifier has very small updateFrequence! updateFrequency="+updateFrequency+". Setting it to larger value.");
			updateFrequency = 0.01f;
		}
		
		if(checkOnStart) {
			CheckLOS();
		}
		
		StartCoroutine(LOSUpdate());
	}
	
	// Sends LOS updates at intervals determined by updateFrequency
	IEnumerator LOSUpdate() {
		while(true) {
			yield return new WaitForSeconds(updateFrequency);
			CheckLOS();
		}
	}
	
	void CheckLOS() {
		if(targetList == null) {
			GADebug.Error("LOSNotifier NULL targetList!");
			return;
		}
		if(targetList.Length==0) {
			GADebug.Error("LOSNotifier EMPTY targetList!");
		}
		
		// Reused across checks, so it must be emptied before collecting this round's changes.
		dataToSend.Clear();
		
		// Check LOS of target list
		foreach(string target in targetList) {
			if(target == null) {
				GADebug.Error("Null id exists in LOSNotifier!");
				continue;
			}
			
			GameObject targetGo = AIManager.instance.GetAITargetable(target);
			if(targetGo == null) {
				// Missing targets count as not visible; this is stored without being sent.
				losValues[target]=false;
				continue;
			}
			bool los = !CollisionData.DoesLineCollide(
				transform.position.x,
				transform.position.z,
				targetGo.transform.position.x,
				targetGo.transform.position.z,
				1);
			
			// Only store data that differs from the last one we sent
			if(!losValues.ContainsKey(target) || losValues[target]!=los) {
				dataToSend[target] = los;
			}
			losValues[target] = los;
		}
		
		// Send "los_preply" only if there are items to update
		if(dataToSend.Count>0) {
			// Added after the Count test so the id alone never triggers a message.
			dataToSend["id"] = gameObject.name;
			FeralEvent e = new FeralEvent("los_preply","cast",dataToSend);
			Talker.instance.SendMsg(e);
			
			if(oneShot) {
				// Only destroys after a message is sent; checks with no changes keep the component
				// alive.
				Destroy(this);
			}
		}
	}
}
