using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This garageview etc also shouldn't be in the same hierarchy as the menu because
/// we would like to enable/disable the menu and the garage separately.
/// </summary>

public class GarageTanksListManager : MonoBehaviour
{
	private PlayerInfo playerInfo;

	public GameObject tankContainer;
	
	// This will contain the list of all TankInfo objects in the game.
	private List<TankInfo> tanksList = new List<TankInfo>();
	
	// currentTank is only different from null when a tank is fully loaded.
	public TankInfo currentTank = null;
	// index in the tanksList of the currentTank
	private int currentTankIndex = -1;

	// Stand the tank container is attached to and rotated with
	public GameObject garageStand;
	public float rotationSpeed = 0.6f;
	
	// Public because they are used in the inspector
	public SpriteText[] upgradeNameLabel   = new SpriteText[TankInfo.UPGRADE_COUNT];
	public SpriteText[] upgradeCostLabel   = new SpriteText[TankInfo.UPGRADE_COUNT];
	public UIProgressBar [] upgradeLevelBar = new UIProgressBar[TankInfo.UPGRADE_COUNT];
	public UIButton [] upgradeButton      = new UIButton[TankInfo.UPGRADE_COUNT];
	public UIButton [] upgradeBackground  = new UIButton[TankInfo.UPGRADE_COUNT];
	public UIButton actionButton;
	public UIButton playButton;

	public UIButton moveLeftButton;
	public UIButton moveRightButton;

	public UIButton settingsButton;
	public SpriteText tankNameLabel;
	public SpriteText tankCostLabel;

	enum Direction { Right = 1, Left = -1 }

	private Dialog dialogObject;

	private void Start()
	{
		if (playButton == null)
		{
			GADebug.Error("GarageTanksListManager::Start: playButton == null");
		}
		if (tankContainer == null)
		{
			GADebug.Error("GarageTanksListManager::Start: tankContainer == null");
		}		
		if (actionButton == null)
		{
			GADebug.Error("GarageTanksListManager::Start: actionButton == null");
		}		
		if (moveLeftButton == null)
		{
			GADebug.Error("GarageTanksListManager::Start: moveLeftButton == null");
		}		
		if (moveRightButton == null)
		{
			GADebug.Error("GarageTanksListManager::Start: moveRightButton == null");
		}	
		if (settingsButton == null)
		{
			GADebug.Error("GarageTanksListManager::Start: settingsButton == null");
		}	
		if (tankNameLabel == null)
		{
			GADebug.Error("GarageTanksListManager::Start: tankNameLabel == null");
		}	
		if (tankCostLabel == null)
		{
			GADebug.Error("GarageTanksListManager::Start: tankCostLabel == null");
		}	

		playerInfo = GameObject.Find("Player Info").GetComponent<PlayerInfo>();
		if (playerInfo == null)
		{
			GADebug.Error("GarageTanksListManager::Start: No PlayerInfo Component in Player Info GO"); 
		}
		if (garageStand == null)
		{
			GADebug.Error("GarageTanksListManager::Start: garageStand==null");
		}

		// Reparenting the container to the stand makes the stand's rotation in Update spin
		// whichever tank is shown; the container sits at the stand's origin.
		tankContainer.transform.parent        = garageStand.transform;
		tankContainer.transform.localPosition = Vector3.zero;
		tankContainer.transform.localRotation = Quaternion.identity;
	}

	public void Show()
	{
		settingsButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		tankContainer.active = true;
		// Does nothing while currentTankIndex is -1, that is before any tank is loaded or after
		// Clear.
		ShowTank(currentTankIndex);
	}

	public void Hide()
	{
		tankContainer.SetActiveRecursively(false);
	}

	// Remove all tank models from the tankContainer and clear all internal lists.
	public void Clear()
	{
		// Remove all GameObject children of tankContainer.
		ArrayList children = new ArrayList();
		// GetComponentsInChildren includes the container's own Transform, so it is filtered out
		// below to keep the container alive.
		Component [] transforms = tankContainer.GetComponentsInChildren(typeof(Transform));
		foreach (Transform child in transforms)
		{
			if (child.gameObject != tankContainer)
			{
				children.Add( child.gameObject );
			}
		}
		foreach (GameObject child in children)
		{
			Destroy(child);
		}
		
		// Clear lists.
		tanksList.Clear();
		currentTank = null;
		currentTankIndex = -1;
		// Closes a pending upgrade dialog so its confirm callback cannot fire against a cleared
		// list.
		if (dialogObject != null)
		{
			dialogObject.ForceClose();
		}

		BlinkUIButton actionButtonBlink = actionButton.gameObject.GetComponent<BlinkUIButton>();
		if (actionButtonBlink != null)
		{
			Destroy(actionButtonBlink);
		}
	}
	
	/// <summary>
	/// Slot index of the upgrade awaiting confirmation; -1 means none, and the send step then does
	/// nothing.
	/// </summary>
	private int chosenUpgrade = -1;
	
	/// <summary>
	/// PurchaseUpgrade1 to 4 differ only in the slot index 0 to 3; each opens a confirmation dialog
	/// whose confirm calls SendUpgradePurchaseMessage on this object.
	/// </summary>
	public void PurchaseUpgrade1()
	{
		chosenUpgrade = 0;
		string message = GALocalization.Get("Upgrade following item:") + " " + currentTank.upgradeName[0];
		GameObject dialog = Dialog.Show(message, string.Empty, true, true, this, "SendUpgradePurchaseMessage", null, null);
		dialogObject = dialog.GetComponent<Dialog>();
	}
	
	public void PurchaseUpgrade2()
	{
		chosenUpgrade = 1;
		string message = GALocalization.Get("Upgrade following item:") + " " + currentTank.upgradeName[1];
		GameObject dialog = Dialog.Show(message, string.Empty, true, true, this, "SendUpgradePurchaseMessage", null, null);
		dialogObject = dialog.GetComponent<Dialog>();
	}
	
	public void PurchaseUpgrade3()
	{
		chosenUpgrade = 2;
		string message = GALocalization.Get("Upgrade following item:") + " " + currentTank.upgradeName[2];
		GameObject dialog = Dialog.Show(message, string.Empty, true, true, this, "SendUpgradePurchaseMessage", null, null);
		dialogObject = dialog.GetComponent<Dialog>();
	}
	
	public void PurchaseUpgrade4()
	{
		chosenUpgrade = 3;
		string message = GALocalization.Get("Upgrade following item:") + " " + currentTank.upgradeName[3];
		GameObject dialog = Dialog.Show(message, string.Empty, true, true, this, "SendUpgradePurchaseMessage", null, null);
		dialogObject = dialog.GetComponent<Dialog>();
	}

	/// <summary>
	/// Called by name from the dialog; the chosen upgrade id is read from whichever tank is current
	/// at confirm time.
	/// </summary>
	private void SendUpgradePurchaseMessage()
	{
		if (chosenUpgrade != -1)
		{
			FeralEvent evt = new FeralEvent("game_content_purchase", "cast");
			evt.data["type"] = "purchase_upgrade";
			evt.data["upgrade_id"] = currentTank.upgradeId[chosenUpgrade];
			Talker.instance.SendMsg(evt);
		}
		
		// Reset after sending so a repeated callback cannot send the same purchase twice.
		dialogObject = null;
		chosenUpgrade = -1;
	}

	private void UpgradePurchaseCancelled()
	{
		dialogObject = null;
		chosenUpgrade = -1;
	}

	// Function executed when you click on the Purchase button.
	public void PurchaseTank()
	{
		string message = GALocalization.Get("Unlock tank:") + " " + currentTank.tankName;
		Dialog.Show(message, string.Empty, true, true, this, "SendTankPurchaseMessage", null, null);
	}
	
	// Function executed after you have confirmed that you want to buy the tank.
	private void SendTankPurchaseMessage()
	{
		// The vehicle id sent is the TankInfo GameObject name, not the displayed tankName.
		FeralEvent evt = new FeralEvent("game_content_purchase", "cast");
		evt.data["type"] = "purchase_tank";
		evt.data["vehicle_id"] = currentTank.name;
		Talker.instance.SendMsg(evt);		
	}
	
	// This function is executed after a TankInfo has been added to the list.
	private void TankInfoAdded(TankInfo tankInfo)
	{
		LoadTank(tankInfo);
	}
	
	// This function is executed after a TankInfo has been removed from the list.
	private void TankInfoRemoved(TankInfo tankInfo)
	{
	}
	
	/// <summary>
	/// Only the displayed tank needs its UI refreshed; updates for other tanks are ignored here.
	/// </summary>
	private void TankUpgradesUpdated(TankInfo tankInfo)
	{
		if (tankInfo == currentTank)
		{
			UIUpdateCurrentUpgrades();
			FixTankParent(tankInfo); // Very important otherwise there are multiple tanks displaying
		}
	}
	
	// This functions is executed after a TankInfo has been updated.
	private void TankInfoUpdated(TankInfo tankInfo)
	{
		if (tankInfo == currentTank)
		{
			UIUpdateCurrentTank();
			FixTankParent(tankInfo); // Very important otherwise there are multiple tanks displaying
		}
	}

	/// <summary>
	/// Puts the tank back under the container if something moved it, so it is rotated, hidden and
	/// cleared with the rest.
	/// </summary>
	private void FixTankParent(TankInfo tankInfo)
	{
		GADebug.Log("FixTankParent");
		if (tankInfo.gameObject.transform.parent != tankContainer.transform)
		{
			tankInfo.gameObject.transform.parent = tankContainer.transform;
			tankInfo.gameObject.transform.localPosition = Vector3.zero;
		}
	}
	
	// Move tanks in the list to the left.
	private void MoveTanksLeft()
	{
		MoveInList(Direction.Left);
	}

	// Move tanks in the list to the right.
	private void MoveTanksRight()
	{
		MoveInList(Direction.Right);
	}

	private void UnlockTank()
	{
		GADebug.Log("GarageTanksListManager::UnlockTank");
		PurchaseTank();
	}

	private void UpgradeTank()
	{
		GADebug.Log("GarageTanksListManager::UpgradeTank");
		UIUpdateCurrentUpgrades();
		GameController.instance.ShowUpgradeScreen();
	}


	// Change selected tank to left or right in tank list.
	private void MoveInList(Direction direction)
	{
		// Hide happens before the index moves; at either end the index stays put and the same tank
		// is shown again.
		HideTank(currentTankIndex);

		if (direction == Direction.Right)
		{
			if (currentTankIndex + 1 < tanksList.Count)
			{
				currentTankIndex = currentTankIndex + 1;
			}
		}
		else if (direction == Direction.Left)
		{
			if (currentTankIndex - 1 >= 0)
			{
				currentTankIndex = currentTankIndex - 1;
			}
		}

		ShowTank(currentTankIndex);
	}

	// Take given TankInfo and load its tank graphic
	private void LoadTank(TankInfo tankInfo)
	{
		// If the model fails to load, the TankInfo is never added to the list and so can never be
		// browsed to.
		string resourceName = tankInfo.modelName;
		Object resource = ResourceSystem.Load(resourceName);
		if (resource != null)
		{
			tankInfo.transform.parent = tankContainer.transform;
			tankInfo.transform.position = tankContainer.transform.position;
			tankInfo.gameObject.layer = tankContainer.layer;

			GameObject tank = Instantiate(resource) as GameObject;
			Utils.SetTankColors(tank, tankInfo.tankColor);
			tank.name = "Model";
			tank.transform.position = tankInfo.transform.position;
			tank.transform.parent = tankInfo.transform;
			tank.layer = tankInfo.gameObject.layer;
			
			// Make children adopt parents layer
			Transform []  children = tank.GetComponentsInChildren<Transform>();
			foreach (Transform child in children)
			{
				child.gameObject.layer = tankInfo.gameObject.layer;
			}

			tanksList.Add( tankInfo );
			
			// Deactivated straight after adding so only one tank is visible at a time.
			tankInfo.gameObject.SetActiveRecursively(false);
			// The first load selects and shows the first tank; later tanks stay hidden and the
			// selection stays where the user browsed.
			if (tanksList.Count == 1)
			{
				currentTankIndex = 0;
				ShowTank(currentTankIndex);
			}
		}
		else
		{
			GADebug.Error("GarageTanksListManager::LoadTank Could not load asset: " + resourceName);
		}
	}

	private void ShowTank(int tankIndex)
	{
		if (tankIndex >= 0 && tankIndex < tanksList.Count)
		{
			TankInfo tankInfo = tanksList[tankIndex];
			currentTank = tankInfo;
			tankInfo.gameObject.SetActiveRecursively(true);
			UIUpdateCurrentTank();
		}
	}

	private void HideTank(int tankIndex)
	{
		if (tankIndex >= 0 && tankIndex < tanksList.Count)
		{
			TankInfo tankInfo = tanksList[tankIndex];
			tankInfo.gameObject.SetActiveRecursively(false);
		}
	}



	private void UIUpdateCurrentUpgrades()
	{
		if (currentTank != null && playerInfo != null)
		{
			for(int i=0; i<TankInfo.UPGRADE_COUNT; i++)
			{
				// Update name, cost / level of upgrade
				if (currentTank.upgradeName[i] == null)
				{
					currentTank.upgradeName[i] = string.Empty;
				}

				UIShowUpgrade(i, true);

				upgradeNameLabel[i].Text = currentTank.upgradeName[i];

				string formattedCost = string.Format("{0:C}", currentTank.upgradeCost[i]);

				upgradeCostLabel[i].Text = formattedCost;

				// The bar fills as level / 5, so level 2 gives 0.4; a maxed slot is forced to
				// full.
				float barValue = 0;
				float level = currentTank.upgradeLevel[i];
				float max  = 5;
				barValue       =  level / max;
	
				if (level == TankInfo.MAX_RANK_REACHED)
				{
					barValue = 1;
					upgradeButton[i].SetControlState(UIButton.CONTROL_STATE.DISABLED);
					upgradeButton[i].gameObject.renderer.enabled = false;
					upgradeButton[i].Text = string.Empty;
					upgradeCostLabel[i].Text = GALocalization.Get("MAX");
					upgradeCostLabel[i].SetColor(Color.yellow);
				}
				else if (level == TankInfo.NO_UPGRADE_FOR_SLOT)
				{
					upgradeNameLabel[i].Text = "N/A";
					upgradeBackground[i].SetControlState(UIButton.CONTROL_STATE.DISABLED);
					UIShowUpgrade(i, false);
				}
				// Update button state, enabled or disabled depending on if we have enough money
				else if (playerInfo.moneyAmount < currentTank.upgradeCost[i])
				{
					// Disabled, players does not have enough money
					upgradeButton[i].SetControlState(UIButton.CONTROL_STATE.DISABLED);
					upgradeBackground[i].SetControlState(UIButton.CONTROL_STATE.DISABLED);
					upgradeCostLabel[i].SetColor(Color.red);
					
					// Half-transparent copy of the play button's text colour marks an unaffordable
					// upgrade.
					Color dimmedColor = playButton.spriteText.Color;
					dimmedColor.a = 0.5f;
					upgradeButton[i].spriteText.Color = dimmedColor;
				}
				else
				{
					// Enabled, player can afford upgrading this
					upgradeButton[i].SetControlState(UIButton.CONTROL_STATE.NORMAL);
					upgradeBackground[i].SetControlState(UIButton.CONTROL_STATE.NORMAL);
					upgradeCostLabel[i].SetColor(Color.white);
					upgradeButton[i].spriteText.Color = Color.white;
				}

				// Update progress bar level
				upgradeLevelBar[i].Value = barValue;
			}
		}
		else
		{
			GADebug.Error("GarageTanksListManager::UpdateCurrentUpgrades: currentTank == " + currentTank + " playerInfo ==" + playerInfo);
		}
	}

	private void UIUpdateCurrentTank()
	{
		// Nothing to show until a tank has been loaded and selected.
		if (currentTank == null)
		{
			return;
		}
		tankNameLabel.Text = currentTank.tankName;

		// First update locked state for tank if we are changing tanks.
		actionButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);

		playButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		playButton.Text = GALocalization.Get("PLAY");

		if (currentTank.locked)
		{
			// Display cost if it is locked.
			string formattedCost = string.Format("{0:C}", currentTank.tankCost);
			tankCostLabel.Text = formattedCost;
			tankCostLabel.gameObject.renderer.enabled = true;
			tankCostLabel.SetColor(Color.white);
			Color dimmedColor  = playButton.spriteText.Color;
			dimmedColor.a = 0.5f;

			// Show unlock button if it is locked
			actionButton.Text = GALocalization.Get("UNLOCK");
			// The button's target is switched by name between UnlockTank and UpgradeTank depending
			// on the lock state.
			actionButton.methodToInvoke = "UnlockTank";
			
			// Check to see if we can unlock it or not
			if (playerInfo.moneyAmount < currentTank.tankCost)
			{
				// Disable unlocking button
				tankCostLabel.SetColor(Color.red);
				actionButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
				actionButton.spriteText.Color = dimmedColor;
			}
			else
			{
				actionButton.spriteText.Color = Color.white;
			}
			
			playButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			playButton.Text = GALocalization.Get("LOCKED");
			playButton.spriteText.Color = dimmedColor;
		}
		else
		{
			actionButton.Text = GALocalization.Get("UPGRADE");
			actionButton.methodToInvoke = "UpgradeTank";
			tankCostLabel.gameObject.renderer.enabled = false;

			playButton.spriteText.Color = Color.white;
			actionButton.spriteText.Color = Color.white;
		}

		moveLeftButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		moveRightButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);

		// Arrow buttons are disabled at the list ends; with one tank both are disabled.
		if (currentTankIndex == 0)
		{
			moveLeftButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		}
		if (currentTankIndex+1 == tanksList.Count)
		{
			moveRightButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		}
		
	}

	/// <summary>
	/// Shows or hides every visual part of an upgrade slot and enables its button only when shown.
	/// </summary>
	private void UIShowUpgrade(int i, bool enabled)
	{
		upgradeButton [i].gameObject.renderer.enabled = enabled;
		upgradeButton [i].spriteText.gameObject.renderer.enabled = enabled;
		if (!enabled)
		{
			upgradeButton[i].Text = string.Empty;
			upgradeButton[i].SetControlState(UIButton.CONTROL_STATE.DISABLED);
		}
		else
		{
			upgradeButton[i].Text = GALocalization.Get("UPGRADE");
			upgradeButton[i].SetControlState(UIButton.CONTROL_STATE.NORMAL);
		}
		upgradeCostLabel [i].gameObject.renderer.enabled = enabled;
		upgradeLevelBar [i].gameObject.renderer.enabled = enabled;
	}
	
	private void Update ()
	{
		if (currentTank != null && tankContainer.active)
		{
			// Rotate the current model
			Vector3 upAxis = new Vector3(0,1,0);
			// Rotates the stand, the container's parent, so this relies on the reparenting done in
			// Start.
			tankContainer.transform.parent.RotateAroundLocal(upAxis, rotationSpeed * Time.deltaTime);
		}
	}
}
