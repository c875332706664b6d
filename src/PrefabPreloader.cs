/*
 * Keeps the first instance as a static singleton, and can instantiate and then immediately destroy
 * each listed prefab.
 */
using UnityEngine;

public class PrefabPreloader : MonoBehaviour
{
    public GameObject[] preloadablePrefabs;

    public static PrefabPreloader instance = null;

    void Awake()
    {
        // A later duplicate only logs an error, leaving the first instance in place.
        if (instance != null)
        {
            GADebug.Error("Multiple instances of PrefabPreloader!");
            return;
        }

        instance = this;
    }

    public void PreloadPrefabs()
    {
        foreach (GameObject go in preloadablePrefabs)
        {
            Object clone = Instantiate(go);
            Destroy(clone);
        }
    }
}
