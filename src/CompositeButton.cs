/*
 * Adds caption colour feedback and an optional pulsing blink to the UIButton on the same object.
 * Awake caches the button and the child SpriteText caption and registers OnInput, and OnDestroy
 * unregisters it. OnInput switches the caption to the tapped colour on press and back on release
 * or move-off. On tap it also raises the static OnPressEvent with this button. While Blink(true)
 * is active, Update drives the button's alpha each frame.
 */
using System;
using UnityEngine;

public class CompositeButton : MonoBehaviour
{
    private const float BLINK_PERIOD_SEC = 1.0f;
    private const float BLINK_MIN_ALPHA = 0.3f;

    /// <summary>
    /// Static, so every subscriber hears taps from all CompositeButton instances and must check the
    /// sender it receives.
    /// </summary>
    public static event Action<CompositeButton> OnPressEvent;

    private Color _captionTappedColor = Color.gray;
    private Color _captionUntappedColor = Color.white;

    private UIButton _button;
    private SpriteText _caption;
    private bool _isBlinking;
    private float _blinkTime;

    public Color CaptionTappedColor
    {
        get { return _captionTappedColor; }
        set { _captionTappedColor = value; }
    }

    public Color CaptionUntappedColor
    {
        get { return _captionUntappedColor; }
        // The untapped colour is applied to the caption at once, while CaptionTappedColor only
        // shows on the next press.
        set
        {
            _captionUntappedColor = value;
            SetCaptionColor(value);
        }
    }

    void Awake()
    {
        _button = GetComponent<UIButton>();
        _caption = GetComponentInChildren<SpriteText>();
        if (_button != null)
        {
            _button.AddInputDelegate(OnInput);
        }
    }

    void OnDestroy()
    {
        if (_button != null)
        {
            _button.RemoveInputDelegate(OnInput);
        }
    }

    void Update()
    {
        if (!_isBlinking || _button == null)
        {
            return;
        }

        _blinkTime += Time.deltaTime;
        // |sin(t·π/period)| runs 0→1→0 once per period. With the 1 s period, t = 0.5 gives phase 1
        // and full alpha, and t = 1.0 gives phase 0 and alpha 0.3.
        float phase = Mathf.Abs(Mathf.Sin(_blinkTime * Mathf.PI / BLINK_PERIOD_SEC));
        _button.SetColor(new Color(1.0f, 1.0f, 1.0f, Mathf.Lerp(BLINK_MIN_ALPHA, 1.0f, phase)));
    }

    public void Blink(bool blink)
    {
        _isBlinking = blink;
        // Resetting the clock starts each blink at minimum alpha; switching blinking off restores
        // opaque white.
        _blinkTime = 0.0f;
        if (!blink && _button != null)
        {
            _button.SetColor(Color.white);
        }
    }

    public void SetCaptionText(string text)
    {
        // Retries the lookup when no caption has been cached yet.
        if (_caption == null)
        {
            _caption = GetComponentInChildren<SpriteText>();
        }
        if (_caption == null)
        {
            return;
        }
        // With a LocalizationComponent on the caption, text goes through its SetString instead of
        // being written to Text directly.
        LocalizationComponent localization = _caption.GetComponent<LocalizationComponent>();
        if (localization != null)
        {
            localization.SetString(text);
        }
        else
        {
            _caption.Text = text;
        }
    }

    private void OnInput(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
                SetCaptionColor(_captionTappedColor);
                break;
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
            case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
                SetCaptionColor(_captionUntappedColor);
                break;
            case POINTER_INFO.INPUT_EVENT.TAP:
                SetCaptionColor(_captionUntappedColor);
                if (OnPressEvent != null)
                {
                    OnPressEvent(this);
                }
                break;
        }
    }

    private void SetCaptionColor(Color color)
    {
        if (_caption != null)
        {
            _caption.SetColor(color);
        }
    }
}
