/*
 * Scrolls the main texture by adding speed times frame time to an offset each frame.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class TextureScroll : MonoBehaviour
{
    public MeshRenderer mr;
    public Vector2 speed = Vector2.zero;
    private Vector2 offset = Vector2.zero;

    void Awake()
    {
        // RequireComponent does not assign mr, so an unset reference removes this component before
        // Update can use it.
        if (mr == null)
        {
            GADebug.Error("TextureScroll needs MeshRenderer. Destroying component.");
            Destroy(this);
        }
    }

    void Update()
    {
        offset += new Vector2(speed.x * Time.deltaTime, speed.y * Time.deltaTime);
        mr.material.mainTextureOffset = offset;
    }

}
