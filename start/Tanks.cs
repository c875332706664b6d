using UnityEngine;

/// <summary>
/// The tank prefabs that the server's "goadd" names, with the children and components the game's
/// scripts look up; their art is blank.
/// </summary>
public static class Tanks
{
    public static void Register()
    {
    }
}
