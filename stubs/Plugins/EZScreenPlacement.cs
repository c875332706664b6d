// Stand-in for the EZ GUI plug-in's EZScreenPlacement: keeps an object at a screen position. Written from
// how src/ calls it (Health, Outpost, targetSelection, registrationhandler, and EZScreenPlacementExt, which
// overrides ScreenPosToWorldPos). screenPos is in pixels from the bottom left of the screen, its z the
// distance in front of renderCamera; with a relativeObject, x and y are an offset from that object's
// screen position.
using UnityEngine;

public class EZScreenPlacement : MonoBehaviour
{
    public Camera renderCamera;
    public Vector3 screenPos = new Vector3(0f, 0f, 1f);
    public Transform relativeObject;

    void Awake()
    {
        if (renderCamera == null) renderCamera = Camera.main;
    }

    void Start() { PositionOnScreen(); }

    /// <summary>Moves the object to screenPos (through ScreenPosToWorldPos).</summary>
    public void PositionOnScreen()
    {
        if (renderCamera == null) renderCamera = Camera.main;
        if (renderCamera == null) return;
        Vector3 pos = screenPos;
        if (relativeObject != null)
        {
            Vector3 rel = renderCamera.WorldToScreenPoint(relativeObject.position);
            pos.x += rel.x;
            pos.y += rel.y;
        }
        transform.position = ScreenPosToWorldPos(pos);
    }

    /// <summary>Places this object, then every EZScreenPlacement under it.</summary>
    public void PositionOnScreenRecursively()
    {
        foreach (EZScreenPlacement p in GetComponentsInChildren<EZScreenPlacement>()) p.PositionOnScreen();
    }

    /// <summary>The world point shown at screen pixel (x, y), screenPos.z in front of renderCamera (the
    /// inverse of Camera.WorldToScreenPoint). Without a camera the point itself.</summary>
    public virtual Vector3 ScreenPosToWorldPos(Vector3 screenPos)
    {
        Camera cam = renderCamera != null ? renderCamera : Camera.main;
        if (cam == null) return screenPos;
        float nx = screenPos.x / cam.pixelWidth * 2f - 1f, ny = screenPos.y / cam.pixelHeight * 2f - 1f;
        Vector3 local;
        if (cam.orthographic)
            local = new Vector3(nx * cam.orthographicSize * cam.aspect, ny * cam.orthographicSize, screenPos.z);
        else
        {
            float h = Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) * screenPos.z;
            local = new Vector3(nx * h * cam.aspect, ny * h, screenPos.z);
        }
        return cam.transform.TransformPoint(local);
    }
}
