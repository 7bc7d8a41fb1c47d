/*
 * Produces a smoothly wandering 3D offset: each Update advances a time scaled by frequency and
 * samples a three-sine noise per axis, offset by random per-axis seeds so the axes move
 * differently, then scales by amplitude.
 */
using UnityEngine;

public class NoisePosition
{
    private readonly float _amplitude;
    private readonly float _frequency;
    private readonly Vector3 _seed;
    private float _time;

    public NoisePosition(float amplitude, float frequency)
    {
        _amplitude = amplitude;
        _frequency = frequency;
        _seed = new Vector3(Random.Range(0.0f, 100.0f), Random.Range(0.0f, 100.0f), Random.Range(0.0f, 100.0f));
        Value = Vector3.zero;
    }

    public Vector3 Value { get; private set; }

    public void Update(float deltaTime)
    {
        _time += deltaTime * _frequency;
        Value = new Vector3(
            Noise(_seed.x + _time),
            Noise(_seed.y + _time),
            Noise(_seed.z + _time)) * _amplitude;
    }

    private static float Noise(float t)
    {
        // Dividing by 1.75, the sum of the weights 1 + 0.5 + 0.25, keeps the result within -1..1.
        return (Mathf.Sin(t) + 0.5f * Mathf.Sin(t * 2.3f + 1.7f) + 0.25f * Mathf.Sin(t * 4.1f + 0.3f)) / 1.75f;
    }
}
