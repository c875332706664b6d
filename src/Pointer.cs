using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Tracks touches that did not start on UI and derives taps and pinch change each frame; static
/// queries need Start to have run.
/// </summary>
public class Pointer : MonoBehaviour {
	private enum GameTouchState { NONE, PRESSED, DOWN, RELEASED };

	private class GameTouch {
		public int id;
		public GameTouchState state;
		public Vector2 position;
		public float cumulativeDragDistance;
		public float pressTime;
	}

	private const float DRAG_LIMIT = 30.0f;
	private const float TAP_TIME_LIMIT = 0.5f;

	private bool tap;
	private Vector2 tapPosition;

	private bool pinching;
	private float prevPinchDist;
	private float pinchChange;

	private GameTouch firstTouch;
	private List<GameTouch> touches = new List<GameTouch>();
	private static Pointer instance = null;

	void Start () {
		tap = false;
		pinching = false;
		prevPinchDist = 0.0f;
		pinchChange = 0.0f;

		instance = this;
	}

	void Update () {

		// Remove released touches from list
		for(int i = 0; i < touches.Count; ) {
			if(touches[i].state == GameTouchState.RELEASED) {
				if(touches[i] == firstTouch)
					firstTouch = null;

				touches.RemoveAt(i);
				continue;	// Continue loop without incrementing 'i'
			}

			i++;
		}

		// Loop through existing touches
		for(int i = 0; i < Input.touchCount; i++) {
			Touch touch = Input.GetTouch(i);

			GameTouch gameTouch = null;

			// Check for new touches
			if(touch.phase == TouchPhase.Began) {
				// Touches that begin on UI are never tracked, so they cannot produce taps or
				// pinches.
				if(UIManager.instance.DidPointerHitUI(i) == false) {
					gameTouch = new GameTouch();
					gameTouch.id = touch.fingerId;
					gameTouch.state = GameTouchState.PRESSED;
					gameTouch.position = touch.position;
					gameTouch.cumulativeDragDistance = 0.0f;
					gameTouch.pressTime = 0.0f;

					// The main touch is only the one that starts when nothing is tracked; it is
					// not replaced while other touches remain.
					if(touches.Count == 0) {
						firstTouch = gameTouch;
					}

					touches.Add(gameTouch);
				}
			}
			else {
				// It's not a new touch. Find a touch with proper id and update it's information
				for(int j = 0; j < touches.Count; j++) {
					if(touches[j].id == touch.fingerId) {
						gameTouch = touches[j];
						break;
					}
				}

				if(gameTouch != null) {
					// Update touch state
					if(touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary) {
						gameTouch.state = GameTouchState.DOWN;
					}
					else {
						// If touch phase is ended or canceled, assume the touch is released
						gameTouch.state = GameTouchState.RELEASED;
					}

					// Update other data
					gameTouch.position = touch.position;
					// Drag is summed path length, so moving out and back still counts toward
					// DRAG_LIMIT.
					gameTouch.cumulativeDragDistance += touch.deltaPosition.magnitude;
					gameTouch.pressTime += Time.deltaTime;
				}
			}
		}

		// Check touch releases, don't trust touch phase End or Canceled
		for(int i = 0; i < touches.Count; i++) {
			bool released = true;
			
			for(int j = 0; j < Input.touchCount; j++) {
				if(touches[i].id == Input.touches[j].fingerId) {
					released = false;
					break;
				}
			}

			if(released) {
				touches[i].state = GameTouchState.RELEASED;
			}
		}

		UpdateGestures();
	}

	/**
	 * Convert coordinates from screen space to render space. Needed when working with Input.mousePosition
	 * when actual screen resolution may differ from render resolution.
	 */
	public static Vector2 ConvertToRenderSpace(Vector2 coord) {
		// Scales screen pixels to render resolution, e.g. x=540 on a 1080-wide screen with
		// renderWidth 720 gives 360.
		return new Vector2(coord.x * Configuration.renderWidth / Screen.width,
		                   coord.y * Configuration.renderHeight / Screen.height);
	}
	
	/// <summary>
	/// Compute gesture information from touches.
	/// </summary>
	private void UpdateGestures() {
		tap = false;

		// Find a tap
		for(int i = 0; i < touches.Count; i++) {
			// UI hits are indexed by the Input touch index of this finger; a finger gone from Input
			// has none (-1).
			int inputIndex = -1;
			for(int j = 0; j < Input.touchCount; j++) {
				if(Input.touches[j].fingerId == touches[i].id) {
					inputIndex = j;
				}
			}
			if(UIManager.instance.DidPointerHitUI(inputIndex) == false) {
				if(touches[i].state == GameTouchState.RELEASED
					&& touches[i].pressTime <= TAP_TIME_LIMIT
					&& touches[i].cumulativeDragDistance < DRAG_LIMIT) {
					tap = true;
					tapPosition = touches[i].position;
					break;
				}
			}
		}

		// Check for pinch
		if(touches.Count == 2) {
			// Compute apparent pinch amount
			float pinchDist = Vector2.Distance(touches[0].position, touches[1].position);
			// The first two-finger frame only records the distance, so pinchChange stays 0 until
			// the next frame.
			if(pinching) {
				pinchChange = pinchDist - prevPinchDist;
			}

			prevPinchDist = pinchDist;
			pinching = true;
		}
		else {
			pinching = false;
			pinchChange = 0.0f;
		}
	}

	/**
	 * Checks is the main touch pressed.
	 */
	public static bool IsPressed() {
		if(instance.firstTouch != null) {
			return (instance.firstTouch.state == GameTouchState.PRESSED);
		}
		return false;
	}

	/**
	 * Checks is the main touch down.
	 */
	public static bool IsDown() {
		if(instance.firstTouch != null) {
			return (instance.firstTouch.state == GameTouchState.DOWN);
		}
		return false;
	}

	/**
	 * Checks is the main touch released.
	 */
	public static bool IsReleased() {
		if(instance.firstTouch != null) {
			return (instance.firstTouch.state == GameTouchState.RELEASED);
		}
		return false;
	}

	/**
	 * Checks is the touch by index pressed.
	 */
	public static bool IsPressed(int index) {
		// Index is into the tracked list, which excludes UI touches; an out-of-range index throws.
		return (instance.touches[index].state == GameTouchState.PRESSED);
	}

	/**
	 * Checks is the touch by id down.
	 */
	public static bool IsDown(int touchId) {
		foreach(GameTouch gameTouch in instance.touches) {
			if(gameTouch.id == touchId) {
				return (gameTouch.state == GameTouchState.DOWN);
			}
		}

		return false;
	}
	
	/**
	 * Checks is the touch by id released.
	 */
	public static bool IsReleased(int touchId) {
		foreach(GameTouch gameTouch in instance.touches) {
			if(gameTouch.id == touchId) {
				return (gameTouch.state == GameTouchState.RELEASED);
			}
		}
		
		return false;
	}

	/// <summary>
	/// Gets the position of the main touch.
	/// </summary>
	public static Vector2 GetPosition() {
		if(instance.firstTouch != null) {
			return instance.firstTouch.position;
		}
		else {
			GADebug.Warning("Trying to get touch position when there's no touch.");
			return Vector2.zero;
		}
	}

	/// <summary>
	/// Returns number of touches.
	/// </summary>
	public static int GetTouchCount() {
		return instance.touches.Count;
	}

	/// <summary>
	/// Gets the position of a touch by id.
	/// </summary>
	public static Vector2 GetPosition(int touchId) {
		for(int i = 0; i < instance.touches.Count; i++) {
			if(instance.touches[i].id == touchId) {
				return instance.touches[i].position;
			}
		}

		GADebug.Warning("Trying to get touch position for a touch id that doesn't exist.");
		return Vector2.zero;
	}

	/// <summary>
	/// Gets the id of a touch by index.
	/// </summary>
	public static int GetTouchId(int index) {
		return instance.touches[index].id;
	}

	/// <summary>
	/// True for only one frame per tap, since tap is reset each Update.
	/// </summary>
	public static bool Tapped(out Vector2 position) {
		if(instance.tap) {
			position = instance.tapPosition;
			return true;
		}

		position = Vector2.zero;

		return false;
	}
	

	public static float GetPinch() {
		return instance.pinchChange;
	}
}
