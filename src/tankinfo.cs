/*
 * Holds one tank's display data, cost, lock state and four upgrade slots. Changes to the lock or
 * to the upgrade arrays are announced through SendMessageUpwards to this object and its ancestors.
 * Start announces the tank and configures any VehicleController's mesh from it, and OnDestroy
 * announces its removal.
 */
using UnityEngine;

public class TankInfo : MonoBehaviour {
	
	// Tank name
	public string   tankName = "Cheetah";
	// Tank mesh model name
	public string   modelName = "default_value";
	// Cost
	public int      tankCost = 44444;
	// Tank (mesh) color
	public Vector3  tankColor = Vector3.one;
	public float	tankScale = 0.4f;
	
	// Is the tank locked=unlocked to user
	private bool _locked = true;

	//tank upgrades
	public static int UPGRADE_COUNT = 4;
	public static int MAX_RANK_REACHED = 999;
	public static int NO_UPGRADE_FOR_SLOT = 1000;

	// Upgrades string array are id, name, and cost
	public string [] _upgradeId = new string[UPGRADE_COUNT];
	public string [] _upgradeName = new string[UPGRADE_COUNT];
	public int [] _upgradeCost = new int[UPGRADE_COUNT];
	public int [] _upgradeLevel = new int[UPGRADE_COUNT];
	public bool locked {
		get { return _locked; }
		set {
			_locked = value;
			TankUpdated();
		}
	}

	/// <summary>
	/// Notifications fire only when a whole array is assigned; changing elements in place announces
	/// nothing.
	/// </summary>
	public string [] upgradeId {
		get { return _upgradeId; }
		set {
			_upgradeId = value;
		}
	}
	
	public string [] upgradeName {
		get { return _upgradeName; }
		set {
			_upgradeName = value;
			UpgradesUpdated();
		}
	}

	public int [] upgradeCost {
		get { return _upgradeCost; }
		set {
			_upgradeCost = value;
			UpgradesUpdated();
		}
	}
	
	public int [] upgradeLevel {
		get { return _upgradeLevel; }
		set {
			_upgradeLevel = value;
			UpgradesUpdated();
		}
	}
	
	void Start ()
	{
		GADebug.Log("TankInfo Start. modelName=" + modelName + " tankColor=" + tankColor);
		// Notify possible parents that we are for real!
		SendMessageUpwards("TankInfoAdded", this, SendMessageOptions.DontRequireReceiver);

		VehicleController vc = gameObject.GetComponent<VehicleController>();
		if (vc != null)
		{
			vc.ConfigureMesh(this);
		}
	}

	void OnDestroy () {
		SendMessageUpwards("TankInfoRemoved", this, SendMessageOptions.DontRequireReceiver );
	}

	void UpgradesUpdated () {
		SendMessageUpwards( "TankUpgradesUpdated", this, SendMessageOptions.DontRequireReceiver );		
	}
	
	void TankUpdated () {
		SendMessageUpwards( "TankInfoUpdated", this, SendMessageOptions.DontRequireReceiver );
	}
}
