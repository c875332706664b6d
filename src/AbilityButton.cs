/*
 * Drives one on-screen ability button. SetAbility binds an Ability and refreshes the labels and
 * state, AbilityUsed spends a use and starts the cooldown, and a coroutine polls the cooldown bar
 * to re-enable the button once the cooldown ends.
 */
using UnityEngine;
using System.Collections;

public class AbilityButton : MonoBehaviour {
	public SpriteText nameLabel;
	public SpriteText ammoLabel;
	public UIButton button;
	public AutoSprite icon;
	public ButtonCooldownbar buttonCooldownbar;
	
	public Ability ability;
	
	bool inRange = true;
	
	void Awake() {
		if(icon==null) {
			GADebug.Error("No icon assigned for AbilityButton!");
		}
		if(button==null) {
			button = GetComponent<UIButton>();
			if(button==null) {
				GADebug.Error("No button assigned for AbilityButton or its GameObject!");
			}
		}
		if(nameLabel==null) {
			GADebug.Error("No nameLabel assigned for AbilityButton!");
		}
		if(ammoLabel==null) {
			GADebug.Error("No ammoLabel assigned for AbilityButton!");
		}
		
		if(buttonCooldownbar==null) {
			GADebug.Error("No buttonCooldownbar assigned for AbilityButton!");
		}
	}
	
	public void SetAbility(Ability ability) {
		this.ability = ability;
		SetAmmoLabel();
		SetAbilityNameLabel();
		UpdateButtonState();
	}
	
	/// <summary>
	/// Sizes the sprite to the texture's pixel width and height. A null icon leaves the previous
	/// texture in place.
	/// </summary>
	public void SetAbilityIcon(Ability ability) {
		if (ability.icon!=null) {
			icon.renderer.material.mainTexture = ability.icon;
			icon.Setup(ability.icon.width,ability.icon.height);
		}
	}
	
	/// <summary>
	/// The decrement goes through the useCount setter, which also sends AbilityUseCountUpdated
	/// upward. Unlimited (-1) is never decremented.
	/// </summary>
	public void AbilityUsed() {
		if(ability.useCount>0) {
			ability.useCount--;
		}
		buttonCooldownbar.SetCooldown(ability.cooldown);
		UpdateButtonState();
		SetAmmoLabel();
		StartCoroutine(DelayedEnableButton());
	}
	
	public void SetAmmoLabel() {
		if(ability.useCount==-1) {
			ammoLabel.Text = "**";
		} else {
			ammoLabel.Text = ""+ability.useCount;
		}
	}
	
	public void SetAbilityNameLabel() {
		if (ability.abilityName!=null) {
			nameLabel.Text = ability.description;
		}
	}
	
	public void ShowNoAmmo() {
	}
		
	/// <summary>
	/// Cooldown takes priority: the button is disabled and its renderer hidden. Otherwise it is
	/// shown, and disabled only when useCount is 0 or the target is out of range, so -1 counts as
	/// available.
	/// </summary>
	public void UpdateButtonState() {
		button.gameObject.renderer.enabled = true;
		if(buttonCooldownbar.cooldown>0) {
			button.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			button.gameObject.renderer.enabled = false;
		} else if(ability.useCount==0 || !inRange) {
			button.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		} else {
			button.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		}
	}
	
	/// <summary>
	/// Polls every 0.2 s, so the button re-enables up to 0.2 s after the cooldown reaches zero.
	/// </summary>
	public IEnumerator DelayedEnableButton() {
		while(buttonCooldownbar.cooldown>0) {
			yield return new WaitForSeconds(0.2f);
		}
		UpdateButtonState();
	}
	
	/// <summary>
	/// Coroutines stop when the GameObject is deactivated, so re-enabling starts the poll again.
	/// This is skipped until SetAbility has bound an ability.
	/// </summary>
	void OnEnable() {
		if(ability!=null) {
			UpdateButtonState();
			StartCoroutine(DelayedEnableButton());
		}
	}
	
}
