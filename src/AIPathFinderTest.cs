/*
 * Test harness that reuses or adds an AIPathFinder on this object, then retargets it from keys: P
 * aims it at the player object, O at the position Location.UnityToWorld gives for the Unity
 * origin.
 */
using UnityEngine;

public class AIPathFinderTest : MonoBehaviour
{
    private AIPathFinder pf;

    void Start()
    {
        if (GetComponent<AIPathFinder>() == null)
        {
            pf = gameObject.AddComponent<AIPathFinder>();
        }
        else
        {
            pf = GetComponent<AIPathFinder>();
        }
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.P))
        {
            pf.targetObject = PlayerController.instance.gameObject;
        }
        else if(Input.GetKeyDown(KeyCode.O))
        {
            pf.targetPos = Location.UnityToWorld(Vector3.zero);
        }
    }
}
