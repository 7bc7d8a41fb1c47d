/*
 * Turns a transform from a start rotation to an end rotation over a fixed time by linear
 * quaternion interpolation, one step per Update. It uses unscaled time, so it keeps running when
 * Time.timeScale is 0. CurrentTime can be read or set to seek, and GetRotationIn samples the curve
 * without touching the transform.
 */
using UnityEngine;

public class Rotator
{
    private Transform _transformToRotate;
    private Quaternion _startRotation = Quaternion.identity;
    private Quaternion _endRotation = Quaternion.identity;
    private float _timeElapsed;
    private float _totalTime;
    private float _t;
    private bool _finished;

    public Rotator(Transform transform, Quaternion start, Quaternion end, float time)
    {
        _startRotation = start;
        _endRotation = end;
        _totalTime = time;
        _transformToRotate = transform;
    }

    public bool IsRotationFinished()
    {
        return _t > 1.0f;
    }

    public float Progress
    {
        get { return _t; }
    }

    public Quaternion GetRotationIn(float time, out float t)
    {
        t = time / _totalTime;
        if (t > 1.0f)
        {
            return _endRotation;
        }
        return Quaternion.Lerp(_startRotation, _endRotation, t);
    }

    public float CurrentTime
    {
        get { return _timeElapsed; }
        set { _timeElapsed = value; }
    }

    /// <summary>
    /// The fraction is computed before time advances, so the first call applies the start rotation.
    /// Once the fraction passes 1, the end rotation is applied once and later calls leave the
    /// transform alone.
    /// </summary>
    public void Update()
    {
        _t = _timeElapsed / _totalTime;
        if (_t > 1.0f && !_finished)
        {
            _finished = true;
            _transformToRotate.rotation = _endRotation;
            return;
        }
        else
        {
            if (!_finished)
            {
                _transformToRotate.rotation = Quaternion.Lerp(_startRotation, _endRotation, _t);
            }
        }
        _timeElapsed += Time.unscaledDeltaTime;
    }
}
