/*
 * Drives an orbiting camera that follows a target around a center transform. In far mode the
 * player can rotate and tilt it by touch; in close mode it is held at a set distance and pulled in
 * when map collision blocks the line to it. SwitchCameraMode only flips the mode and its targets,
 * and LateUpdate then moves the camera frame by frame, blending tilt, elevation, depth of field
 * and the global fog distance until the target distance is reached. Each LateUpdate removes the
 * previous frame's shake and kick-back offsets, places the camera, recenters on the target, and
 * then adds freshly computed offsets, so those effects never build up in the base position.
 */
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    public enum CameraMode 
    {
        CLOSE,
        FAR
    }

    /// <summary>
    /// The kick-back phases work as follows. PUSHING_BACK moves the offset away from the turret
    /// direction up to the target amount, RETURNING brings it back until it passes zero, and NONE
    /// applies no offset.
    /// </summary>
    private enum KickBackState
    {
        NONE,
        PUSHING_BACK,
        RETURNING
    }

    public static GameCamera instance = null;

    private bool _setCameraNear = false;
    /// <summary>
    /// Setting this starts a switch only when the requested mode differs from the current one.
    /// During a running switch SwitchCameraMode ignores the request, though the stored flag still
    /// changes.
    /// </summary>
    public bool setCameraNear
    {
        get
        {
            return _setCameraNear;
        }

        set
        {
            _setCameraNear = value;

            if (_setCameraNear && cameraMode == CameraMode.FAR)
            {
                SwitchCameraMode();
            }
            else if (!_setCameraNear && cameraMode == CameraMode.CLOSE)
            {
                SwitchCameraMode();
            }
        }
    }

    public float modeChangeSpeed = 2.0f;
    /// <summary>
    /// These are tilt limits in degrees for touch tilting in far mode, checked against
    /// transform.eulerAngles.x.
    /// </summary>
    public float farModeMinTilt = 36.0f;
    public float farModeMaxTilt = 90.0f;
    public float closeModeDistance = 7.0f;
    public float closeModeTilt = 20.0f;
    public float closeModeAngleToCamera = 40.0f;

    /// <summary>
    /// A mode switch interpolates dofCamera.DOFChange between these close and far values.
    /// </summary>
    public float nearDof = 15.0f;
    public float farDof = 25.0f;
    
    public float rotationSensitivity = 1.5f;
    /// <summary>
    /// These values go to the global shader float _FogDistance in far and close mode, and a switch
    /// blends between them.
    /// </summary>
    public float fogFarDistance = 0.15f;
    public float fogCloseDistance = 0.5f;

    private GameObject _cameraTarget = null;
    public GameObject cameraTarget
    {
        get
        {
            return _cameraTarget;
        }

        set
        {
            _cameraTarget = value;
        }
    }

    public ShadowCamera shadowCamera = null;
    public DOFCamera dofCamera = null;
    public Transform cameraCenter;
    public bool invertX = false;
    public bool invertY = false;

    /// <summary>
    /// A shake lasts shakeDuration seconds. Its amplitude is shakeIntensity times the current
    /// camera distance, fading linearly to zero.
    /// </summary>
    public float shakeDuration = 0.3f;
    public float shakeIntensity = 0.01f;
    public float shakeFrequencyHz = 3.0f;

    private float shakeTime = 0.0f;
    private bool shaking = false;
    private Vector3 shake;

    private KickBackState kickBackState = KickBackState.NONE;
    /// <summary>
    /// The kick-back offset is handled like shake: it is subtracted before placement and added back
    /// afterwards.
    /// </summary>
    private Vector3 kickBack;
    private Vector3 kickBackVelocity;
    private float kickBackSpeed;
    private float kickBackTargetAmount;

    private CameraMode cameraMode = CameraMode.FAR;
    public UnityEngine.Camera gameCamera;
    private bool switchingCameraMode = false;
    private float cameraModeSwitchPhase = 0.0f; // 0.0f == fully in current mode, 1.0f == fully in other mode
    /// <summary>
    /// This is the elevation angle in degrees of the camera seen from the center: the angle between
    /// its offset and that offset's XZ projection.
    /// </summary>
    private float angleToCamera;
    private float farModeAngleToCamera;
    /// <summary>
    /// These far-mode defaults are captured in Awake from the placed transform, and a switch back
    /// to far mode restores them.
    /// </summary>
    private float farModeDefaultAngleToCamera;
    private float farModeDefaultTilt;
    private float farModeDefaultDistXZ;
    private float farModeDefaultHeight;
    private float farModeDefaultDistance;
    private float farModeDistance;
    private float targetDistance;

    private bool rotating;
    private int rotationTouch;
    private Vector2 prevPointerPos;

    /// <summary>
    /// The tilt gap in degrees between the two modes is taken at switch start, and the transition
    /// scales it by the share of the path still to go.
    /// </summary>
    private float modeSwitchTiltDiff;

    public CameraMode GetCameraMode()
    {
        return cameraMode;
    }

    public bool IsSwitchingCameraMode()
    {
        return switchingCameraMode;
    }

    public float GetCameraModeSwitchPhase()
    {
        return cameraModeSwitchPhase;
    }

    void Awake()
    {
        if (gameCamera == null)
        {
            gameCamera = gameObject.GetComponent<Camera>();
            
            if (gameCamera == null)
            {
                GADebug.Error("Failed to attach GameCamera to Camera!");
            }
        }

        shakeTime = 0.0f;
        shaking = false;
        shake = Vector3.zero;
        kickBackState = KickBackState.NONE;
        cameraMode = CameraMode.FAR;
        switchingCameraMode = false;
        cameraModeSwitchPhase = 0.0f;

        // The dot product of the normalized offset and its normalized XZ projection is passed to
        // acos and converted to degrees. For example, an offset of (3, 4, 0) gives acos(0.6),
        // about 53.1.
        angleToCamera = Mathf.Acos(Vector3.Dot((new Vector3(transform.localPosition.x, transform.position.y, transform.localPosition.z)).normalized, (new Vector3(transform.localPosition.x, 0.0f, transform.localPosition.z)).normalized)) * Mathf.Rad2Deg;
        farModeAngleToCamera = angleToCamera;
        farModeDefaultAngleToCamera = angleToCamera;
        farModeDefaultTilt = transform.eulerAngles.x;
        farModeDefaultDistXZ = new Vector2(transform.localPosition.x, transform.localPosition.z).magnitude;
        farModeDefaultHeight = transform.position.y;

        // This is the distance to the center's ground point (y set to 0), kept as the far distance
        // that a switch back to far mode restores.
        farModeDistance = Vector3.Distance(transform.position, new Vector3(cameraCenter.position.x, 0.0f, cameraCenter.position.z));
        farModeDefaultDistance = farModeDistance;
        targetDistance = farModeDistance;

        if (dofCamera != null)
        {
            dofCamera.DOFChange = farDof;
        }

        rotating = false;

        // Each Awake sets this with no guard, so the last GameCamera to awake wins, and OnDestroy
        // sets it back to null.
        instance = this;

        Shader.SetGlobalFloat("_FogDistance", fogFarDistance);
    }

    void Start()
    {
        // Props start hidden because the camera begins in far mode; SwitchCameraMode toggles this
        // layer with the mode.
        gameCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("Props"));
    }
    
    void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// Renders the shadow map right before this camera draws, so the map is filled when scene
    /// shaders sample it.
    /// </summary>
    void OnPreRender()
    {
        if (shadowCamera != null)
        {
            shadowCamera.RenderShadowMap();
        }
    }

    public void SwitchCameraMode()
    {
        // A switch request during a running transition is dropped rather than reversed.
        if (switchingCameraMode)
        {
            return;
        }

        angleToCamera = Mathf.Acos(Vector3.Dot((new Vector3(transform.localPosition.x, transform.position.y, transform.localPosition.z)).normalized, (new Vector3(transform.localPosition.x, 0.0f, transform.localPosition.z)).normalized)) * Mathf.Rad2Deg;

        if (cameraMode == CameraMode.FAR)
        {
            // For far to close, the current far distance and elevation are recorded so the
            // transition can interpolate from them, and Building Decos becomes visible at once.
            cameraMode = CameraMode.CLOSE;
            targetDistance = closeModeDistance;
            modeSwitchTiltDiff = transform.eulerAngles.x - closeModeTilt;
            farModeAngleToCamera = angleToCamera;
            farModeDistance = Vector3.Distance(transform.position, new Vector3(cameraCenter.position.x, 0.0f, cameraCenter.position.z));
            camera.cullingMask |= 1 << LayerMask.NameToLayer("Building Decos");
            Shader.SetGlobalFloat("_FogDistance", fogCloseDistance);
        }
        else
        {
            cameraMode = CameraMode.FAR;

            // Close to far always returns to the distance and elevation captured in Awake, not to
            // the far position used before the close switch.
            farModeDistance = farModeDefaultDistance;

            targetDistance = farModeDistance;
            modeSwitchTiltDiff = farModeDefaultTilt - transform.eulerAngles.x;
            farModeAngleToCamera = farModeDefaultAngleToCamera;
            // Roofs are shown as the switch to far begins. LateUpdate removes Building Roofs once
            // a close transition finishes and Building Decos once far is reached.
            camera.cullingMask |= 1 << LayerMask.NameToLayer("Building Roofs");
            Shader.SetGlobalFloat("_FogDistance", fogFarDistance);
        }

        // MapPopulator.instance must exist here, and it gets the new mode immediately rather than
        // after the transition ends.
        MapPopulator.instance.SwitchCameraMode(cameraMode);

        if (cameraMode == CameraMode.CLOSE)
        {
            gameCamera.cullingMask |= 1 << LayerMask.NameToLayer("Props");
        }
        else
        {
            gameCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("Props"));
        }

        // LateUpdate performs the actual motion while this flag is set.
        switchingCameraMode = true;
    }

    /// <summary>
    /// Removes any offset still applied from a running shake, so the new shake starts from the base
    /// position.
    /// </summary>
    public void Shake()
    {
        shaking = true;
        shakeTime = 0.0f;
        transform.position -= shake;
        shake = Vector3.zero;
    }

    /// <summary>
    /// The push velocity points opposite the turret direction at speed units per second, and amount
    /// caps the length of the offset.
    /// </summary>
    public void KickBack(float amount, float speed)
    {
        kickBackState = KickBackState.PUSHING_BACK;
        transform.position -= kickBack;
        kickBack = Vector3.zero;
        kickBackSpeed = speed;
        kickBackVelocity = -PlayerController.GetTurretDirection() * kickBackSpeed;
        kickBackTargetAmount = amount;
    }

    void LateUpdate()
    {
        // With no target nothing moves, and shake and kick-back also stop advancing.
        if (_cameraTarget == null)
        {
            return;
        }

        // Last frame's effect offsets are stripped before distance is measured, so they do not
        // skew placement.
        if (shaking)
        {
            transform.position -= shake;
        }

        if (kickBackState != KickBackState.NONE)
        {
            transform.position -= kickBack;
        }

        Vector3 cameraXZ = new Vector3(cameraCenter.position.x, 0.0f, cameraCenter.position.z);
        Vector3 direction = transform.position - cameraXZ;
        float distance = direction.magnitude;

        if (switchingCameraMode)
        {
            float offset = modeChangeSpeed * Time.deltaTime;

            // Each frame steps toward targetDistance. For example, at distance 10, target 7, speed
            // 2 and a 0.5 s frame, the step is -1, giving 9.
            if (distance > targetDistance)
            {
                offset *= -1.0f;
            }

            float newDistance = distance + offset;

            // On arrival the distance is clamped; close mode checks only approach from above and
            // far mode only approach from below.
            if (cameraMode == CameraMode.CLOSE && newDistance <= targetDistance)
            {
                newDistance = targetDistance;
                switchingCameraMode = false;
                camera.cullingMask &= ~(1 << LayerMask.NameToLayer("Building Roofs"));
            }
            else if (cameraMode == CameraMode.FAR && newDistance >= targetDistance)
            {
                newDistance = targetDistance;
                switchingCameraMode = false;
                camera.cullingMask &= ~(1 << LayerMask.NameToLayer("Building Decos"));
            }

            float diff;

            // diff is the share of the path still to go, running from 1 at the start to 0 on
            // arrival. For example, going close with far 17, close 7 and new distance 9, diff = (9
            // - 7) / 10 = 0.2 and the phase is 0.8.
            if (cameraMode == CameraMode.CLOSE)
            {
                diff = (newDistance - closeModeDistance) / (farModeDistance - closeModeDistance);
            }
            else
            {
                diff = (farModeDistance - newDistance) / (farModeDistance - closeModeDistance);
            }

            cameraModeSwitchPhase = 1.0f - diff;

            Vector3 currentEulerAngles = transform.eulerAngles;

            // At diff 1 the tilt equals the tilt at switch start, and at 0 it equals closeModeTilt
            // or farModeDefaultTilt.
            if (cameraMode == CameraMode.CLOSE)
            {
                currentEulerAngles.x = closeModeTilt + modeSwitchTiltDiff * diff;
            }
            else
            {
                currentEulerAngles.x = farModeDefaultTilt - modeSwitchTiltDiff * diff;
            }

            transform.eulerAngles = currentEulerAngles;

            if (cameraMode == CameraMode.CLOSE)
            {
                // Elevation moves between farModeAngleToCamera and closeModeAngleToCamera the same
                // way, reaching the mode's own angle at diff 0.
                angleToCamera = closeModeAngleToCamera + (farModeAngleToCamera - closeModeAngleToCamera) * diff;
            }
            else
            {
                angleToCamera = farModeAngleToCamera - (farModeAngleToCamera - closeModeAngleToCamera) * diff;
            }

            float xzDist = new Vector2(transform.localPosition.x, transform.localPosition.z).magnitude;
            // Height comes from the elevation: y = tan(angle) × horizontal distance, so 45° at 5
            // units gives a height of 5.
            float yDist = Mathf.Tan(angleToCamera * Mathf.Deg2Rad) * xzDist;
            Vector3 position = transform.position;
            position.y = yDist;
            transform.position = position;

            direction = transform.position - cameraXZ;
            distance = newDistance;

            if (dofCamera != null)
            {
                if (cameraMode == CameraMode.CLOSE)
                {
                    dofCamera.DOFChange = Mathf.Lerp(nearDof, farDof, diff);
                }
                else
                {
                    dofCamera.DOFChange = Mathf.Lerp(farDof, nearDof, diff);
                }
            }

            if (cameraMode == CameraMode.CLOSE)
            {
                Shader.SetGlobalFloat("_FogDistance", Mathf.Lerp(fogCloseDistance, fogFarDistance, diff));
            }
            else
            {
                // Going far, fog uses diff squared, so it leaves the close value quickly; at diff
                // 0.5 it is already three quarters of the way to fogFarDistance.
                Shader.SetGlobalFloat("_FogDistance", Mathf.Lerp(fogFarDistance, fogCloseDistance, diff * diff));
            }

            // The height set above only shapes the direction; the position is then rescaled to
            // exactly newDistance from the center's ground point.
            transform.position = cameraXZ + direction.normalized * newDistance;

            if (!switchingCameraMode)
            {
                // The phase goes back to 0 once the switch ends, meaning fully in the now-current
                // mode.
                cameraModeSwitchPhase = 0.0f;
            }
        }
        else
        {
            // Outside transitions, close mode keeps the camera at targetDistance along its current
            // direction. It is pulled in when the map blocks the ground line from the center to
            // that spot.
            if (cameraMode == CameraMode.CLOSE)
            {
                Vector3 destination = cameraXZ + direction.normalized * targetDistance;
                float resolvedX = 0.0f;
                float resolvedZ = 0.0f;

                // resolvedX and resolvedZ are read only when this call reports a collision.
                bool blocked = CollisionData.DoesLineCollide(cameraCenter.position.x, cameraCenter.position.z, destination.x, destination.z, ref resolvedX, ref resolvedZ, 1);
                float adjustedTargetDistance = targetDistance;

                if (blocked)
                {
                    // XZ-plane intersection; Calculate intersection on line (cameraCenter.position, transform.position)
                    Vector2 cameraCenter2D = new Vector2(cameraCenter.position.x, cameraCenter.position.z);
                    float modifiedDist = Vector2.Distance(cameraCenter2D, new Vector2(resolvedX, resolvedZ));
                    float rayDist = Vector2.Distance(cameraCenter2D, new Vector2(transform.position.x, transform.position.z));
                    
                    // The blocking point gets the camera height scaled by its share of the
                    // horizontal ray, so a point halfway out at height 4 gets height 2.
                    Vector3 resolvedPos = new Vector3(resolvedX, transform.position.y * (modifiedDist / rayDist), resolvedZ);
                    float intersectionDist = Vector3.Distance(cameraXZ, resolvedPos);
                    // The target stays 1% short of the hit and never closer than half of
                    // closeModeDistance, which is 3.5 with the default of 7.
                    adjustedTargetDistance = Mathf.Max(closeModeDistance * 0.5f, intersectionDist * 0.99f);
                }

                // Moving back out is eased at 2 units per second, but pulling in to a blocked
                // distance happens at once.
                if (distance < adjustedTargetDistance)
                {
                    float newDistance = Mathf.Min(distance + Time.deltaTime * 2.0f, adjustedTargetDistance);
                    transform.position = cameraXZ + direction.normalized * newDistance;
                }
                else
                {
                    transform.position = cameraXZ + direction.normalized * adjustedTargetDistance;
                }
            }

            // A single pressed pointer restarts rotation tracking from its current position.
            if (Pointer.GetTouchCount() == 1 && Pointer.IsPressed(0))
            {
                rotationTouch = Pointer.GetTouchId(0);
                rotating = true;
                prevPointerPos = Pointer.GetPosition(rotationTouch);
            }

            // When the tracked pointer lifts, tracking passes to the first other pointer still
            // held, if there is one, so the drag continues without a jump.
            if (Pointer.IsReleased(rotationTouch))
            {
                rotating = false;

                for (int i = 0; i < Pointer.GetTouchCount(); ++i)
                {
                    int touchId = Pointer.GetTouchId(i);

                    if (!Pointer.IsReleased(touchId) && touchId != rotationTouch)
                    {
                        rotationTouch = touchId;
                        prevPointerPos = Pointer.GetPosition(rotationTouch);
                        rotating = true;
                        break;
                    }
                }
            }

            if (rotating)
            {
                Vector2 touchPos = Pointer.GetPosition(rotationTouch);
                // Both axes scale the pointer delta by 640 / screen width, so a 64-pixel drag on a
                // 1280-wide screen gives 32.
                float yRot = (touchPos.x - prevPointerPos.x) * 640.0f / Screen.width;
                float xRot = (touchPos.y - prevPointerPos.y) * 640.0f / Screen.width;

                if (invertX)
                {
                    yRot *= -1.0f;
                }

                if (invertY)
                {
                    xRot *= -1.0f;
                }

                if (yRot != 0.0f)
                {
                    // The gain depends on drag speed: rotSpeed × 0.00015, clamped to 0.1–0.35. At
                    // 1000 per second it is 0.15, so slow drags turn less per unit moved than fast
                    // ones.
                    float rotSpeed = Mathf.Abs(yRot) / Time.deltaTime;
                    yRot = yRot * rotationSensitivity * Mathf.Clamp(rotSpeed * 0.00015f, 0.1f, 0.35f);

                    transform.RotateAround(cameraCenter.position, Vector3.up, yRot);
                    
                    // After orbiting, the camera turns to face the center but keeps its previous
                    // pitch and roll, so only yaw follows the orbit.
                    Vector3 prevRotation = transform.localEulerAngles;
                    transform.forward = (cameraCenter.position - transform.position).normalized;
                    Vector3 eulerAngles = transform.localEulerAngles;
                    eulerAngles.x = prevRotation.x;
                    eulerAngles.z = prevRotation.z;
                    transform.localEulerAngles = eulerAngles;
                }

                // Tilt works only in far mode and is clamped so the resulting pitch stays between
                // farModeMinTilt and farModeMaxTilt.
                if (cameraMode == CameraMode.FAR && xRot != 0.0f)
                {
                    float tiltAmount = xRot * 0.2f;
                    Vector3 rotationXZ = transform.eulerAngles;

                    if (rotationXZ.x + tiltAmount < farModeMinTilt)
                    {
                        tiltAmount = farModeMinTilt - rotationXZ.x;
                    }
                    else if (rotationXZ.x + tiltAmount > farModeMaxTilt)
                    {
                        tiltAmount = farModeMaxTilt - rotationXZ.x;
                    }

                    rotationXZ.x += tiltAmount;
                    transform.eulerAngles = rotationXZ;

                    Vector3 posXZ = transform.position - cameraCenter.position;
                    posXZ.y = 0.0f;
                    // The horizontal radius shrinks linearly as tilt rises above
                    // farModeDefaultTilt, down to 10% of the default at farModeMaxTilt. Height
                    // rises by 0.4 for each unit of radius lost.
                    float radiusPerDegree = farModeDefaultDistXZ / (farModeMaxTilt - farModeDefaultTilt) * 0.9f;
                    float xzDist = farModeDefaultDistXZ + (farModeDefaultTilt - transform.eulerAngles.x) * radiusPerDegree;
                    Vector3 newPos = cameraCenter.position + posXZ.normalized * xzDist;
                    newPos.y = farModeDefaultHeight + (farModeDefaultDistXZ - xzDist) * 0.4f;
                    transform.position = newPos;
                }

                prevPointerPos = touchPos;
            }
        }

        Vector3 camCenterPos = _cameraTarget.transform.position;
        // The center follows the target in X and Z only and keeps its own height.
        camCenterPos.y = cameraCenter.position.y;
        cameraCenter.position = camCenterPos;

        if (shaking)
        {
            shakeTime += Time.deltaTime;

            if (shakeTime >= shakeDuration)
            {
                shaking = false;
                shake = Vector3.zero;
            }
            else
            {
                // timeDiff falls from 1 to 0 over the shake, fading the amplitude and slowing the
                // sine from full frequency to half. A second sine at 8.4 times the frequency adds
                // a fifth of the amplitude.
                float timeDiff = 1.0f - shakeTime / shakeDuration;
                shake = Vector3.up * Mathf.Sin(2.0f * Mathf.PI * shakeFrequencyHz * shakeTime * (0.5f + timeDiff / 2.0f)) * shakeIntensity * distance * timeDiff;
                shake += Vector3.up * Mathf.Sin(2.0f * Mathf.PI * shakeFrequencyHz * 8.4f * shakeTime * (0.5f + timeDiff / 2.0f)) * shakeIntensity * 0.2f * distance * timeDiff;
            }

            transform.position += shake;
        }

        if (kickBackState != KickBackState.NONE)
        {
            switch (kickBackState)
            {
                case KickBackState.PUSHING_BACK:
                {
                    // The offset moves out at constant velocity until it reaches
                    // kickBackTargetAmount, then the velocity reverses.
                    kickBack += kickBackVelocity * Time.deltaTime;

                    if (kickBack.magnitude >= kickBackTargetAmount)
                    {
                        kickBack = kickBack.normalized * kickBackTargetAmount;
                        kickBackState = KickBackState.RETURNING;
                        kickBackVelocity = -kickBackVelocity;
                    }

                    break;
                }

                case KickBackState.RETURNING:
                {
                    Vector3 prevKick = kickBack;
                    kickBack += kickBackVelocity * Time.deltaTime;
                    float kickStrength = kickBack.magnitude / kickBackTargetAmount;
                    // The return speed scales with the remaining offset, from full speed at the
                    // peak down to 10% near zero, so the camera eases back in.
                    kickBackVelocity = (kickBackVelocity.normalized * (0.1f * kickBackSpeed + kickStrength * 0.9f * kickBackSpeed));

                    // The return ends when the offset crosses zero, which shows as a non-positive
                    // dot product of the previous and current offsets.
                    if (Vector3.Dot(prevKick, kickBack) <= 0.0f)
                    {
                        kickBack = Vector3.zero;
                        kickBackState = KickBackState.NONE;
                    }
                    
                    break;
                }
            }

            transform.position += kickBack;
        }
    }
}
