/*
 * Shows CurrValue out of MaxValue by shrinking a bar sprite horizontally, and each setter redraws
 * it. Until a sprite is found, the setters only store their values.
 */
using UnityEngine;

public class GUIProgressBar : MonoBehaviour
{
    private const string BAR_NAME = "Bar";

    private PackedSprite _bar;
    private float _barFullWidth;
    private int _maxValue = 1;
    private int _currValue;

    public int MaxValue
    {
        get { return _maxValue; }
        set
        {
            _maxValue = value;
            Refresh();
        }
    }

    public int CurrValue
    {
        get { return _currValue; }
        set
        {
            _currValue = value;
            Refresh();
        }
    }

    public float Progress
    {
        // Clamped to 0..1, and 0 when MaxValue ≤ 0: 3 of 4 gives 0.75, so the bar is drawn at 75%
        // of its full width.
        get { return _maxValue > 0 ? Mathf.Clamp01((float)_currValue / _maxValue) : 0.0f; }
    }

    private void Refresh()
    {
        if (_bar == null)
        {
            Transform barTransform = transform.FindChild(BAR_NAME);
            _bar = barTransform != null ? barTransform.GetComponent<PackedSprite>() : GetComponentInChildren<PackedSprite>();
            if (_bar == null)
            {
                return;
            }
            // The width at the first successful refresh is kept as 100%, since later refreshes
            // change the sprite's width.
            _barFullWidth = _bar.width;
        }
        _bar.SetSize(_barFullWidth * Progress, _bar.height);
    }
}
