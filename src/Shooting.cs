/*
 * Resolves a hitscan shot on the XZ plane once Awake has set instance; before that Shoot only
 * reports the unobstructed endpoint. The segment from the shooter along direction is tested
 * against a crosswise segment through each opposing target from ShootTargets, the nearest crossed
 * target is kept, and CollisionData then checks for a blocking wall. Results leave through the out
 * parameters, a ShootEffect is spawned on the shooter, and player shots move the camera.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Shooting : MonoBehaviour
{
    /// <summary>
    /// Shot length in world units; direction is not normalised, so its magnitude scales the range.
    /// </summary>
    private const float CHECK_DISTANCE = 20;
    /// <summary>
    /// Base width of each target's hit segment, also reused as the height of the reported hit
    /// point.
    /// </summary>
    private const float TARGET_WIDTH = 0.05f;			// Meters
    
    private static Shooting instance;
    void Awake() { instance = this; }

    /// <summary>
    /// Returns true whenever either object lacks a VehicleController or ObjectInfo, so Shoot never
    /// hits such objects.
    /// </summary>
    public static bool isSameTeam(GameObject a, GameObject b)
    {
        VehicleController vehicleA = a.GetComponent<VehicleController>();
        VehicleController vehicleB = b.GetComponent<VehicleController>();
        if(vehicleA!=null && vehicleB!=null && vehicleA.objectInfo!=null && vehicleB.objectInfo!=null)
        {
            return vehicleA.objectInfo.team == vehicleB.objectInfo.team;
        }
        return true;
    }
    
    public static void Shoot(GameObject shooter, Vector3 direction, out GameObject objectHit, out Vector3? positionHit)
    {
        float shooterAccuracyMultiplier = 1.0f;
        VehicleController shooterVehicle = shooter.GetComponent<VehicleController>();
        if(shooterVehicle!=null)
        {
            shooterAccuracyMultiplier = shooterVehicle.turret.accuracyMultiplier;
        }
        
        objectHit = null;
        Vector3 shipPos = shooter.transform.position;
        // For a shooter at the origin firing along (0,0,1), endPos is (0,0,20).
        Vector3 endPos = shooter.transform.position + direction * CHECK_DISTANCE;
        Vector3 ePos = endPos;
        positionHit = endPos;
        
        // Find the array of objects
        
        if (instance != null)
        {
            List<GameObject> shipTargets = ShootTargets.GetGameObjects();

            float closestDistFromShip = -1;
            
            foreach (GameObject t in shipTargets)
            {
                if (t != shooter)
                {
                    if (!isSameTeam(shooter, t))
                    {
                        // Calculate the perpendicular vector of the direction line
                        Vector3 perpLeft = (Vector3.Cross(shooter.transform.position - t.transform.position, Vector3.up)).normalized * (TARGET_WIDTH * shooterAccuracyMultiplier) * 0.5f;
                        // perpLeft lies across the shooter-to-target line, not the shot direction,
                        // so sL to sR is a segment centred on the target, facing the shooter,
                        // TARGET_WIDTH times the multiplier long; a multiplier of 2 makes it 0.1.
                        Vector3 sL = t.transform.position + perpLeft;
                        Vector3 sR = t.transform.position - perpLeft;
                        
                        if (Collisions.LinesIntersect(shipPos.x, shipPos.z, endPos.x, endPos.z, sL.x, sL.z, sR.x, sR.z))
                        {
                            // Target seems hit
                            // If this is the closest one to the ship yet, the shot hits this
                            
                            float distFromShip = Vector3.Distance(shooter.transform.position, t.transform.position);
                            // Targets are ranked by their centre's distance from the shooter, not
                            // by where the shot crosses them.
                            if (closestDistFromShip < 0 || distFromShip < closestDistFromShip)
                            {
                                closestDistFromShip = distFromShip;
                                objectHit = t;
                            }
                        }
                    }
                }
            }

            
            float hitx = 0;
            float hitz = 0;
            
            if(objectHit!=null)	// Hit an object
            {
                // Is there a wall between the ship and the object?
                bool wallhit = CollisionData.DoesLineCollide(shipPos.x, shipPos.z, objectHit.transform.position.x, objectHit.transform.position.z, ref hitx, ref hitz, 1);
                
                // The wall test stops at the target's centre, so walls behind it don't matter; a
                // blocked shot ends at the wall contact and hits nothing.
                if(wallhit)		// Hit wall between ship and ship
                {
                    objectHit = null;
                    ePos = new Vector3(hitx, TARGET_WIDTH, hitz);
                }
                else
                {
                    ePos = new Vector3(objectHit.transform.position.x, TARGET_WIDTH, objectHit.transform.position.z);
                }
            }
            else
            {
                // Check if the line hits a wall
                bool wallhit = CollisionData.DoesLineCollide(shipPos.x, shipPos.z, endPos.x, endPos.z, ref hitx, ref hitz, 1);
                // A miss travels the full range unless a wall contact is reported along it.
                if(wallhit)
                {
                    ePos = new Vector3(hitx, TARGET_WIDTH, hitz);
                }
            }
            
            positionHit = ePos;
            
            // Instantiate the shoot effect
            
            UnityEngine.Object prefab = ResourceSystem.Load("Prefabs/Effects/ShootEffect");
            GameObject o = GameObject.Instantiate(prefab) as GameObject;
            if(objectHit!=null)
            {
                o.GetComponent<ShootEffect>().hitTarget = objectHit;
            }
            else
            {
                o.GetComponent<ShootEffect>().hitPosition = Location.UnityToWorld(ePos);
            }
            o.transform.parent = shooter.transform;
            
            // Camera kickback+shake
            if(PlayerController.instance != null && shooter == PlayerController.instance.gameObject)		// If shooter is the player
            {
                float dist = Vector3.Distance(GameCamera.instance.transform.position, PlayerController.instance.transform.position);
                // Recoil grows with camera distance: at 10 units power is 0.05 + 0.2 = 0.25, and
                // the second KickBack argument is 2.0.
                float power = TARGET_WIDTH + (dist * 0.02f);
                GameCamera.instance.KickBack(power, power * 8.0f);
                GameCamera.instance.Shake();
            }
        }
    }
}
