// Stand-in for EZGUI's IUIListObject: an item held by a UIScrollList.
using UnityEngine;

public interface IUIListObject
{
    GameObject gameObject { get; }
    Transform transform { get; }
    int Index { get; set; }
}
