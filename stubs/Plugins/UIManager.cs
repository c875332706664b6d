// Stand-in for the EZ GUI plug-in's UIManager: the one object that takes the touches of UnityEngine.Input
// and hands them to the EZ GUI controls under them, and tells the game whether a touch landed on the UI
// (DidPointerHitUI). Written from how src/ calls it. A control's screen rectangle comes from its position,
// width and height through its renderCamera (or Camera.main).
using System.Collections.Generic;
using UnityEngine;

public class UIManager : MonoBehaviour
{
    public static UIManager instance;

    /// <summary>Per finger id: the frame its touch began and the shown control it began on (null: none).</summary>
    readonly Dictionary<int, (int frame, AutoSpriteControlBase control)> began = new Dictionary<int, (int, AutoSpriteControlBase)>();
    /// <summary>Per finger id: the control it pressed, until the finger comes up.</summary>
    readonly Dictionary<int, AutoSpriteControlBase> pressed = new Dictionary<int, AutoSpriteControlBase>();

    void Awake() { instance = this; }

    void OnDestroy() { if (instance == this) instance = null; }

    /// <summary>Whether touch <paramref name="touchIndex"/> of Input began over a shown, enabled control.
    /// False for an index past Input.touchCount.</summary>
    public bool DidPointerHitUI(int touchIndex)
    {
        if (touchIndex < 0 || touchIndex >= Input.touchCount) return false;
        return BeganOn(Input.GetTouch(touchIndex)) != null;
    }

    void Update()
    {
        var current = new HashSet<int>();
        foreach (Touch t in Input.touches)
        {
            current.Add(t.fingerId);
            AutoSpriteControlBase control;
            if (t.phase == TouchPhase.Began)
            {
                control = BeganOn(t);
                if (control != null && control.PointerDown(t.fingerId)) pressed[t.fingerId] = control;
            }
            else if ((t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) && pressed.TryGetValue(t.fingerId, out control))
            {
                pressed.Remove(t.fingerId);
                if (control != null) control.PointerUp(t.phase == TouchPhase.Ended && IsOver(control, t.position), t.fingerId);
            }
        }
        foreach (int id in new List<int>(began.Keys))
            if (!current.Contains(id)) began.Remove(id);
        // A finger that vanished without ending comes up off its control.
        foreach (int id in new List<int>(pressed.Keys))
            if (!current.Contains(id))
            {
                AutoSpriteControlBase control = pressed[id];
                pressed.Remove(id);
                if (control != null) control.PointerUp(false, id);
            }
    }

    AutoSpriteControlBase BeganOn(Touch t)
    {
        if (t.phase == TouchPhase.Began && (!began.TryGetValue(t.fingerId, out var b) || b.frame != Time.frameCount))
            began[t.fingerId] = (Time.frameCount, ControlAt(t.position));
        return began.TryGetValue(t.fingerId, out var entry) ? entry.control : null;
    }

    /// <summary>The shown, enabled control at a screen point, the one nearest the camera if several.</summary>
    public static AutoSpriteControlBase ControlAt(Vector2 screenPos)
    {
        AutoSpriteControlBase best = null;
        float bestDepth = float.MaxValue;
        foreach (AutoSpriteControlBase c in Object.FindObjectsOfType(typeof(AutoSpriteControlBase)))
        {
            if (!c.AcceptsInput || !c.enabled || !c.IsShown || !IsOver(c, screenPos)) continue;
            float depth = c.RenderCameraOrMain.WorldToScreenPoint(c.transform.position).z;
            if (depth < bestDepth) { best = c; bestDepth = depth; }
        }
        return best;
    }

    static bool IsOver(SpriteRoot s, Vector2 screenPos)
    {
        return s.GetScreenRect(out Rect r) && r.Contains(screenPos);
    }
}
