// Stand-in for the EZ GUI plug-in's controls: AutoSpriteControlBase (their common base), UIButton,
// UIStateToggleBtn, UISlider, UIProgressBar and UITextField, with the pointer event POINTER_INFO, the
// delegate types and IUIObject. Written from how src/ calls them. The controls keep their state for real;
// the start program and tests act as the user through PointerDown, PointerUp and Press (and Slide, Type),
// which UIManager also calls for touches that land on a control.
using UnityEngine;

/// <summary>One pointer event given to a control's input delegates.</summary>
public struct POINTER_INFO
{
    public enum INPUT_EVENT { NO_CHANGE, PRESS, RELEASE, TAP, MOVE, MOVE_OFF, RELEASE_OFF, DRAG }

    public INPUT_EVENT evt;
    /// <summary>The touch's finger id, or -1 for a press made by the start program or a test.</summary>
    public int id;
}

public interface IUIObject
{
    GameObject gameObject { get; }
    Transform transform { get; }
    bool controlIsEnabled { get; set; }
}

public delegate void EZInputDelegate(ref POINTER_INFO ptr);
public delegate void EZValueChangedDelegate(IUIObject obj);

public class AutoSpriteControlBase : SpriteRoot, IUIObject
{
    /// <summary>The script whose method runs (through Invoke, after <see cref="delay"/>) when the control is tapped or changed.</summary>
    public MonoBehaviour scriptWithMethodToInvoke;
    public string methodToInvoke = "";
    public float delay;
    [SerializeField] SpriteText m_spriteText;
    [SerializeField] bool m_controlIsEnabled = true;

    protected EZInputDelegate inputDelegate;
    protected EZValueChangedDelegate changeDelegate;
    bool pressed;

    /// <summary>The child label showing the control's text; made on first use when the control has none.</summary>
    public SpriteText spriteText
    {
        get
        {
            if (m_spriteText == null)
            {
                var go = new GameObject(name + " text");
                go.transform.parent = transform;
                go.transform.localPosition = new Vector3(0f, 0f, -0.01f);
                go.transform.localRotation = Quaternion.identity;
                go.transform.localScale = Vector3.one;
                m_spriteText = go.AddComponent<SpriteText>();
                m_spriteText.renderCamera = renderCamera;
                if (IsHidden()) m_spriteText.Hide(true);
            }
            return m_spriteText;
        }
        set { m_spriteText = value; }
    }

    public override string Text
    {
        get { return m_spriteText != null ? m_spriteText.Text : ""; }
        set { spriteText.Text = value; }
    }

    public virtual bool controlIsEnabled { get { return m_controlIsEnabled; } set { m_controlIsEnabled = value; } }

    /// <summary>Whether the control takes pointer input at all (a progress bar does not).</summary>
    public virtual bool AcceptsInput { get { return true; } }

    /// <summary>Whether a press now reaches the control: enabled, active, shown and not disabled.</summary>
    public bool IsInteractive
    {
        get { return this != null && AcceptsInput && enabled && gameObject.activeInHierarchy && !IsHidden() && controlIsEnabled; }
    }

    public bool IsPressed { get { return pressed; } }

    public override void Hide(bool tf)
    {
        base.Hide(tf);
        if (m_spriteText != null) m_spriteText.Hide(tf);
        if (tf) pressed = false;
    }

    public void AddInputDelegate(EZInputDelegate del) { inputDelegate += del; }
    public void RemoveInputDelegate(EZInputDelegate del) { inputDelegate -= del; }
    public void AddValueChangedDelegate(EZValueChangedDelegate del) { changeDelegate += del; }

    /// <summary>Acts as the user: the pointer goes down on the control (input delegates get PRESS).
    /// False, and nothing happens, when the control is disabled, hidden or inactive.</summary>
    public bool PointerDown() { return PointerDown(-1); }

    public bool PointerDown(int fingerId)
    {
        if (!IsInteractive) return false;
        pressed = true;
        OnPress();
        SendInput(POINTER_INFO.INPUT_EVENT.PRESS, fingerId);
        return true;
    }

    /// <summary>Acts as the user: the pointer that went down on the control comes up, over it (input
    /// delegates get TAP, then the control acts: a button runs methodToInvoke) or off it (RELEASE_OFF).</summary>
    public void PointerUp(bool overControl = true) { PointerUp(overControl, -1); }

    public void PointerUp(bool overControl, int fingerId)
    {
        if (!pressed) return;
        pressed = false;
        OnRelease();
        SendInput(overControl ? POINTER_INFO.INPUT_EVENT.TAP : POINTER_INFO.INPUT_EVENT.RELEASE_OFF, fingerId);
        if (overControl && this != null && controlIsEnabled) OnTap();
    }

    /// <summary>Acts as the user: a tap on the control (PointerDown then PointerUp over it). The control's
    /// method runs through Invoke, so on the next Engine.Step. False when the control ignored the press.</summary>
    public bool Press()
    {
        if (!PointerDown()) return false;
        PointerUp(true);
        return true;
    }

    protected virtual void OnPress() { }
    protected virtual void OnRelease() { }
    protected virtual void OnTap() { Changed(); }

    /// <summary>The control acted or its value changed: the value-changed delegates, then methodToInvoke.</summary>
    protected void Changed()
    {
        if (changeDelegate != null) changeDelegate(this);
        if (scriptWithMethodToInvoke != null && !string.IsNullOrEmpty(methodToInvoke))
            scriptWithMethodToInvoke.Invoke(methodToInvoke, delay);
    }

    protected void SendInput(POINTER_INFO.INPUT_EVENT evt, int fingerId)
    {
        if (inputDelegate == null) return;
        var ptr = new POINTER_INFO { evt = evt, id = fingerId };
        inputDelegate(ref ptr);
    }
}

/// <summary>Stand-in for EZ GUI's UIButton: a tap runs methodToInvoke on scriptWithMethodToInvoke.</summary>
public class UIButton : AutoSpriteControlBase
{
    public enum CONTROL_STATE { NORMAL, OVER, ACTIVE, DISABLED }

    [SerializeField] CONTROL_STATE m_controlState = CONTROL_STATE.NORMAL;

    public CONTROL_STATE controlState { get { return m_controlState; } }

    public void SetControlState(CONTROL_STATE state)
    {
        m_controlState = state;
        base.controlIsEnabled = state != CONTROL_STATE.DISABLED;
    }

    public override bool controlIsEnabled
    {
        get { return base.controlIsEnabled; }
        set { SetControlState(value ? CONTROL_STATE.NORMAL : CONTROL_STATE.DISABLED); }
    }

    protected override void OnPress() { if (m_controlState != CONTROL_STATE.DISABLED) m_controlState = CONTROL_STATE.ACTIVE; }
    protected override void OnRelease() { if (m_controlState == CONTROL_STATE.ACTIVE) m_controlState = CONTROL_STATE.NORMAL; }
}

/// <summary>Stand-in for EZ GUI's UIStateToggleBtn: a button cycling through its states. A tap advances
/// the state (ToggleState), then runs methodToInvoke.</summary>
public class UIStateToggleBtn : AutoSpriteControlBase
{
    public string[] stateNames = { "On", "Off" };
    [SerializeField] int curStateIndex;

    public int StateNum { get { return curStateIndex; } }

    /// <summary>Sets the state, wrapping an index past either end.</summary>
    public void SetToggleState(int s)
    {
        int n = Mathf.Max(1, stateNames.Length);
        curStateIndex = ((s % n) + n) % n;
    }

    public void SetToggleState(string stateName)
    {
        int i = System.Array.IndexOf(stateNames, stateName);
        if (i >= 0) SetToggleState(i);
    }

    /// <summary>Advances to the next state, wrapping, and returns the new state number.</summary>
    public int ToggleState()
    {
        SetToggleState(curStateIndex + 1);
        return curStateIndex;
    }

    protected override void OnTap()
    {
        ToggleState();
        Changed();
    }
}

/// <summary>Stand-in for EZ GUI's UISlider: a Value from 0 to 1. Setting Value from code changes it
/// silently; the user's Slide also runs the value-changed delegates and methodToInvoke.</summary>
public class UISlider : AutoSpriteControlBase
{
    [SerializeField] float m_value;

    public float Value { get { return m_value; } set { m_value = Mathf.Clamp01(value); } }

    /// <summary>Acts as the user: drags the knob to <paramref name="value"/> (clamped to 0..1). False when
    /// the slider is disabled, hidden or inactive.</summary>
    public bool Slide(float value)
    {
        if (!PointerDown()) return false;
        Value = value;
        SendInput(POINTER_INFO.INPUT_EVENT.DRAG, -1);
        Changed();
        PointerUp(true);
        return true;
    }

    protected override void OnTap() { }
}

/// <summary>Stand-in for EZ GUI's UIProgressBar: a Value from 0 to 1; it takes no input.</summary>
public class UIProgressBar : AutoSpriteControlBase
{
    [SerializeField] float m_value;

    public float Value { get { return m_value; } set { m_value = Mathf.Clamp01(value); } }

    public override bool AcceptsInput { get { return false; } }
}

/// <summary>Stand-in for EZ GUI's UITextField: an editable text (Content). A password field shows its
/// text masked.</summary>
public class UITextField : AutoSpriteControlBase
{
    public int maxLength;
    public bool password;
    public string maskingCharacter = "*";
    [SerializeField] string content = "";


    /// <summary>The text as entered (the shown Text is masked for a password field).</summary>
    public string Content
    {
        get { return content; }
        set
        {
            content = value ?? "";
            if (maxLength > 0 && content.Length > maxLength) content = content.Substring(0, maxLength);
            base.Text = password ? new string(maskingCharacter.Length > 0 ? maskingCharacter[0] : '*', content.Length) : content;
        }
    }

    public override string Text { get { return base.Text; } set { Content = value; } }

    /// <summary>Acts as the user: taps the field (input delegates get PRESS and TAP), types
    /// <paramref name="text"/> in place of the content, and
    /// commits it (value-changed delegates and methodToInvoke). False when the field ignored the tap.</summary>
    public bool Type(string text)
    {
        if (!PointerDown()) return false;
        PointerUp(true);
        Content = text;
        Changed();
        return true;
    }

    protected override void OnTap() { }
}
