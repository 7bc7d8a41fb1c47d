// Stand-in for EZGUI's UIScrollList: a scrolling list keeping its items in order under it and its scroll position (0..1); draws nothing.
using System.Collections.Generic;
using UnityEngine;

public class UIScrollList : MonoBehaviour
{
    public Camera renderCamera;

    private List<IUIListObject> _items = new List<IUIListObject>();
    private float _scrollPosition;
    private ItemSnappedDelegate _itemSnappedDelegate;

    public int Count
    {
        get { return _items.Count; }
    }

    public float ScrollPosition
    {
        get { return _scrollPosition; }
        set { _scrollPosition = Mathf.Clamp01(value); }
    }

    public void AddItem(UIListItemContainer item)
    {
        InsertItem(item, _items.Count);
    }

    public void AddItem(GameObject itemGO)
    {
        if (itemGO == null)
        {
            return;
        }
        IUIListObject item = itemGO.GetComponent(typeof(IUIListObject)) as IUIListObject;
        if (item == null)
        {
            item = itemGO.AddComponent<UIListItemContainer>();
        }
        InsertItem(item, _items.Count);
    }

    public void InsertItem(IUIListObject item, int position)
    {
        if (item == null)
        {
            return;
        }
        position = Mathf.Clamp(position, 0, _items.Count);
        item.transform.parent = transform;
        _items.Insert(position, item);
        UpdateIndices();
    }

    public IUIListObject GetItem(int index)
    {
        if (index < 0 || index >= _items.Count)
        {
            return null;
        }
        return _items[index];
    }

    public void ClearList(bool destroy)
    {
        foreach (IUIListObject item in _items)
        {
            if ((item as Object) == null)
            {
                continue;
            }
            if (destroy)
            {
                Destroy(item.gameObject);
            }
            else
            {
                item.transform.parent = null;
                item.gameObject.SetActiveRecursively(false);
            }
        }
        _items.Clear();
        _scrollPosition = 0f;
    }

    public void ScrollListTo(float pos)
    {
        ScrollPosition = pos;
    }

    /// <summary>
    /// scrollTime is ignored here: the position jumps at once to index/(count-1), so item 2 of 5
    /// gives 0.5, and the snapped delegate fires immediately. EZGUI instead scrolls over
    /// scrollTime.
    /// </summary>
    public void ScrollToItem(int index, float scrollTime)
    {
        IUIListObject item = GetItem(index);
        if (item == null)
        {
            return;
        }
        ScrollPosition = _items.Count > 1 ? (float)index / (_items.Count - 1) : 0f;
        if (_itemSnappedDelegate != null)
        {
            _itemSnappedDelegate(item);
        }
    }

    public void AddItemSnappedDelegate(ItemSnappedDelegate del)
    {
        _itemSnappedDelegate += del;
    }

    public void UpdateCamera()
    {
        int layerBit = 1 << gameObject.layer;
        foreach (Camera cam in Camera.allCameras)
        {
            if ((cam.cullingMask & layerBit) != 0)
            {
                renderCamera = cam;
                return;
            }
        }
    }

    private void UpdateIndices()
    {
        for (int i = 0; i < _items.Count; ++i)
        {
            _items[i].Index = i;
        }
    }
}
