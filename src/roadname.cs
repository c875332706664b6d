/*
 * Holds a road's name and mirrors it into an optional label, which Start shrinks to zero scale so
 * it is not visible.
 */
using UnityEngine;

public class RoadName : MonoBehaviour {
	
	public string _roadName;
	public SpriteText roadLabel;
	
	public string roadName{
		get { return _roadName; }
		// The label updates only through this setter; a value typed into _roadName in the
		// inspector is not copied at Start.
		set {
			_roadName = value;
			if(roadLabel != null) {
				roadLabel.Text = value;
			}
		}
	}
	
	private void Start () {
		if(roadLabel != null) {
			roadLabel.transform.localScale = Vector3.zero;
		}
	}
}
