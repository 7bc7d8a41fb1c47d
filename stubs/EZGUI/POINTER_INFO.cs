// Stand-in for EZGUI's POINTER_INFO: one pointer (touch or mouse) event as the UI manager hands it to controls and listeners.
using UnityEngine;

public struct POINTER_INFO
{
    public enum INPUT_EVENT
    {
        NO_CHANGE,
        PRESS,
        RELEASE,
        TAP,
        MOVE,
        MOVE_OFF,
        RELEASE_OFF,
        DRAG
    }

    public INPUT_EVENT evt;
    public Vector3 devicePos;
    public Vector3 origPos;
    public Vector3 inputDelta;
    public int actionID;
    public IUIObject targetObj;
}
