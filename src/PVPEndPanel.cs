using UnityEngine;

/// <summary>
/// Empty placeholder component; Start and Update do nothing.
/// </summary>
public class PVPEndPanel : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
