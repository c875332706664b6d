using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Takes props back when they leave the map, inactive, so they can be used again.
/// </summary>
public class PropsObjectPool : MonoBehaviour
{
    public static PropsObjectPool instance = null;

    public List<GameObject> pooledProps = new List<GameObject>();

    void Awake()
    {
        instance = this;
    }

    public void ReleaseProp(GameObject prop)
    {
        prop.SetActiveRecursively(false);
        prop.transform.parent = transform;
        pooledProps.Add(prop);
    }
}
