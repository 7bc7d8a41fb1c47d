// Stand-in for EZGUI's UIManager: the input manager; its pointer listeners and the target control get each pointer event handed to SendPointer.
using UnityEngine;

public class UIManager : MonoBehaviour
{
    public delegate void PointerInfoDelegate(POINTER_INFO ptr);

    private PointerInfoDelegate _mouseTouchListeners;

    public void AddMouseTouchPtrListener(PointerInfoDelegate del)
    {
        _mouseTouchListeners += del;
    }

    /// <summary>
    /// What the manager does with a pointer event it has polled: the mouse/touch listeners get it,
    /// then the control it hit (ptr.targetObj), if any and still alive.
    /// </summary>
    public void SendPointer(POINTER_INFO ptr)
    {
        if (_mouseTouchListeners != null)
        {
            _mouseTouchListeners(ptr);
        }
        Object target = ptr.targetObj as Object;
        if (target != null)
        {
            ptr.targetObj.OnInput(ref ptr);
        }
    }
}
