/*
 * Binds abilities to the buttons in abilityButtons and turns button presses into "use" cast events
 * sent through Talker. Abilities announce themselves with SendMessageUpwards. AbilityAdded keeps
 * every ability in the abilities list, but binds only assigned abilities whose slot fits a button.
 * Icon and use-count updates are forwarded only to the button currently bound to that ability.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AbilityButtonHandler : MonoBehaviour {
	public static AbilityButtonHandler instance = null;
	
	public AbilityButton[] abilityButtons = new AbilityButton[5];
	public List<Ability> abilities = new List<Ability>();
	
	void Awake() {
		// Make an instance only if there isn't one already.
		if(instance != null) {
			GADebug.Error("Multiple AbilityButtonHandler instances!");
			return;
		}
		instance = this;
	}
	
	void AbilityAdded(object abilityObject) {
		Ability ability = (Ability)abilityObject;
		
		// A slot at or beyond the button count gets no button, so the icon and use-count handlers
		// ignore that ability.
		if (ability.slot<abilityButtons.Length)
		{
			ability.hasButton = true;
		}
		
		abilities.Add(ability);
		// A later assigned ability with the same slot replaces the earlier binding.
		if (ability.isAssigned && ability.hasButton)
		{
			abilityButtons[ability.slot].SetAbility(ability);
		}
	}
	
	void AbilityRemoved(object abilityObject) {
		Ability ability = (Ability)abilityObject;
		
		abilities.Remove(ability);
	}
	
	void AbilityIconUpdated(object abilityObject) {
		Ability ability = (Ability)abilityObject;
		
		// Comparing against the bound ability drops updates from unassigned abilities that share
		// the slot.
		if(ability.hasButton && abilityButtons[ability.slot].ability == ability) {
			abilityButtons[ability.slot].SetAbilityIcon(ability);
		}
	}
	
	void AbilityUseCountUpdated(object abilityObject) {
		Ability ability = (Ability)abilityObject;
		
		if(ability.hasButton && abilityButtons[ability.slot].ability == ability) {
			abilityButtons[ability.slot].SetAmmoLabel();
			abilityButtons[ability.slot].UpdateButtonState();		
		}
	}
		
	/// <summary>
	/// Checks once per frame until the turret is on target, then sends the use with neither target
	/// nor position. Only SELF abilities get a target name that way.
	/// </summary>
	public IEnumerator WaitForUse(Ability ability) {
		while(!PlayerController.IsTurretOnTarget()) {
			yield return null;
		}
		UseAbility(ability,null,null);
	}
	
	/// <summary>
	/// The targets list holds the hit object's name, or the player's name for SELF abilities, or
	/// stays empty. targetX and targetY are added only when a position is given, after conversion
	/// to world coordinates.
	/// </summary>
	public void UseAbility(Ability ability, GameObject target=null, Vector3? targetPosition=null) {
		FeralEvent e = new FeralEvent("use","cast");
		
		List<string> targets = new List<string>();
		if(target!=null) {
			targets.Add(target.name);
		} else if(ability.targetType == "SELF") {
			targets.Add(PlayerController.instance.name);
		}
		string[] targetArray = targets.ToArray();
		
		Dictionary<object,object> data = new Dictionary<object,object>();
		
		data["targets"] = targetArray;
		if(targetPosition!=null) {
			DVector2 pos = Location.UnityToWorld((Vector3)targetPosition);
			data["targetX"] = pos.x;
			data["targetY"] = pos.y;
		}
		data["ability"] = ability.abilityName;
		
		e.data=data;
		Talker.instance.SendMsg(e);
	}
		
	public void AbilityButtonPressed(int abilityButtonIndex) {
		if(PlayerController.instance==null || PlayerController.instance.alive==false) {
			return;
		}
		if(abilityButtons.Length <= abilityButtonIndex) {
			return;
		}
		
		// The DISABLED check below covers both cooldown and out-of-range, since UpdateButtonState
		// sets that state for either case.
		Ability ability = abilityButtons[abilityButtonIndex].ability;
		
		if(ability==null) {
			GADebug.Error("Tried to use an ability that is null!");
			return;
		}
		
		// We will notify no ammo
		if(ability.useCount==0) {
			abilityButtons[abilityButtonIndex].ShowNoAmmo();
			return;
		}
		
		// Check cooldown.
		if(abilityButtons[abilityButtonIndex].button.controlState == UIButton.CONTROL_STATE.DISABLED) {
			return;
		}
		
		// Determine the targetting object
		if(ability.targetType == "SELF") {
			UseAbility(ability);
		} else {
			GameObject target = null;
			Vector3? targetPosition = null;
			// Casts along the turret direction. A hit object takes priority over a hit position,
			// and when neither is set no event is sent.
			Shooting.Shoot(
				PlayerController.instance.gameObject,
				PlayerController.GetTurretDirection(),
				out target,out targetPosition);
			
			GADebug.Log ("AbilityButtonPressed("+abilityButtonIndex+")");
			if(target!=null) {
				UseAbility(ability,target);
			} else if(targetPosition!=null) {
				UseAbility(ability,null,targetPosition);
			}
		}
		// Runs even when no event was sent, so the use and the cooldown are still spent locally.
		abilityButtons[abilityButtonIndex].AbilityUsed();
	}
	
	public void ClearCooldowns() {
		foreach(AbilityButton ab in abilityButtons) {
			if(ab.ability!=null) {
				ab.buttonCooldownbar.StopCooldown();
			}
		}
	}
		
	/// <summary>
	/// Each handler maps button N to zero-based index N-1.
	/// </summary>
	void HandleAbilityButton1() {
		AbilityButtonPressed(0);
	}
	void HandleAbilityButton2() {
		AbilityButtonPressed(1);
	}
	void HandleAbilityButton3() {
		AbilityButtonPressed(2);
	}
	void HandleAbilityButton4() {
		AbilityButtonPressed(3);
	}
	void HandleAbilityButton5() {
		AbilityButtonPressed(4);
	}
}
