using UnityEngine;

/// <summary>
/// Blinks its object's button by fading its colour in and out until the component is removed.
/// </summary>
public class BlinkUIButton : MonoBehaviour
{
    public float blinksPerSecond = 1.0f;

    private UIButton button;
    private Color origColor;
    private float angle = 0.0f;

    void Start()
    {
        button = GetComponent<UIButton>();
        if (button == null)
        {
            GADebug.Error("BlinkUIButton needs a UIButton on its object!");
            Destroy(this);
            return;
        }
        origColor = button.color;
    }

    void Update()
    {
        angle += Time.deltaTime * 360.0f * blinksPerSecond;
        Color fadeColor = origColor;
        fadeColor.a = Utils.CosineValue(angle, 0.5f, 0.5f);
        button.SetColor(fadeColor);
    }

    void OnDestroy()
    {
        if (button != null)
        {
            button.SetColor(origColor);
        }
    }
}
