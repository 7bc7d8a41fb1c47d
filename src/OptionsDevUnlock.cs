/*
 * Hidden unlock gesture: seven taps on the child DevUnlockButton within three seconds of the first
 * tap raise UnlockedEvent once, and later taps are ignored.
 */
using System;
using UnityEngine;

public class OptionsDevUnlock : MonoBehaviour
{
    private const string UNLOCK_BUTTON_NAME = "DevUnlockButton";
    private const int TAPS_TO_UNLOCK = 7;
    private const float TAPS_TIMEOUT_SEC = 3.0f;

    public event Action UnlockedEvent;

    private UIButton _button;
    private int _tapsCount;
    private float _firstTapTime;
    private bool _isUnlocked;

    void Start()
    {
        Transform buttonTransform = transform.FindChild(UNLOCK_BUTTON_NAME);
        if (buttonTransform != null)
        {
            _button = buttonTransform.GetComponent<UIButton>();
            GUIUtils.HookButton(_button, OnTap);
        }
    }

    void OnDestroy()
    {
        GUIUtils.UnHookButton(_button);
    }

    private void OnTap()
    {
        if (_isUnlocked)
        {
            return;
        }

        // realtimeSinceStartup ignores Time.timeScale, so pausing or slow motion does not stretch
        // the window.
        float now = Time.realtimeSinceStartup;
        // A burst restarts on the first tap or when more than 3 s have passed since its first tap;
        // taps at 0, 1 and 2 s then one at 4 s restart the count at 1.
        if (_tapsCount == 0 || now - _firstTapTime > TAPS_TIMEOUT_SEC)
        {
            _tapsCount = 0;
            _firstTapTime = now;
        }

        ++_tapsCount;
        if (_tapsCount >= TAPS_TO_UNLOCK)
        {
            // Set before raising so the event fires once even if a handler taps again.
            _isUnlocked = true;
            if (UnlockedEvent != null)
            {
                UnlockedEvent();
            }
        }
    }
}
