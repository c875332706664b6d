using UnityEngine;

/// <summary>
/// A modal message with a title and OK and Cancel buttons. OK calls the confirm method on its
/// target, Cancel the cancel method on its own, and either closes the dialog.
/// </summary>
public class Dialog : MonoBehaviour
{
    public SpriteText titleLabel;
    public SpriteText messageLabel;
    public UIButton okButton;
    public UIButton cancelButton;

    private MonoBehaviour confirmTarget;
    private string confirmMethod;
    private MonoBehaviour cancelTarget;
    private string cancelMethod;

    /// <summary>
    /// Shows a dialog and returns its object; a button that is not asked for stays hidden.
    /// </summary>
    public static GameObject Show(string message, string title, bool showOk, bool showCancel,
                                  MonoBehaviour target, string method, MonoBehaviour cancelTarget, string cancelMethod)
    {
        GameObject go = new GameObject("Dialog");
        Dialog dialog = go.AddComponent<Dialog>();
        dialog.confirmTarget = target;
        dialog.confirmMethod = method;
        dialog.cancelTarget = cancelTarget;
        dialog.cancelMethod = cancelMethod;

        dialog.titleLabel = AddChild<SpriteText>(go, "Title");
        dialog.titleLabel.Text = title;
        dialog.messageLabel = AddChild<SpriteText>(go, "Message");
        dialog.messageLabel.Text = message;
        dialog.okButton = AddButton(dialog, "OK", "OkPressed", showOk);
        dialog.cancelButton = AddButton(dialog, "Cancel", "CancelPressed", showCancel);
        return go;
    }

    /// <summary>
    /// A dialog with no buttons, to be destroyed by the caller.
    /// </summary>
    public static GameObject ShowWaitDialog()
    {
        return Show(GALocalization.Get("Please wait..."), string.Empty, false, false, null, null, null, null);
    }

    /// <summary>
    /// Closes the dialog without calling either method.
    /// </summary>
    public void ForceClose()
    {
        Destroy(gameObject);
    }

    private void OkPressed()
    {
        if (confirmTarget != null && !string.IsNullOrEmpty(confirmMethod))
        {
            confirmTarget.Invoke(confirmMethod, 0.0f);
        }
        ForceClose();
    }

    private void CancelPressed()
    {
        if (cancelTarget != null && !string.IsNullOrEmpty(cancelMethod))
        {
            cancelTarget.Invoke(cancelMethod, 0.0f);
        }
        ForceClose();
    }

    private static T AddChild<T>(GameObject parent, string name) where T : Component
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child.AddComponent<T>();
    }

    private static UIButton AddButton(Dialog dialog, string text, string method, bool shown)
    {
        UIButton button = AddChild<UIButton>(dialog.gameObject, text);
        button.Text = GALocalization.Get(text);
        button.scriptWithMethodToInvoke = dialog;
        button.methodToInvoke = method;
        button.Hide(!shown);
        return button;
    }
}
