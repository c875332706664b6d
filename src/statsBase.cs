/*
 * Base for a stat that regenerates once per second within 0 to max and announces changes through
 * StatsUpdated, which subclasses override.
 */
using UnityEngine;
using System.Collections;

public abstract class StatsBase : MonoBehaviour {

	public float amount = 0, max = 0, regen = 0;
	private float lastAmount, lastMax;
	
	public bool removeWhenZero = false;
	
	public void Start() {
		lastAmount = amount;
		lastMax = max;
		StartCoroutine(StatsUpdate());
	}
	
	public IEnumerator StatsUpdate() {
		while(true) {
			// Example: amount 8, max 10, regen 3 gives 10, not 11. A negative regen drains the
			// stat toward 0.
			amount = Mathf.Clamp(amount + regen, 0.0f, max);
			// SendMessage reaches StatsUpdated on every component of this object. Because the tick
			// changes amount, Update also calls it on the next frame.
			SendMessage("StatsUpdated", SendMessageOptions.DontRequireReceiver);
			
			yield return new WaitForSeconds(1.0f);
		}
	}
	
	public void OnDestroy() {
		StopAllCoroutines();
	}
	
	/// <summary>
	/// Catches changes made from outside the tick, by comparing against the values seen in the
	/// previous frame.
	/// </summary>
	private void Update() {
		if(lastAmount != amount || lastMax != max) {
			StatsUpdated();
		}
		lastAmount = amount;
		lastMax = max;
	}
	
	public virtual void StatsUpdated() {}
}
