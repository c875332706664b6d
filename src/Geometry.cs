using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// Placeholder until the map geometry is written.
public class Geometry : MonoBehaviour
{
    public static int maxGeometriesPerFrame = -1;
    public static int maxElementsPerFrame = -1;

    public int tileX;
    public int tileY;
    public string debugUrl;

    public void AddGeometry(Dictionary<object, object> data)
    {
    }

    public IEnumerator GenerateMeshes()
    {
        yield break;
    }
}
