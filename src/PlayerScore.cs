/*
 * Shows a player's name and score: Awake removes this component, not its object, if either label
 * is unassigned, and Start copies score and playerName, which must be set before then.
 */
using UnityEngine;

public class PlayerScore : MonoBehaviour {
  public string score;
  public string playerName;
  public string playerId;
  public SpriteText scoreLabel;
  public SpriteText nameLabel;
  
  void Awake () {
    if ( scoreLabel == null ) {
      GADebug.Error( "Failed to add PlayerScore, scoreLabel == null. Destroying..." );
      Destroy( this );
      return;
    }
    if ( nameLabel == null ) {
      GADebug.Error( "Failed to add PlayerScore, nanmeLabel == null. Destroying..." );
      Destroy( this );
      return;
    }
  }
	
	void Start () {
    scoreLabel.Text = score;
    nameLabel.Text = playerName;
	}
	
	void Update () {
	
	}
}
