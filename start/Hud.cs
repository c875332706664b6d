using UnityEngine;

/// <summary>
/// The in-game HUD under "Ingame GUI Panel": the player's "Health Bar", the five ability buttons
/// (their AbilityButtonHandler sits on the world, so that the abilities the server adds under the
/// player's tank reach it), the target marker and the PvP info.
/// </summary>
public static class Hud
{
    public static void Build(Transform ui, Transform world)
    {
        Transform panel = Ui.Node("Ingame GUI Panel", ui).transform;
        Ui.Bar("Health Bar", panel, -330f, -290f, 240f, 16f).Value = 1f;

        AbilityButtonHandler handler = world.gameObject.AddComponent<AbilityButtonHandler>();
        for (int i = 0; i < handler.abilityButtons.Length; i++)
        {
            float x = 80f + 90f * i;
            UIButton button = Ui.Button("Ability Button " + (i + 1), panel, x, -270f, "", handler, "HandleAbilityButton" + (i + 1));
            button.SetControlState(UIButton.CONTROL_STATE.DISABLED);
            AbilityButton ability = button.gameObject.AddComponent<AbilityButton>();
            ability.button = button;
            ability.nameLabel = Ui.Label("Ability Name " + (i + 1), panel, x, -230f);
            ability.ammoLabel = Ui.Label("Ability Ammo " + (i + 1), panel, x, -300f);
            ability.icon = Ui.Add<AutoSprite>("Ability Icon " + (i + 1), button.transform);
            ability.buttonCooldownbar = Ui.Add<ButtonCooldownbar>("Ability Cooldown " + (i + 1), button.transform);
            ability.buttonCooldownbar.progressBar = Ui.Bar("Ability Cooldown Bar " + (i + 1), ability.buttonCooldownbar.transform, 0f, 0f, 80f, 6f);
            ability.buttonCooldownbar.progressBar.Hide(true);
            handler.abilityButtons[i] = ability;
        }

        // The target marker: TargetSelection hides it as it wakes and places it on the screen;
        // PlayerController hides it when the player's tank goes.
        AutoSprite marker = Ui.Add<AutoSprite>("Target Selection", panel);
        marker.renderCamera = Ui.camera;
        marker.Setup(48f, 48f);
        marker.gameObject.AddComponent<EZScreenPlacement>().renderCamera = Ui.camera;
        marker.gameObject.AddComponent<BoxCollider>();
        marker.gameObject.AddComponent<TargetSelection>();

        PVPInfo pvp = Ui.Add<PVPInfo>("PVP Info", panel);
        pvp.ourScoreLabel = Ui.Label("Our Score Label", pvp.transform, -300f, 290f);
        pvp.theirScoreLabel = Ui.Label("Their Score Label", pvp.transform, 300f, 290f);
        pvp.roundTimeLabel = Ui.Label("Round Time Label", pvp.transform, 0f, 290f);
        pvp.victoryLabel = Ui.Label("Victory Label", pvp.transform, 0f, 100f);
        pvp.fundsLabel = Ui.Label("Funds Label", pvp.transform, 0f, 60f);
    }
}
