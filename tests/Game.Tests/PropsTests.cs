using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Props: the start's level, session and map, logged in and past the loading screen; the server places
/// props on the map and drives the player's tank into them.
/// </summary>
public class PropsTests : IDisposable
{
    readonly Play play = Play.OnTheStartMap();

    public void Dispose()
    {
        play.Dispose();
    }

    static string Number(double value)
    {
        return value.ToString("0.0#########", CultureInfo.InvariantCulture);
    }

    /// <summary>A prop as the server places it on the map (an id of 128 or more reads back as the uint LODObject.id is).</summary>
    static string Prop(uint id, string name, Vector3 at)
    {
        return "{ \"_cmd\": \"goadd\", \"_type\": \"cast\", \"_id\": \"" + id + "\", \"id\": \"[Props/" + name + "]" + name + " " + id + "\", \"parent\": \"World\", " +
               "\"components\": { \"Transform\": { \"localPosition\": [" + Number(at.x) + ", 0.0, " + Number(at.z) + "] }, " +
               "\"LODObject\": { \"id\": " + id + ", \"assetName\": \"Prefabs/Props/" + name + "\" } } }";
    }

    [Fact]
    public void ATankDrivingIntoPropsReleasesThemToThePool()
    {
        // A bush, then a tree, on the tank's way south-west over the park.
        Vector3[] path = { new Vector3(-0.2f, 0f, -0.1f), new Vector3(-0.4f, 0f, -0.2f) };
        play.server.SendJson(Prop(1001, "Bush", path[0]));
        play.server.SendJson(Prop(1002, "Tree", path[1]));
        LODGrid grid = LODGrid.instance;
        Assert.True(play.Until(() => grid.props.ContainsKey(1001) && grid.props.ContainsKey(1002)));
        GameObject bush = grid.props[1001].gameObject, tree = grid.props[1002].gameObject;

        string points = string.Join(", ", path.Select(p => Location.UnityToWorld(p)).Select(w => Number(w.x) + ", " + Number(w.y)));
        play.server.SendJson("{ \"_cmd\": \"gomodify\", \"_type\": \"cast\", \"_id\": \"100\", \"id\": \"Player Tank\", " +
                             "\"components\": { \"VehicleController\": { \"movePath\": [" + points + "] } } }");
        Assert.True(play.Until(() => PropsObjectPool.instance.pooledProps.Contains(bush) && PropsObjectPool.instance.pooledProps.Contains(tree)));
        Assert.False(bush.activeInHierarchy || tree.activeInHierarchy || grid.props.ContainsKey(1001) || grid.props.ContainsKey(1002));

        // The bush's flattened copy is lower, the bush's own mesh is not; the tree's copy falls with
        // its forward along the tank's down, and can't be hit again.
        GameObject flat = GameObject.Find("Instantiated Bush(Clone)"), fallen = GameObject.Find("Instantiated Tree(Clone)");
        Assert.True(flat.GetComponent<MeshFilter>().sharedMesh.vertices.Max(v => v.y) < bush.GetComponent<MeshFilter>().sharedMesh.vertices.Max(v => v.y));
        Assert.True(Vector3.Distance(flat.transform.position, bush.transform.position) < 0.001f);
        Assert.True(play.Until(() => fallen.GetComponent<ObjectFall>() == null));
        Assert.True(Vector3.Distance(fallen.transform.forward, -PlayerController.instance.playerTank.transform.up) < 0.01f);
        Assert.False(fallen.collider.enabled || fallen.GetComponent<PropsCollider>() != null);
    }
}
