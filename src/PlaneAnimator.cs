/*
 * Makes the object wobble slightly each frame using sines of sines of time, with roll on z ten
 * times stronger, and bob vertically by up to 0.03 units.
 */
using UnityEngine;

public class PlaneAnimator : MonoBehaviour
{
    float rotMul = 0.001f;

    // Update is called once per frame
    void Update()
    {
        float time = Time.time;

        transform.Rotate(new Vector3(rotMul * Mathf.Sin(time + Mathf.Sin(time * 3.23f)), rotMul * Mathf.Sin(time * 0.9434f + Mathf.Sin(time * 2.84399f)), rotMul * 10.0f * Mathf.Sin(time * 0.86785f + Mathf.Sin(time * 1.38493f))));

        // The x and z of the local position are held at 0.
        transform.localPosition = new Vector3(0, 0.03f * Mathf.Sin(time * 0.3478f + Mathf.Sin(time * 0.18493f)));
    }
}
