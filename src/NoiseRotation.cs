/*
 * Produces pitch-and-roll sway as per-frame deltas: Update samples the same three-sine noise for
 * pitch and roll, each with its own random seed, frequency and amplitude, and Value holds only the
 * change since the previous Update rather than the absolute angle.
 */
using UnityEngine;

public class NoiseRotation
{
    private readonly float _pitchAmplitude;
    private readonly float _pitchFrequency;
    private readonly float _rollAmplitude;
    private readonly float _rollFrequency;
    private readonly float _pitchSeed;
    private readonly float _rollSeed;
    private float _time;
    private float _pitch;
    private float _roll;

    public NoiseRotation(float pitchAmplitude, float pitchFrequency, float rollAmplitude, float rollFrequency)
    {
        _pitchAmplitude = pitchAmplitude;
        _pitchFrequency = pitchFrequency;
        _rollAmplitude = rollAmplitude;
        _rollFrequency = rollFrequency;
        _pitchSeed = Random.Range(0.0f, 100.0f);
        _rollSeed = Random.Range(0.0f, 100.0f);
        Value = Quaternion.identity;
    }

    // Rotation made since the previous update: the heli body accumulates it every frame.
    public Quaternion Value { get; private set; }

    public void Update(float deltaTime)
    {
        _time += deltaTime;
        float pitch = Noise(_pitchSeed + _time * _pitchFrequency) * _pitchAmplitude;
        float roll = Noise(_rollSeed + _time * _rollFrequency) * _rollAmplitude;

        // The stored angles start at 0, so the first delta is the full angle; after that, pitch 3
        // then 5 degrees yields deltas 3 and 2, and summing all deltas gives back the current
        // noise angle.
        Value = Quaternion.Euler(pitch - _pitch, 0.0f, roll - _roll);
        _pitch = pitch;
        _roll = roll;
    }

    private static float Noise(float t)
    {
        // Same weighted three-sine sum as the position noise, normalized to -1..1.
        return (Mathf.Sin(t) + 0.5f * Mathf.Sin(t * 2.3f + 1.7f) + 0.25f * Mathf.Sin(t * 4.1f + 0.3f)) / 1.75f;
    }
}
