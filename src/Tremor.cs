/*
 * Shakes the object's local position with random x and y offsets that fade linearly to zero over
 * the duration, then restores the original position.
 */
using UnityEngine;

public class Tremor : MonoBehaviour
{
    private Vector3 _originalPosition;
    private float _amplitude;
    private float _duration;
    private float _timeLeft;

    public void StartTremor(float amplitude, float duration)
    {
        // The rest position is captured only when no tremor is running. Otherwise, a restart
        // mid-shake would save a shaken position.
        if (_timeLeft <= 0.0f)
        {
            _originalPosition = transform.localPosition;
        }
        _amplitude = amplitude;
        _duration = duration;
        _timeLeft = duration;
    }

    void Update()
    {
        if (_timeLeft <= 0.0f)
        {
            return;
        }

        _timeLeft -= Time.deltaTime;
        if (_timeLeft <= 0.0f)
        {
            transform.localPosition = _originalPosition;
            return;
        }

        // For example, with an amplitude of 2, a duration of 1 and 0.25 left, each offset lies
        // within ±0.5.
        float fade = _duration > 0.0f ? _timeLeft / _duration : 0.0f;
        float offsetX = Random.Range(-1.0f, 1.0f) * _amplitude * fade;
        float offsetY = Random.Range(-1.0f, 1.0f) * _amplitude * fade;
        transform.localPosition = _originalPosition + new Vector3(offsetX, offsetY, 0.0f);
    }
}
