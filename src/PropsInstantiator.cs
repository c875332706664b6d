using UnityEngine;

/// <summary>
/// How many props may be placed per frame; MapPopulator loosens it while the map loads.
/// </summary>
public class PropsInstantiator : MonoBehaviour
{
    public static int numPropsPerFrame = 10;
}
