/*
 * Holds one ability's settings on a barrel and reports changes upward with SendMessageUpwards:
 * AbilityAdded at Start, AbilityRemoved on destroy, and AbilityIconUpdated or
 * AbilityUseCountUpdated whenever those properties are set. A receiver is not required.
 */
using UnityEngine;

/**
 * Ability object to be applied to actual barrels.
 */
public class Ability : MonoBehaviour {
	public enum TargetingType
	{
		NoTarget,
		Turret,
		Machinegun,
		Instant
	}
	
	public string fireSound = string.Empty;
	
	public string targetType;
	public int slot;
	public bool isAssigned = false;
	public bool hasButton = false;
	public Color color = Color.white;
	public string abilityName;
	public string description;
	public float cooldown;
	public float range;
	
	public string targeting;
	public TargetingType targetingType;
	
	public bool affectsFriend;
	public bool affectsFoe;
	
	Texture _icon = null;
	
	/// <summary>
	/// A value of -1 means unlimited uses. AbilityButton shows it as "**" and only decrements
	/// counts above zero.
	/// </summary>
	int _useCount = -1;
	public int useCount {
		set {
			_useCount = value;
			SendMessageUpwards("AbilityUseCountUpdated",this,
				SendMessageOptions.DontRequireReceiver);
			GADebug.Log("AbilityUseCountUpdated: " + _useCount);
		}
		get {
			return _useCount;
		}
	}
	
	public Texture icon {
		set {
			_icon = value;
			SendMessageUpwards("AbilityIconUpdated",this,
				SendMessageOptions.DontRequireReceiver);
			GADebug.Log ("Icon set " + gameObject.name);
		}
		get {
			return _icon;
		}
	}
		
	void Start () {
		GADebug.Log("Ability started "+gameObject.name);
		// Maps the targeting string onto targetingType. Any other value, including null, leaves
		// targetingType as it was.
		if (targeting != null) {
			if (targeting.Equals("TURRET")) {
				targetingType = TargetingType.Turret;
			} else if (targeting.Equals("MACHINEGUN")) {
				targetingType = TargetingType.Machinegun;
			} else if (targeting.Equals("INSTANT")) {
				targetingType = TargetingType.Instant;
			}
		}
		
		// Sent only after targetingType is resolved, so receivers already see the final value.
		SendMessageUpwards("AbilityAdded",this,
			SendMessageOptions.DontRequireReceiver);
	}
	
	void OnDestroy() {
		SendMessageUpwards("AbilityRemoved",this,
			SendMessageOptions.DontRequireReceiver);
	}
}
