/*
 * Caches a prop's child mesh renderers on Awake and enters the prop into LODGrid's props under its
 * id on Start. SetRendering then switches all cached renderers on or off together.
 */
using UnityEngine;

public class LODObject : MonoBehaviour
{
    public bool render;
    public MeshRenderer[] renderers;

    public uint id;

    public string assetName;

    void Awake()
    {
        renderers = GetComponentsInChildren<MeshRenderer>();
    }

    void Start()
    {
        LODGrid.instance.props[id] = this;
    }

    public void SetRendering(bool enabled)
    {
        render = enabled;
        foreach (MeshRenderer rend in renderers)
        {
            rend.enabled = enabled;
        }
    }
}
