/*
 * Turns mouse or touch input into camera control and tap-to-move orders. Each frame Update reads
 * one pointer position (the mouse on desktop, the first touch on Android or iPhone). It then
 * either pinch-zooms height with two moving fingers, shifts height while the pointer sits within
 * 30 pixels of the bottom or top edge, or rotates by dragging. When the pointer lifts after a
 * press that never moved far or touched an edge, ValidateMovement casts rays to pick a reachable
 * point for tank. prevTouch, wasTap and lastFrameWasTouch carry gesture state between frames, and
 * height is clamped to between 1 and 800 times the lossy Y scale.
 */
using UnityEngine;

public class TouchLook : MonoBehaviour
{
    //==========PUBLIC VARIABLES==========
    public bool        invertX;
    //====================================
    //==========PRIVATE VARIABLES==========
    bool               lastFrameWasTouch;
    public VehicleController tank;
    public Camera                 cam;

    //Sensitivities
    public float                  sensitivityX = 0.5f;
    public float                  sensitivityY = 0.5f;
    public bool                   invertY      = true;

    Vector3 touchPos = Vector3.zero;
    Vector3 prevTouch = Vector3.zero;

    /// <summary>
    /// Starts true and is set back to true after each release; an edge move or a drag of more than
    /// 10 pixels clears it for the current press.
    /// </summary>
    bool wasTap = true;
    //=====================================

    //-----------------------------------------------------------
    // INITIALIZATION
    //-----------------------------------------------------------
    void Start ()
    {
        cam = GetComponent<Camera>();
    }

    //-----------------------------------------------------------
    // MAIN
    //-----------------------------------------------------------
    void Update()
    {

        bool fingerDown = false;
        if (Application.platform != RuntimePlatform.Android
            && Application.platform != RuntimePlatform.IPhonePlayer)
        {
            fingerDown = Input.GetMouseButton(0);

            touchPos = Input.mousePosition;
        }
        else
        {
            fingerDown = Input.touchCount > 0;

            if (fingerDown)
                touchPos = Input.touches[0].position;

            if (Input.touchCount == 2)
            {
                Touch t1 = Input.GetTouch(0);
                Touch t2 = Input.GetTouch(1);

                if (t1.phase == TouchPhase.Moved && t2.phase == TouchPhase.Moved)
                {

                    Vector2 separation = t1.position - t2.position;
                    // Rebuilds last frame's separation by subtracting each finger's movement this
                    // frame from its current position.
                    Vector2 prevSeparation = (t1.position - t1.deltaPosition) - (t2.position - t2.deltaPosition);

                    // Positive when the fingers spread, so spreading lowers the transform; for
                    // example, a 20-pixel spread moves it down 0.7 units.
                    float scale = separation.magnitude - prevSeparation.magnitude;

                    transform.position += new Vector3(0, -scale * 0.035f, 0);

                }

            }
        }

        //Move the head rotator
        if (Input.touchCount < 2)
        {
            if (fingerDown)
            {
                // Edge bands of 30 pixels move the transform vertically at 50 units per second
                // instead of rotating it.
                if (touchPos.y < 30)
                {
                    transform.localPosition -= new Vector3(0, 50 * Time.deltaTime, 0);
                    wasTap = false;
                }
                else if (touchPos.y > (Screen.height - 30))
                {
                    transform.localPosition += new Vector3(0, 50 * Time.deltaTime, 0);
                    wasTap = false;
                }
                else
                {
                    // Zero means there is no previous sample, so the first frame of a drag gives a
                    // zero difference and no jump.
                    if (prevTouch == Vector3.zero) prevTouch = touchPos;

                    Vector2 dif = prevTouch - touchPos;

                    float rX = dif.x * sensitivityX;
                    rX = invertX ? rX : rX * -1;
                    float rY = dif.y * sensitivityY;
                    rY = invertY ? rY : rY * -1;

                    //Player look
                    transform.localEulerAngles += new Vector3(rY, rX, 0);
                    // A squared magnitude over 100 means more than 10 pixels of movement in one
                    // frame.
                    if (dif.sqrMagnitude > 100)
                        wasTap = false;
                }
                prevTouch = touchPos;
                lastFrameWasTouch = true;
            }
            else
            {
                // A release is detected on the first frame without a pointer after a pressed
                // frame; prevTouch then holds the last pointer position.
                if (lastFrameWasTouch)
                {
                    Vector3 moveTarget;
                    if (wasTap && ValidateMovement(prevTouch, out moveTarget))
                        tank.moveTarget = moveTarget;

                    wasTap = true;
                    lastFrameWasTouch = false;
                    // Resetting to zero lets the next press start without a jump.
                    prevTouch = Vector3.zero;
                }
            }
        }

        // The limits scale with lossyScale.y, so with a scale of 2 the height stays between 2 and
        // 1600.
        float scaleY = transform.lossyScale.y;
        if (transform.position.y < 1 * scaleY)
            transform.position = new Vector3(
                transform.position.x,
                1f * scaleY,
                transform.position.z
                );


        if (transform.position.y > 800 * scaleY)
            transform.position = new Vector3(
                transform.position.x,
                800f * scaleY,
                transform.position.z
            );
    }

    bool ValidateMovement(Vector3 touch, out Vector3 targetPos)
    {
        // Both raycasts only test the layer named "Map Accurate Collider".
        int layerMask = 1 << LayerMask.NameToLayer("Map Accurate Collider");

        Vector3 rayDirection = cam.ScreenPointToRay(touch).direction;
        RaycastHit hit = new RaycastHit();
        Physics.Raycast(camera.transform.position, rayDirection, out hit, Mathf.Infinity, layerMask);
        // A miss leaves hit.collider null, which CanDriveOverObject rejects, so the method returns
        // false with a zero target.
        if (CanDriveOverObject(hit.collider))
        {
            Vector3 dest = hit.point;
            Vector3 tankPos = tank.transform.position;
            float distance = Vector3.Distance(tankPos, dest);
            Vector3 normDirection = Vector3.Normalize(dest - tankPos);

            // Samples the straight path from the tank to the hit point every 0.25 units, so a
            // 10-unit path gives 40 samples. Each sample casts downward from one unit above, and
            // the first undrivable or missed sample stops the walk at the previous sample.
            int distanceChecks = (int)(distance / 0.25f);
            Vector3 dirPerCheck = normDirection * 0.25f;
            Vector3 heightOffset = new Vector3(0, 1, 0);
            Vector3 checkTarget = tankPos, prevTarget;

            // Under 0.25 units of distance there are no samples, so the target stays at the tank's
            // own position while the method still returns true.
            targetPos = tankPos;
            for (int i = 0; i < distanceChecks; i++)
            {
                prevTarget = checkTarget;
                checkTarget += dirPerCheck;
                targetPos = checkTarget;

                Physics.Raycast((checkTarget + heightOffset), -heightOffset, out hit, Mathf.Infinity, layerMask);
                if (!CanDriveOverObject(hit.collider))
                {
                    targetPos = prevTarget;
                    break;
                }
            }

            return true;
        }

        targetPos = Vector3.zero;

        return false;
    }

    bool CanDriveOverObject(Collider collider)
    {
        if (collider == null) return false;

        GameObject obj = collider.gameObject;

        // Colliders whose renderer's shared material name contains "Water" or "Ocean" count as
        // undrivable; every other hit collider is drivable.
        if (obj.renderer.sharedMaterial.name.Contains("Water")
            || obj.renderer.sharedMaterial.name.Contains("Ocean"))
            return false;

        return true;
    }
}
