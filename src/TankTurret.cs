using UnityEngine;
using System.Collections;

/// <summary>
/// The tank's turret: with camera aiming on it turns toward the camera's view direction at its
/// turning speed; it shows the muzzle fire and recoils the gun when the tank shoots.
/// </summary>
public class TankTurret : MonoBehaviour
{
    public GameObject turretObject;
    public Transform muzzle;
    public GameObject muzzleFire;
    public GameObject turretMesh;
    public Vector3 turretMeshOrigLocalPosition;
    public float accuracyMultiplier = 1.0f;

    public float turnSpeed = 180.0f;        // Degrees per second.
    public float onTargetAngle = 5.0f;      // Degrees.
    public float muzzleFireTime = 0.1f;
    public float recoilDistance = 0.1f;
    public float recoilTime = 0.3f;

    private bool cameraAiming = false;

    void Start()
    {
        if (muzzleFire != null)
        {
            muzzleFire.SetActiveRecursively(false);
        }
    }

    void Update()
    {
        if (!cameraAiming || turretObject == null || GameController.instance == null || GameController.instance.mainCamera == null)
        {
            return;
        }

        Vector3 target = GetAimDirection();
        if (target == Vector3.zero)
        {
            return;
        }
        float angle = Vector3.Angle(GetDirection(), target);
        float step = Mathf.Min(1.0f, turnSpeed * Time.deltaTime / Mathf.Max(angle, 0.001f));
        turretObject.transform.forward = Vector3.Slerp(GetDirection(), target, step);
    }

    public void UseCameraAiming(bool use)
    {
        cameraAiming = use;
    }

    /// <summary>
    /// Whether the turret points where the camera looks, within onTargetAngle.
    /// </summary>
    public bool OnTarget()
    {
        return Vector3.Angle(GetDirection(), GetAimDirection()) <= onTargetAngle;
    }

    /// <summary>
    /// The turret's forward direction on the ground plane.
    /// </summary>
    public Vector3 GetDirection()
    {
        Vector3 forward = turretObject.transform.forward;
        forward.y = 0.0f;
        return forward.normalized;
    }

    private Vector3 GetAimDirection()
    {
        Vector3 forward = GameController.instance.mainCamera.transform.forward;
        forward.y = 0.0f;
        return forward.normalized;
    }

    public void ShowMuzzleFire()
    {
        if (muzzleFire != null)
        {
            StopCoroutine("HideMuzzleFire");
            muzzleFire.SetActiveRecursively(true);
            StartCoroutine("HideMuzzleFire");
        }
    }

    private IEnumerator HideMuzzleFire()
    {
        yield return new WaitForSeconds(muzzleFireTime);
        muzzleFire.SetActiveRecursively(false);
    }

    public void AnimateShoot()
    {
        if (turretMesh != null)
        {
            StopCoroutine("Recoil");
            StartCoroutine("Recoil");
        }
    }

    /// <summary>
    /// Pushes the gun back along its barrel at once, then slides it back to its original place.
    /// </summary>
    private IEnumerator Recoil()
    {
        Vector3 back = turretMeshOrigLocalPosition - Vector3.forward * recoilDistance;
        for (float t = 0.0f; t < recoilTime; t += Time.deltaTime)
        {
            turretMesh.transform.localPosition = Utils.SmoothLerpVec3(back, turretMeshOrigLocalPosition, t / recoilTime);
            yield return null;
        }
        turretMesh.transform.localPosition = turretMeshOrigLocalPosition;
    }
}
