using UnityEngine;

/// <summary>
/// The main menu's screens: the garage, the upgrades and the options, wired to their handlers.
/// </summary>
public static class Menus
{
    public static void Build(UIPanelManager menus, GameController controller)
    {
    }
}
