/*
 * Tracks the left mouse button as a two-state machine and exposes per-frame pointer movement
 * scaled by screen size. Update first checks for a press or release, then refreshes the delta
 * while the button is held. The delta is zeroed on release.
 */
using UnityEngine;

public class SimpleInputController : MonoBehaviour
{
    enum State
    {
        Pressed,
        NotPressed
    }

    State _state;

    Vector3 _lastPressedPos;

    Vector3 _posDelta;
    public float PosDeltaX
    {
        get
        {
            // Normalized by screen size. A 96-pixel move on a 1920-wide screen reads 0.05.
            return _posDelta.x * _screenSizeCoeff.x;
        }
    }
    public float PosDeltaY
    {
        get
        {
            return _posDelta.y * _screenSizeCoeff.y;
        }
    }

    Vector2 _screenSizeCoeff;


    public bool IsPressed()
    {
        return _state == State.Pressed;
    }

    void Start()
    {
        _state = State.NotPressed;
        _posDelta = Vector3.zero;
        // The coefficients are computed once. Before Start runs they are zero, so both deltas read
        // zero.
        _screenSizeCoeff.x = 1.0f / Screen.width;
        _screenSizeCoeff.y = 1.0f / Screen.height;
    }

    void Update()
    {
        CheckStates();
        // On the frame a press begins, PressStarted has just stored the current position, so the
        // first delta is zero.
        if (_state == State.Pressed)
        {
            UpdateDelta();
        }
    }

    private void UpdateDelta()
    {
        Vector3 currentPos = InputPosition();
        _posDelta = currentPos - _lastPressedPos;
        _lastPressedPos = currentPos;
    }

    private void CheckStates()
    {
        switch (_state)
        {
            case State.NotPressed:
                {
                    if (InputAvailable())
                    {
                        PressStarted();
                    }
                    break;
                }
            case State.Pressed:
                {
                    if (InputAvailable() == false)
                    {
                        PressEnded();
                    }
                    break;
                }
        }
    }

    private void PressStarted()
    {
        _state = State.Pressed;
        _lastPressedPos = InputPosition();
    }

    private void PressEnded()
    {
        _state = State.NotPressed;
        _posDelta = Vector3.zero;
    }

    private bool InputAvailable()
    {
        return Input.GetMouseButton(0);
    }

    private Vector3 InputPosition()
    {
        return Input.mousePosition;
    }
}
