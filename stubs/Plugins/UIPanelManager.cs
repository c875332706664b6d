// Stand-in for the EZ GUI plug-in's panels: UIPanelBase (a panel: an object shown or dismissed as a whole),
// UIPanel, and UIPanelManager (shows one of its child panels at a time, CurrentPanel). Written from how
// src/ calls them. Transitions are immediate: a panel is active while shown and inactive once dismissed.
using System.Collections.Generic;
using UnityEngine;

public class UIPanelBase : MonoBehaviour
{
    public bool IsShown { get { return this != null && gameObject.activeInHierarchy; } }

    public virtual void BringIn() { gameObject.SetActive(true); }
    public virtual void Dismiss() { gameObject.SetActive(false); }
}

public class UIPanel : UIPanelBase { }

public class UIPanelManager : MonoBehaviour
{
    UIPanelBase current;
    readonly Stack<UIPanelBase> history = new Stack<UIPanelBase>();

    public UIPanelBase CurrentPanel { get { return current; } }

    /// <summary>The panels under the manager, shown or not.</summary>
    public UIPanelBase[] Panels { get { return GetComponentsInChildren<UIPanelBase>(true); } }

    /// <summary>Dismisses the current panel and shows <paramref name="panel"/>, remembering the one before for MoveBack.</summary>
    public void BringIn(UIPanelBase panel)
    {
        if (panel == null || panel == current) return;
        if (current != null) { current.Dismiss(); history.Push(current); }
        panel.BringIn();
        current = panel;
    }

    public void BringIn(string panelName) { BringIn(FindPanel(panelName)); }

    /// <summary>Shows again the panel shown before the current one; false when there is none.</summary>
    public bool MoveBack()
    {
        while (history.Count > 0)
        {
            UIPanelBase previous = history.Pop();
            if (previous == null) continue;
            if (current != null) current.Dismiss();
            previous.BringIn();
            current = previous;
            return true;
        }
        return false;
    }

    public UIPanelBase FindPanel(string panelName)
    {
        foreach (UIPanelBase p in Panels)
            if (p.name == panelName) return p;
        Debug.LogWarning("UIPanelManager " + name + " has no panel named " + panelName);
        return null;
    }
}
