/*
 * Keeps one hidden, inactive copy of each loaded resource, keyed by resource name and parented
 * under this manager, and builds empty static containers that carry an LODObject. CreateLODMesh
 * loads and instantiates a resource only on the first request for its name. Later requests with
 * the same name reuse the stored entry. Awake publishes one instance through the static field.
 */
using UnityEngine;
using System.Collections.Generic;

public class LODMeshManager : MonoBehaviour
{
    public static LODMeshManager instance = null;

    /// <summary>
    /// Maps a resource name to its hidden template. CreateLODMesh fills one entry per distinct
    /// name.
    /// </summary>
    private Dictionary<string, LODMesh> lodMeshes = new Dictionary<string, LODMesh>();
    private List<LODObject> registeredObjects = new List<LODObject>();

    void Awake()
    {
        // A second manager logs an error and leaves the first one as the instance.
        if (instance != null)
        {
            GADebug.Error("Multiple instances of LODMeshManager.");
            return;
        }

        instance = this;
    }

    public GameObject CreateLODMesh(string resourceName, string propName, Transform parent, Vector3 position, Quaternion localRotation, Vector3 localScale)
    {
        LODMesh lodMesh;
        if (!lodMeshes.ContainsKey(resourceName))
        {
            GameObject go = Instantiate(ResourceSystem.Load(resourceName)) as GameObject;
            go.active = false;
            
            lodMesh = new LODMesh();
            lodMesh.go = go;
            lodMesh.renderers = go.GetComponentsInChildren<MeshRenderer>();
            lodMesh.filters = go.GetComponentsInChildren<MeshFilter>();
            // The template and all its children stay inactive, so the copy never renders.
            lodMesh.go.SetActiveRecursively(false);
            lodMesh.go.transform.parent = transform;
            
            lodMeshes[resourceName] = lodMesh;
        }
        else
        {
            lodMesh = lodMeshes[resourceName];
        }

        // The container takes a world position but a local rotation and scale relative to the
        // parent. It is marked static and gets its LODObject last.
        GameObject container = new GameObject(propName);
        container.transform.parent = parent;
        container.transform.position = position;
        container.transform.localRotation = localRotation;
        container.transform.localScale = localScale;
        container.isStatic = true;
        container.AddComponent<LODObject>();

        return container;
    }

    public void RegisterLODObject(LODObject go)
    {
        registeredObjects.Add(go);
    }

    public void UnregisterLODObject(LODObject go)
    {
        registeredObjects.Remove(go);
    }

    public struct LODMesh
    {
        public GameObject go;
        public MeshRenderer[] renderers;
        public MeshFilter[] filters;
    }
}
