// Stand-in for EZGUI's UISlider: a slider whose value (0..1) is kept and reported to its input delegate as the knob is dragged; draws nothing.
using UnityEngine;

public class UISlider : SpriteRoot, IUIObject
{
    private float _value;
    private UIScrollKnob _knob;
    private EZInputDelegate _inputDelegate;

    public float Value
    {
        get { return _value; }
        set
        {
            _value = Mathf.Clamp01(value);
            PlaceKnob();
        }
    }

    public UIScrollKnob GetKnob()
    {
        return _knob;
    }

    public void SetInputDelegate(EZInputDelegate del)
    {
        _inputDelegate = del;
    }

    public void OnInput(ref POINTER_INFO ptr)
    {
        if (!isActiveAndEnabled)
        {
            return;
        }
        if (ptr.targetObj == null)
        {
            ptr.targetObj = this;
        }
        if (_inputDelegate != null)
        {
            _inputDelegate(ref ptr);
        }
    }

    /// <summary>
    /// What dragging the knob to a value does: a PRESS, the value set (clamped to 0..1) and a DRAG, then a RELEASE
    /// go to the input delegate. Nothing happens while the slider is disabled or its object inactive.
    /// </summary>
    public void Slide(float value)
    {
        if (!isActiveAndEnabled)
        {
            return;
        }
        POINTER_INFO ptr = new POINTER_INFO();
        ptr.targetObj = this;
        ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
        OnInput(ref ptr);
        Value = value;
        ptr.evt = POINTER_INFO.INPUT_EVENT.DRAG;
        OnInput(ref ptr);
        ptr.evt = POINTER_INFO.INPUT_EVENT.RELEASE;
        OnInput(ref ptr);
    }

    private void Start()
    {
        if (_knob == null)
        {
            GameObject knobObject = new GameObject(name + " - Knob");
            knobObject.layer = gameObject.layer;
            knobObject.transform.parent = transform;
            knobObject.transform.localPosition = Vector3.zero;
            _knob = knobObject.AddComponent<UIScrollKnob>();
        }
        PlaceKnob();
    }

    private void PlaceKnob()
    {
        if (_knob != null)
        {
            _knob.transform.localPosition = new Vector3((_value - 0.5f) * width, 0f, 0f);
        }
    }
}
