using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The props placed on the map, by id.
/// </summary>
public class LODGrid : MonoBehaviour
{
    public static LODGrid instance = null;

    public Dictionary<uint, LODObject> props = new Dictionary<uint, LODObject>();

    void Awake()
    {
        instance = this;
    }

    public void RemoveProp(uint id)
    {
        props.Remove(id);
    }
}
