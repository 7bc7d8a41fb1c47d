// Stand-in for EZGUI's IUIObject: a control that can be the target of a pointer event.
using UnityEngine;

public interface IUIObject
{
    GameObject gameObject { get; }
    Transform transform { get; }
    string name { get; }

    void OnInput(ref POINTER_INFO ptr);
}
