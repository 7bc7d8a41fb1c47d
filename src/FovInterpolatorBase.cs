/*
 * Animates a camera's field of view from its value at construction to a target over a duration,
 * one step per Update call. Subclasses shape the curve through TimeFunction, which receives the
 * remaining fraction of time (1 at the start, 0 at the end); a result of 1 gives the start FOV and
 * 0 gives the end FOV.
 */
using UnityEngine;

public abstract class FovInterpolatorBase
{
    readonly Camera _camera;
    readonly float _startFov;
    readonly float _endFov;
    readonly float _duration;
    float _timeLeft;

    public FovInterpolatorBase(Camera camera, float endFov, float duration)
    {
        _camera = camera;
        _startFov = camera.fov;
        _endFov = endFov;
        _duration = duration;
        _timeLeft = _duration;
    }

    public bool Finished
    {
        get
        {
            return _timeLeft <= 0f;
        }
    }

    public void Update()
    {
        if (Finished)
        {
            return;
        }

        if (Time.timeScale > 0)
        {
            // Dividing by timeScale counts unscaled seconds, so slow motion does not slow the
            // change; at a time scale of zero the timer does not advance.
            _timeLeft -= Time.deltaTime / (Time.timeScale);
        }
        if (_timeLeft < 0f)
        {
            _timeLeft = 0f;
        }
        if (_camera != null)
        {
			_camera.fov = Mathf.Lerp(_endFov, _startFov, TimeFunction(_timeLeft / _duration));
        }
    }

    public abstract float TimeFunction(float t);
}
