/*
 * Drives a tank's health bar. The player's own tank uses the shared HUD bar, found by name, and
 * any other tank gets a friend or enemy bar prefab, created under it and placed above it on screen
 * each frame. StatsUpdated turns the amount and max fields into a 0–1 target, and Update snaps the
 * bar to that target. When the player's bar drops, a coroutine briefly stretches it vertically and
 * eases it back.
 */
using UnityEngine;
using System.Collections;

// Should perhaps not be derived from StatsBase, but rather just listen to changes in statsinfo.
public class Health : StatsBase
{
	/// <summary>
	/// Length in seconds of the pulse played when the player's health drops.
	/// </summary>
	private const float healthAnimationTime = 1.0f;
	
	public UIProgressBar progressBar;
	public GameObject healthBarObject;
	public EZScreenPlacement healthBarScreenPlacement;
	public float healthAnimationSmoothing = 0.25f;
	
	public Vector3 healthBarPosOffset = new Vector3(0, 60, 0);
	
	// targetValue is the value that the progress bar should end up on.
	private float targetValue;
	/// <summary>
	/// Vertical scale the pulse starts from before it eases back to origScale.
	/// </summary>
	private const float healthBarScale = 2f;
	
	/// <summary>
	/// True for the player's own tank; it picks the HUD bar over a per-tank bar, enables pulses and
	/// keeps the bar from being destroyed.
	/// </summary>
	private bool hasPlayerController;
	// The bar's scale before any pulse, so that overlapping pulses all end on it.
	private Vector3 origScale;
	
	private void Start()
	{
		hasPlayerController = (GetComponent<PlayerController>() != null);
		
		if (!hasPlayerController)
		{
			// With no player controller in the scene, every other tank gets the enemy bar.
			bool isFriend = PlayerController.instance != null &&
							Shooting.isSameTeam(PlayerController.instance.gameObject, gameObject);
			
			string prefabName;
			if (isFriend)
				prefabName = "Prefabs/Healthbar_friend";
			else
				prefabName = "Prefabs/Healthbar_enemy"; // Use "enemy" healthbars for all enemy players.
			
			Object healthBarPrefab = ResourceSystem.Load(prefabName);
			if (healthBarPrefab != null)
			{
				healthBarObject = Instantiate(healthBarPrefab) as GameObject;
				healthBarObject.transform.parent = transform;
				
				progressBar = healthBarObject.GetComponent<UIProgressBar>();
				
				healthBarScreenPlacement = healthBarObject.GetComponent<EZScreenPlacement>();
			}
			else
			{
				GADebug.Error("Healthbar prefab not found!");
			}
		}
		else
		{
			GameObject go = GameObject.Find("Health Bar");
			if (go == null)
			{
				GADebug.Error("Couldn't find HealthBar object!");
			}
			else
			{
				progressBar = go.GetComponent<UIProgressBar>();
				if (progressBar == null)
				{
					GADebug.Error("Uh oh, no UIProgressBar component in Health Bar!");
				}
			}
		}
		
		VehicleController vehicleController = GetComponent<VehicleController>();
		if(vehicleController != null)
		{
            vehicleController.HealthComponentAdded(this);
		}
		
		// The target starts at the bar's current value, so Update does nothing until the first
		// stats change.
		if (progressBar != null)
		{
			targetValue = progressBar.Value;
			origScale = progressBar.transform.localScale;
		}
		
		base.Start();
		
		// Pre-scales the offset by render size over screen size so that LateUpdate's final
		// screen-over-render scaling restores it; e.g. rendering 640 wide on a 1280 screen turns x
		// 60 into 30, which LateUpdate doubles back to 60.
		healthBarPosOffset.x = healthBarPosOffset.x * Configuration.renderWidth / Screen.width;
		healthBarPosOffset.y = healthBarPosOffset.y * Configuration.renderHeight / Screen.height;
	}
	
	// Our health changed in some way. Figure out what value our progress bar should end up on.
	public override void StatsUpdated()
	{
		// A max of zero or less would divide by zero, so the bar reads empty instead; e.g. amount
		// 30 of max 120 gives 0.25.
		if(max > 0)
		{
			targetValue = amount / max;
		}
		else
		{
			targetValue = 0;
		}
	}
	
	private void OnDestroy()
	{
		base.OnDestroy();
		
		// Only a per-tank bar is owned here and destroyed; the shared HUD bar is left in place.
		if (!hasPlayerController)
			Destroy(healthBarObject);
	}
	
	// Let the progress bar display health above this tank.
	private void Update ()
	{
		if ((progressBar != null) && progressBar.Value != targetValue)
		{
			// Only drops on the player's own bar pulse, and each drop starts its own coroutine;
			// overlapping pulses all end on origScale.
			if (hasPlayerController && progressBar.Value > targetValue)
				StartCoroutine(HealthAnimator());
			
			progressBar.Value = targetValue;
		}
	}
	
	private void LateUpdate ()
	{
		// Only per-tank bars have a screen placement, so the HUD bar is never moved here; a bar is
		// hidden while its tank is behind the main camera.
		if(healthBarScreenPlacement != null && GameController.instance.mainCamera.enabled) // Global camera
		{
			if(Utils.IsInFront(GameController.instance.mainCamera.transform, transform))
			{
				healthBarObject.renderer.enabled = true;
				if(healthBarScreenPlacement.renderCamera != null)
				{
					healthBarScreenPlacement.screenPos = GameController.instance.mainCamera.WorldToScreenPoint(transform.position) + healthBarPosOffset;
					
					healthBarScreenPlacement.screenPos.x = healthBarScreenPlacement.screenPos.x * Screen.width / Configuration.renderWidth;
					healthBarScreenPlacement.screenPos.y = healthBarScreenPlacement.screenPos.y * Screen.height / Configuration.renderHeight;
					
					healthBarScreenPlacement.PositionOnScreen();
				}
			}
			else
			{
				healthBarObject.renderer.enabled = false;
			}
		}
	}
	
	private IEnumerator HealthAnimator()
	{
		if (progressBar == null)
			yield break;
		
		float time = 0f;
		while (time < healthAnimationTime)
		{
			// The weight 1-(1-t)^2 is 0, 0.75 and 1 at 0, 0.5 and 1 second, so the change is fast
			// at first and then slows.
			progressBar.gameObject.transform.localScale = Utils.LerpVec3(new Vector3(1.0f, healthBarScale, 1.0f), origScale, 1f - Mathf.Pow(1 - time / healthAnimationTime, 2));
			
			time += Time.deltaTime;
			yield return null;
		}
		
		// The loop can exit with the weight just short of 1, so the exact original scale is set
		// here.
		progressBar.gameObject.transform.localScale = origScale;
	}
	
}
