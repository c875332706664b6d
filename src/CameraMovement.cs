/*
 * Moves and tilts the camera every frame along smooth sine and cosine waves of Time.time, each
 * scaled by Time.deltaTime so the drift does not depend on frame rate.
 */
using UnityEngine;

[RequireComponent (typeof (Camera))]
public class CameraMovement : MonoBehaviour
{
    public Vector2 scale = Vector2.one;
    public float speed = 0.5f;

    void Update()
    {
        camera.transform.localPosition += new Vector3(scale.x * Mathf.Sin(Time.time * speed) * Time.deltaTime, -15f * Mathf.Sin(Time.time * 0.25f) * Time.deltaTime, scale.y * Mathf.Cos(Time.time*speed) * Time.deltaTime);
        camera.transform.RotateAround(new Vector3(-1, 0, 0), 0.15f * Mathf.Sin(Time.time * 0.25f) * Time.deltaTime);
        camera.transform.RotateAround(new Vector3(0, 1, 0), 0.1f * Mathf.Sin(Time.time * 0.365f) * Time.deltaTime);
    }
}
