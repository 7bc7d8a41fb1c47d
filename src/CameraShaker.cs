/*
 * Shakes a camera for 0.6 s after Shake by moving it each LateUpdate with a fading, sum-of-sines
 * offset in the camera's own view plane. It remembers the offset it added and removes it before
 * adding the next one. If something else has moved the camera since, it takes the new position as
 * the base instead.
 */
using UnityEngine;

public class CameraShaker : MonoBehaviour
{
    private const float SHAKE_DURATION_SEC = 0.6f;
    private const float SHAKE_AMPLITUDE = 0.15f;
    private const float SHAKE_FREQUENCY = 25.0f;

    private float _timeLeft;
    private Vector3 _appliedOffset = Vector3.zero;
    private Vector3 _lastPosition;
    private bool _hasOffset;

    public static CameraShaker Create(Camera camera)
    {
        // Create reuses an existing shaker rather than adding a second one to the camera.
        CameraShaker shaker = camera.gameObject.GetComponent<CameraShaker>();
        if (shaker == null)
        {
            shaker = camera.gameObject.AddComponent<CameraShaker>();
        }
        return shaker;
    }

    public void Shake()
    {
        _timeLeft = SHAKE_DURATION_SEC;
    }

    public void StopShaking()
    {
        _timeLeft = 0.0f;
        RemoveOffset();
    }

    void LateUpdate()
    {
        if (_timeLeft <= 0.0f)
        {
            RemoveOffset();
            return;
        }

        _timeLeft -= Time.deltaTime;
        // Strength fades linearly to zero: with 0.3 s left it is half of 0.15, so 0.075.
        float strength = Mathf.Clamp01(_timeLeft / SHAKE_DURATION_SEC) * SHAKE_AMPLITUDE;
        float t = Time.time * SHAKE_FREQUENCY;
        // A phase-shifted second sample gives y its own wobble. z stays 0, and rotating by the
        // camera keeps the shake in its view plane.
        Vector3 offset = new Vector3(Noise(t), Noise(t + 37.0f), 0.0f) * strength;

        ApplyOffset(transform.rotation * offset);
    }

    private static float Noise(float t)
    {
        // Dividing by 1.75, the sum of the amplitudes, keeps the result within -1..1.
        return (Mathf.Sin(t) + 0.5f * Mathf.Sin(t * 2.3f + 1.7f) + 0.25f * Mathf.Sin(t * 4.1f + 0.3f)) / 1.75f;
    }

    private void ApplyOffset(Vector3 offset)
    {
        Vector3 basePosition = transform.position;
        // Subtracts the old offset only if the camera has not moved since this script last set it;
        // otherwise the moved position becomes the new base.
        if (_hasOffset && basePosition == _lastPosition)
        {
            basePosition -= _appliedOffset;
        }

        transform.position = basePosition + offset;
        _appliedOffset = offset;
        _lastPosition = transform.position;
        _hasOffset = true;
    }

    private void RemoveOffset()
    {
        if (!_hasOffset)
            return;

        // The same check applies on removal, so a position set by another script is left as it is.
        if (transform.position == _lastPosition)
        {
            transform.position -= _appliedOffset;
        }
        _appliedOffset = Vector3.zero;
        _hasOffset = false;
    }
}
