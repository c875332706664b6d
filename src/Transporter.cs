/*
 * Carries a target object away: the transporter flies in, picks the target up, moves off, then
 * destroys itself. Start enters Arrive for arrivalTime and queues Departure for departureTime.
 * UpdateState switches state once stateTime reaches stateDuration, then queues Finished. Update
 * eases the transporter's position for each state. Finished, for a player tank, resets map and
 * collision data, starts map loading and sends a location_update event before the transporter is
 * destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class Transporter : MonoBehaviour {
	
	public enum TransporterState {
		Stop = -1,
		Arrive,
		Departure,
		Finished
	}
	
	public GameObject targetObject;
	public bool isPlayerTank;

	public DVector2 targetLocation;
	public string destinationName;
	
	public float arrivalTime = 5;
	public float departureTime = 10;
	
	public TransporterState state;
	private TransporterState nextState;
	private float nextDuration;
	
	// state management
	private float stateTime;
	private float stateDuration;
	
	private bool catched;
	
	public Vector3 startPosition;
	public Vector3 endPosition;
	
	private Vector3 attachPosition;
	private GameObject transporterLabel;
	
	private void Start () {	
		SetState(TransporterState.Arrive, arrivalTime);
		nextState = TransporterState.Departure;
		nextDuration = departureTime;
		
		transporterLabel = Instantiate(ResourceSystem.Load("Prefabs/Transporter Label")) as GameObject;
		var panel = GameObject.Find("Ingame GUI Panel");
		if (panel != null) {
			transporterLabel.transform.parent = panel.transform;
		} else {
			// Without a GUI panel the label is dropped; the null keeps SetState from destroying it
			// again on Departure.
			Destroy(transporterLabel);
			transporterLabel = null;
		}
	}
	
	void SetState(TransporterState toState, float duration) {
		
		this.state = toState;
		this.stateTime = 0;
		this.stateDuration = duration;
		switch (toState) {
			case TransporterState.Departure:
				if (transporterLabel != null) {
					Destroy(transporterLabel);
				}
				break;
			case TransporterState.Finished:
				if (isPlayerTank) {
					Debug.Log("Send the finished message and location update");
					
					MapPopulator.instance.ClearMapTiles();
					MapPopulator.instance.DetachOrigo();
					
					// clear the collision data so we don't use old data while transporting
					CollisionData.Clear();
					// Load the map while we're transporting
					MapLoading.instance.SetMapLoading(true);
					// send a label for the destination on the bottom
					if (destinationName != null && destinationName != string.Empty) {
					 	MapLoading.instance.SetDestinationLabel("Transporting to "+destinationName);
					}
					
					// Send the location update
					SendLocationUpdate();
					
					// clear parents
					targetObject.transform.parent = null;
					targetObject.transform.localPosition = Vector3.zero;	
					targetObject.transform.localRotation = Quaternion.identity;
				}
				Destroy(gameObject);
				break;
		}
	}
	
	void UpdateState() {
		stateTime += Time.deltaTime;
		
		// With the defaults, Arrive lasts 5 seconds, then Departure 10 seconds, then Finished.
		if (stateTime >= stateDuration) {
			SetState(nextState, nextDuration);
			// Queued after the switch, so the second timeout goes to Finished.
			nextState = TransporterState.Finished;
		}
	}
	// Update is called once per frame
	void Update () {
		if (targetObject == null) {
			return;
		}
		
		UpdateState();
		float t = 0;
		
		switch(state) {
			case TransporterState.Arrive:
				t = stateTime/arrivalTime;
				// Ease-out: t of 0.5 gives 0.75, so the approach starts fast and slows. The
				// target's current position is read every frame.
				t = 1-Mathf.Pow((1-t), 2);
				transform.position = Utils.LerpVec3(startPosition, targetObject.transform.position, t);
				break;
			case TransporterState.Departure:
				t = stateTime/departureTime;
				// Ease-in: t of 0.5 gives 0.25, so the departure starts slow and speeds up.
				t = Mathf.Pow(t, 2);
	
				// Runs once, on the first Departure frame. The target's world position is kept as
				// the start point, and the target is then parented to the transporter so it moves
				// with it.
				if (!catched) {
					attachPosition = targetObject.transform.position;
					targetObject.transform.parent = transform;
					targetObject.transform.localPosition = Vector3.zero;
					
					// Shutting off updates from the server, for now just pretend we're not
					// loaded from the server.
					Location loc = targetObject.GetComponent<Location>();
					if (loc != null) {
						loc.updateTransform = false;
					}
					catched = true;
				}
				
				transform.position = Utils.LerpVec3(attachPosition, endPosition, t);
				break;
		}
	}
	
	void SendLocationUpdate() {

		// Send data to the server
		Dictionary<object, object> dict = new Dictionary<object, object>();
		// targetLocation.x is sent as latitude and y as longitude.
		dict["latitude"] = targetLocation.x;
		dict["longitude"] = targetLocation.y;
		
		Debug.Log("sending player to " + targetLocation.x + " " + targetLocation.y);
		
		FeralEvent event_out = new FeralEvent (
			"location_update",
			"cast",
			dict			
		);
		Talker.instance.SendMsg(event_out);
		
	}
}
