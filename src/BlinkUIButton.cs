using UnityEngine;

/// <summary>
/// A blinking mark on a button; GarageTanksListManager removes it when the list is cleared.
/// </summary>
public class BlinkUIButton : MonoBehaviour
{
}
