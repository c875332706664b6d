using UnityEngine;

/// <summary>
/// The props that the server places on the map ("goadd" of "[Props/NAME]..." under "World", with an
/// LODObject whose assetName is the prefab's path, from which PropsCollider loads the flattened or
/// fallen copy); their art is blank.
/// </summary>
public static class Props
{
    public static void Register()
    {
        // A tank drives a bush flat and knocks a tree over.
        Resources.RegisterPrefab("Prefabs/Props/Bush", go => Prop(go, PropsCollider.CollideType.FlattenMesh, 0.04f, 0.03f));
        Resources.RegisterPrefab("Prefabs/Props/Tree", go => Prop(go, PropsCollider.CollideType.Fall, 0.04f, 0.15f));
    }

    static void Prop(GameObject go, PropsCollider.CollideType collideType, float width, float height)
    {
        go.layer = LayerMask.NameToLayer("Props");
        go.AddComponent<MeshFilter>().sharedMesh = Box(go.name, width, height);
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse")) { name = go.name };
        // The trigger fits the mesh.
        go.AddComponent<BoxCollider>().isTrigger = true;
        go.AddComponent<PropsCollider>().collideType = collideType;
    }

    /// <summary>The corners of a box on the ground, its foot a little below it so that the box holds the position of a tank there.</summary>
    static Mesh Box(string name, float width, float height)
    {
        Vector3[] corners = new Vector3[8];
        for (int i = 0; i < 8; i++)
        {
            corners[i] = new Vector3((i & 1) == 0 ? -width / 2 : width / 2, (i & 2) == 0 ? -0.005f : height, (i & 4) == 0 ? -width / 2 : width / 2);
        }
        return new Mesh { name = name, vertices = corners };
    }
}
