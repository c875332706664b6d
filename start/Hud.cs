using UnityEngine;

/// <summary>
/// The in-game HUD: the player's "Health Bar" and the battle controls, under "Ingame GUI Panel".
/// </summary>
public static class Hud
{
    public static void Build(Transform ui)
    {
        GameObject panel = Ui.Node("Ingame GUI Panel", ui);
        Ui.Bar("Health Bar", panel.transform, -330f, -290f, 240f, 16f).Value = 1f;
    }
}
