/*
 * Creates named GameObjects under a parent and EZ GUI controls on them. Every control goes through
 * Control, which adds the component on a new child node, places it at local (x, y), gives it the
 * shared camera and then sizes it. Label, Button, Field and Bar differ only in their fixed sizes
 * and the fields they set afterwards.
 */
using UnityEngine;

/// <summary>
/// Builds the scene's objects and EZ GUI controls. The UI camera shows one unit per screen pixel,
/// with (0, 0) at the screen's centre.
/// </summary>
public static class Ui
{
    /// <summary>
    /// Copied into each control when Control builds it, so it must be set before any control is
    /// made; changing it later leaves existing controls on the old camera.
    /// </summary>
    public static Camera camera;

    public static GameObject Node(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        return go;
    }

    public static T Add<T>(string name, Transform parent) where T : Component
    {
        return Node(name, parent).AddComponent<T>();
    }

    static T Control<T>(string name, Transform parent, float x, float y, float w, float h) where T : SpriteRoot
    {
        T control = Add<T>(name, parent);
        control.transform.localPosition = new Vector3(x, y, 0f);
        control.renderCamera = camera;
        control.Setup(w, h);
        return control;
    }

    public static SpriteText Label(string name, Transform parent, float x, float y, string text = "")
    {
        SpriteText label = Control<SpriteText>(name, parent, x, y, 300f, 24f);
        label.Text = text;
        return label;
    }

    public static UIButton Button(string name, Transform parent, float x, float y, string text, MonoBehaviour script, string method)
    {
        UIButton button = Control<UIButton>(name, parent, x, y, 160f, 40f);
        // Setting Text after Control means the child label, built on first use, takes the camera
        // already set.
        button.Text = text;
        button.scriptWithMethodToInvoke = script;
        button.methodToInvoke = method;
        return button;
    }

    /// <summary>A button that runs <paramref name="action"/> when tapped, for wiring that is the scene's own.</summary>
    public static UIButton Button(string name, Transform parent, float x, float y, string text, System.Action action)
    {
        // With no script or method, Changed skips Invoke, so only the delegate runs, right at the
        // tap.
        UIButton button = Button(name, parent, x, y, text, null, null);
        button.AddValueChangedDelegate(obj => action());
        return button;
    }

    public static UITextField Field(string name, Transform parent, float x, float y, bool password = false)
    {
        UITextField field = Control<UITextField>(name, parent, x, y, 300f, 32f);
        field.password = password;
        return field;
    }

    public static UIProgressBar Bar(string name, Transform parent, float x, float y, float w, float h)
    {
        return Control<UIProgressBar>(name, parent, x, y, w, h);
    }

    public static UIPanel Panel(string name, UIPanelManager manager)
    {
        return Add<UIPanel>(name, manager.transform);
    }
}
