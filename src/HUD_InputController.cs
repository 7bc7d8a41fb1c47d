using UnityEngine;

/// <summary>
/// Intercepts input events from touch gestures (UIManager listeners) and stores the delta of the active pointer.
/// </summary>
[RequireComponent(typeof(UIManager))]
public class HUD_InputController : MonoBehaviour {
    // UI MANANGER

    private static UIManager _uiManager;
    private static UIManager.PointerInfoDelegate _touchListeners;

    // SCREEN SIZE COEFFICIENT

    private static Vector2 _screenSizeCoeff;

    // DELTA STORAGES

    public static Vector3 _posDelta;

    // ACTIVE ACTION ID

    private int _activeAtionID;

    // PUBLIC API

    public static float PosDeltaX { get { return _posDelta.x * _screenSizeCoeff.x; } }
    public static float PosDeltaY { get { return _posDelta.y * _screenSizeCoeff.y; } }

    /// <summary>
    /// Listeners added before any Awake are queued and attached in Awake; afterwards they go
    /// straight to the UIManager.
    /// </summary>
    public static void AddTouchListener(UIManager.PointerInfoDelegate listener) {
        if (null != _uiManager) {
            _uiManager.AddMouseTouchPtrListener(listener);
        } else {
            _touchListeners += listener;
        }
    }

    private void Awake() {
        // getting UI manager
        _uiManager = GetComponent<UIManager>();
        // OnInput and the queued listeners are registered as one combined delegate.
        _uiManager.AddMouseTouchPtrListener(OnInput + _touchListeners);
        // assign invalid value to active action
        _activeAtionID = -1;
        // clear touch and mouse deltas
        _posDelta = Vector3.zero;
        // calculate safety coefficient for normalization
        _screenSizeCoeff.x = 1.0f / Screen.width;
        _screenSizeCoeff.y = 1.0f / Screen.height;
    }

    private void OnInput(POINTER_INFO ptr) {
        switch (ptr.evt) {
            case POINTER_INFO.INPUT_EVENT.PRESS: {
                // Only the first pointer pressed is tracked; further presses are ignored until it
                // ends.
                if (_activeAtionID < 0) {
                    _activeAtionID = ptr.actionID;
                }
            }
            break;

            case POINTER_INFO.INPUT_EVENT.NO_CHANGE:
            case POINTER_INFO.INPUT_EVENT.MOVE:
            case POINTER_INFO.INPUT_EVENT.DRAG: {
                if (ptr.actionID == _activeAtionID) {
                    // The delta is replaced each event, not accumulated.
                    _posDelta = ptr.inputDelta;
                }
            }
            break;

            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.TAP:
            case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
            case POINTER_INFO.INPUT_EVENT.RELEASE_OFF: {
                // Only the tracked pointer ending clears the delta and frees the slot.
                if (ptr.actionID == _activeAtionID) {
                    // invalidate active action
                    _activeAtionID = -1;
                    // remove remaining deltas
                    _posDelta = Vector3.zero;
                }
            }
            break;
        }
    }
}
