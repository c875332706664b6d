// Stand-in for the EZ GUI plug-in's UIScrollList, its item interface IUIListObject and the item
// container UIListItemContainer. Written from how src/ (MenuScrollList, OptionsUI, ListHandler) calls them.
// The list keeps its items in order, parents them to itself and lays them out one after another from the
// top (vertical) or the left (horizontal) of its viewable area; it does not scroll or clip.
using System.Collections.Generic;
using UnityEngine;

public interface IUIListObject
{
    GameObject gameObject { get; }
    Transform transform { get; }
    /// <summary>The item's position in its list.</summary>
    int Index { get; set; }
    UIScrollList List { get; set; }
    /// <summary>The item's width and height in the list's units.</summary>
    Vector2 ItemSize { get; }
}

/// <summary>Stand-in for EZ GUI's UIListItemContainer: makes any object (with its children) a list item.
/// Its size is width and height when set, else the largest sprite or label under it.</summary>
public class UIListItemContainer : MonoBehaviour, IUIListObject
{
    public float width, height;

    public int Index { get; set; }
    public UIScrollList List { get; set; }

    public Vector2 ItemSize
    {
        get
        {
            if (width > 0f && height > 0f) return new Vector2(width, height);
            float w = width, h = height;
            foreach (SpriteRoot s in GetComponentsInChildren<SpriteRoot>(true))
            {
                Vector3 scale = s.transform.lossyScale, own = transform.lossyScale;
                if (width <= 0f) w = Mathf.Max(w, s.width * Mathf.Abs(scale.x / own.x));
                if (height <= 0f) h = Mathf.Max(h, s.height * Mathf.Abs(scale.y / own.y));
            }
            return new Vector2(w, h);
        }
    }
}

public class UIScrollList : MonoBehaviour
{
    public enum ORIENTATION { HORIZONTAL, VERTICAL }

    public ORIENTATION orientation = ORIENTATION.VERTICAL;
    /// <summary>The area the list shows, in its local units.</summary>
    public Vector2 viewableArea;
    public float itemSpacing;
    public Camera renderCamera;
    /// <summary>Items added are activated (with their children), as EZ GUI does by default.</summary>
    public bool activateWhenAdding = true;

    /// <summary>The area actually shown: the viewable area from Start on, or the pixel dimensions given to
    /// SetViewableAreaPixelDimensions in local units.</summary>
    public Vector2 viewableAreaActual;

    readonly List<IUIListObject> items = new List<IUIListObject>();

    protected void Start()
    {
        viewableAreaActual = viewableArea;
        if (renderCamera == null) renderCamera = Camera.main;
        PositionItems();
    }

    public int Count { get { return items.Count; } }

    public IUIListObject GetItem(int index) { return index >= 0 && index < items.Count ? items[index] : null; }

    /// <summary>The length of all items along the list's orientation, spacing included.</summary>
    public float ContentExtents
    {
        get
        {
            float total = 0f;
            foreach (IUIListObject item in items)
                total += orientation == ORIENTATION.VERTICAL ? item.ItemSize.y : item.ItemSize.x;
            return total + itemSpacing * Mathf.Max(0, items.Count - 1);
        }
    }

    /// <summary>Adds an object at the end; one without an IUIListObject gets a UIListItemContainer.</summary>
    public IUIListObject AddItem(GameObject itemGO)
    {
        var item = (IUIListObject)itemGO.GetComponent(typeof(IUIListObject));
        if (item == null) item = itemGO.AddComponent<UIListItemContainer>();
        AddItem(item);
        return item;
    }

    public void AddItem(IUIListObject item) { InsertItem(item, items.Count, false); }

    public void InsertItem(IUIListObject item, int position) { InsertItem(item, position, false); }

    public void InsertItem(IUIListObject item, int position, bool doEasing)
    {
        if (item == null) return;
        items.Remove(item);
        items.Insert(Mathf.Clamp(position, 0, items.Count), item);
        item.List = this;
        item.transform.parent = transform;
        if (activateWhenAdding) item.gameObject.SetActiveRecursively(true);
        PositionItems();
    }

    public void RemoveItem(IUIListObject item, bool destroy) { RemoveItem(item, destroy, false); }

    public void RemoveItem(IUIListObject item, bool destroy, bool doEasing)
    {
        if (item == null || !items.Remove(item)) return;
        item.List = null;
        if (destroy) Object.Destroy(item.gameObject);
        else item.transform.parent = null;
        PositionItems();
    }

    public void RemoveItem(int index, bool destroy) { RemoveItem(GetItem(index), destroy, false); }

    public void ClearList(bool destroy)
    {
        foreach (IUIListObject item in items.ToArray()) RemoveItem(item, destroy, false);
    }

    /// <summary>Sets the shown area from screen pixels, converted through the camera at the list's distance.</summary>
    public void SetViewableAreaPixelDimensions(Camera cam, int width, int height)
    {
        float perPixel = SpriteRoot.WorldUnitsPerPixel(cam, transform.position);
        Vector3 scale = transform.lossyScale;
        viewableAreaActual = new Vector2(width * perPixel / Mathf.Abs(scale.x), height * perPixel / Mathf.Abs(scale.y));
        PositionItems();
    }

    /// <summary>Lays the items out in order from the top (or left) edge of the shown area.</summary>
    public void PositionItems()
    {
        Vector2 area = viewableAreaActual == Vector2.zero ? viewableArea : viewableAreaActual;
        float offset = 0f;
        for (int i = 0; i < items.Count; i++)
        {
            IUIListObject item = items[i];
            item.Index = i;
            if (item.gameObject == null) continue;
            Vector2 size = item.ItemSize;
            item.transform.localPosition = orientation == ORIENTATION.VERTICAL
                ? new Vector3(0f, area.y * 0.5f - offset - size.y * 0.5f, 0f)
                : new Vector3(-area.x * 0.5f + offset + size.x * 0.5f, 0f, 0f);
            offset += (orientation == ORIENTATION.VERTICAL ? size.y : size.x) + itemSpacing;
        }
    }
}
