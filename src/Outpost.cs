/*
 * Shows an outpost's interface: a conquer button, a name label and a row of stars pinned to the
 * building's screen position, plus a distant name label tinted by conquest state. OutpostUpdate
 * polls whether the player is near and the outpost is in front of the main camera, and toggles
 * showingGUI through ShowGUI. Update positions the widgets every frame while they are shown. The
 * state setter and ShowGUI both lead to UpdateGUIState, which works out button, star and label
 * visibility from state and showingGUI together. Pressing the button sends a "conquer" event
 * naming the player and the outpost.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Outpost : MonoBehaviour {
	
	public enum State {
		NORMAL,
		CONQUERING,
		CONQUERED
	}
	
	/// <summary>
	/// Written only through the state property, so every change refreshes the GUI.
	/// </summary>
	private State _state;  
	public float conquerPhase;
	
	public EZScreenPlacement nameText;
	private RotateTowardsUICamera nameTextRotator;
	
	private List<EZScreenPlacement> stars;
	
	public UIButton conquerButton;
	private EZScreenPlacement conquerButtonScreenPlacement;
	private RotateTowardsUICamera conquerButtonRotator;
	private bool showingGUI;
	
	public SpriteText farName;
	
	public float SHOW_GUI_DISTANCE = 3.0F;
	
	/// <summary>
	/// -1 means no count has been assigned yet, and Start then replaces it with 3.
	/// </summary>
	private int _numStars = -1;
	
	public Color farNameColorNormal	  = new Color(1, 0.1F, 0.1f);
	public Color farNameColorConquering = new Color(1, 1, 0);
	public Color farNameColorConquered = new Color(0.5f, 1, 0.5f);
	
	public State state {
		get {
			return _state;
		}
		set {
			_state = value;
			UpdateGUIState();
		}
	}
	
	public int numStars {
		get {
			return _numStars;
		}
		set {
			// Replaces all star widgets with value new ones, so zero or a negative value leaves
			// none. New stars stay hidden until the next UpdateGUIState, and stars is created in
			// Awake, so this setter must not run before Awake.
			foreach (EZScreenPlacement esc in stars) {
				Destroy(esc.gameObject);
			}
			
			stars.Clear();
			
			_numStars = value;
			
			for (int i = 0; i < _numStars; ++i) {
				GameObject go = Instantiate(ResourceSystem.Load("Prefabs/Outpost Star")) as GameObject;
				go.transform.parent = transform;
				go.renderer.enabled = false;
				stars.Add(go.GetComponent<EZScreenPlacement>());
			}
		}
	}
	
	public string outpostName {
		get {
			return nameText.GetComponent<SpriteText>().Text;
		}
		set {
			nameText.GetComponent<SpriteText>().Text = value;
		}
	}
	
	void Awake() {
		stars = new List<EZScreenPlacement>();
		
		// conquerButton and nameText are dereferenced here, so both must be assigned before Awake.
		conquerButtonScreenPlacement = conquerButton.GetComponent<EZScreenPlacement>();
		conquerButtonRotator = conquerButton.GetComponent<RotateTowardsUICamera>();
		
		nameTextRotator = nameText.GetComponent<RotateTowardsUICamera>();
	}
	
	IEnumerator Start() {
		yield return null;
		gameObject.layer = LayerMask.NameToLayer("Buildings");
		gameObject.tag = "Building";
		
		conquerButtonRotator.enabled = false;
		EnableConquerButton(false);
		
		nameTextRotator.enabled = false;
		showingGUI = false;
		
		// A count set before this point is kept, and only the unset -1 gets three stars.
		if (numStars == -1) {
			numStars = 3;
		}
		
		if (farName != null) {
			farName.renderCamera = GameController.instance.mainCamera;
			farName.Text = outpostName;
			
			MeshFilter mf = farName.GetComponent<MeshFilter>();
			// Every vertex of the shared mesh gets the label's world x and z as its second UV set,
			// giving the shader one position value for the whole label.
			Vector2[] uvs = new Vector2[mf.sharedMesh.vertexCount];
			for (int i = 0; i < uvs.Length; ++i) {
				uvs[i] = new Vector2(farName.gameObject.transform.position.x, farName.gameObject.transform.position.z);
			}
			
			mf.sharedMesh.uv2 = uvs;
			
			// Fade effect offset
			farName.renderer.material.SetFloat("TimeAdd", UnityEngine.Random.value*3.14159f);
		}
		
		StartCoroutine(OutpostUpdate());
		EnableConquerButton(false);
	}
	
	void EnableConquerButton(bool enabled) {
		conquerButton.renderer.enabled = enabled;
		
		if (enabled) {
			conquerButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);	
		}
		else {
			conquerButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		}
	}
	
	private bool IsConquerButtonEnabled() {
		return conquerButton.renderer.enabled;	
	}
	
	IEnumerator OutpostUpdate() {
		yield return null;
		while (true) {
			// GUI is shown only when both the distance test and the in-front test pass, and
			// ShowGUI runs only when the result changes.
			if (Vector3.Distance(transform.position, PlayerController.GetPosition()) < SHOW_GUI_DISTANCE &&
				Utils.IsInFront(GameController.instance.mainCamera.transform, transform)) {
				if (!showingGUI) {
					ShowGUI(true);
				}
			}
			else {
				if (showingGUI) {
					ShowGUI(false);						
				}
			}
			
			// The random 0.5–1.5 s wait keeps outposts from all polling on the same frame.
			yield return new WaitForSeconds(0.5f+UnityEngine.Random.value);
		}
	}
	
	void Update() {
		if (showingGUI && conquerButtonScreenPlacement != null) {
			Vector3 screenPos = GameController.instance.mainCamera.WorldToScreenPoint(transform.position);
			
			conquerButtonScreenPlacement.screenPos = screenPos;
			conquerButtonScreenPlacement.PositionOnScreen();
			
			// Stars are centred on the button. With 3 stars and STAR_DISTANCE 20 they sit at x-20,
			// x and x+20, and all are 50 px higher, since screen y grows upward.
			float firstStarX = (screenPos.x + (stars.Count - 1) * -0.5f * STAR_DISTANCE);
			for (int i = 0; i < stars.Count; ++i) {
				stars[i].screenPos = new Vector3(firstStarX + i * STAR_DISTANCE, screenPos.y + STAR_VERTICAL_OFFSET, 0.0f);
				stars[i].PositionOnScreen();
			}
			
			nameText.screenPos = screenPos + new Vector3(0, NAME_VERTICAL_OFFSET, 0);
			nameText.PositionOnScreen();
			
			if (Input.GetKeyDown("c")) {
				// The C key cycles NORMAL, CONQUERING, CONQUERED and back to NORMAL, going through
				// the setter so the GUI refreshes.
				state = (State)(((int)_state + 1) % 3);
			}
		}
	}
	
	private const float STAR_DISTANCE = 20;
	private const float STAR_VERTICAL_OFFSET = 50;
	private const float NAME_VERTICAL_OFFSET = 60;
	
	void ShowGUI(bool show) {
		showingGUI = show;
		UpdateGUIState();
	}
	
	void UpdateGUIState() {
		// Only NORMAL can show the button, and only while the GUI is shown. The other two states
		// keep it disabled but change the far name colour.
		switch (_state) {
			case State.NORMAL :
				EnableConquerButton(showingGUI);	
				if (farName != null) {
					farName.SetColor(farNameColorNormal);
				}
				break;
			case State.CONQUERING :
				EnableConquerButton(false);
				if (farName != null) {
					farName.SetColor(farNameColorConquering);
				}
				break;
			case State.CONQUERED :
				EnableConquerButton(false);
				if (farName != null) {
					farName.SetColor(farNameColorConquered);
				}
				break;
		}
		
		// The rotator follows the renderer flag set just above, so it runs exactly when the button
		// is visible.
		conquerButtonRotator.enabled = IsConquerButtonEnabled();
		
		foreach (EZScreenPlacement star in stars) {
			star.gameObject.renderer.enabled = showingGUI;
			star.gameObject.GetComponent<RotateTowardsUICamera>().enabled = showingGUI;
			// Star colliders are switched off on every refresh, whatever the state.
			star.collider.enabled = false;
		}
		
		nameText.renderer.enabled = showingGUI;
		nameTextRotator.enabled = showingGUI;
	}
	
	public void HandleConquerButton() {
		GADebug.Log("Conquer button pressed. Sending message.", GADebug.Set.Common);
		Dictionary<object,object> eventParams = new Dictionary<object,object>();
		eventParams["player"] = PlayerController.instance.name;
		eventParams["outpost"] = this.name;
		
		FeralEvent ev = new FeralEvent("conquer", "cast", eventParams);
		Talker.instance.SendMsg(ev);
	}
}
