/*
 * Visual check of line-against-wall collision: each frame the p1 to p2 segment is tested through
 * CollisionData and drawn in the Scene view, red with a blue cross at the reported contact, or
 * white when clear.
 */
using UnityEngine;

public class CollisionsTest : MonoBehaviour
{
    public Vector3 p1 = new Vector3(0, 0, 0);
    public Vector3 p2 = new Vector3(1, 0, 0);
    
    void Start()
    {
        
    }
    
    void Update()
    {
        float collisionX = 0;
        float collisionY = 0;
        // Only x and z are passed, so the y of p1 and p2 is ignored and collisionY holds a z
        // coordinate.
        bool collision = CollisionData.DoesLineCollide(p1.x, p1.z, p2.x, p2.z, ref collisionX, ref collisionY, 1);
        
        if(collision)
        {
            Debug.DrawLine(p1, p2, Color.red);
            Debug.DrawLine(new Vector3(collisionX - 0.1f, 0, collisionY), new Vector3(collisionX + 0.1f, 0, collisionY), Color.blue);
            Debug.DrawLine(new Vector3(collisionX, 0, collisionY - 0.1f), new Vector3(collisionX, 0, collisionY + 0.1f), Color.blue);
        }
        else
        {
            Debug.DrawLine(p1, p2, Color.white);
        }
    }
}
