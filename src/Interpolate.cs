/*
 * Easing and Bezier helpers. NewBezier samples a Bezier curve with any number of control points at
 * slices+1 positions, spacing the curve parameter with the given easing function. Only a cubic
 * ease-in is provided, and Ease throws for any other value.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Interpolate
{
    public enum EaseType
    {
        EaseInCubic
    }

    public delegate float Function(float start, float distance, float elapsedTime, float duration);

    public static Function Ease(EaseType type)
    {
        if (type != EaseType.EaseInCubic)
        {
            throw new System.ArgumentOutOfRangeException("type");
        }
        return EaseInCubic;
    }

    public static IEnumerable<Vector3> NewBezier(Function ease, Vector3[] points, int slices)
    {
        for (int step = 0; step <= slices; ++step)
        {
            // With slices 4, t runs 0, 1/64, 8/64, 27/64 and 1, so the samples bunch near the
            // first control point.
            yield return Bezier(points, ease(0.0f, 1.0f, step, slices));
        }
    }

    private static float EaseInCubic(float start, float distance, float elapsedTime, float duration)
    {
        // An elapsed time beyond the duration is clamped to t = 1.
        elapsedTime = elapsedTime > duration ? 1.0f : elapsedTime / duration;
        return distance * elapsedTime * elapsedTime * elapsedTime + start;
    }

    private static Vector3 Bezier(Vector3[] points, float t)
    {
        // Works on a copy so the caller's points stay unchanged. Each pass replaces n points with
        // n-1 interpolated points (de Casteljau) until one remains.
        Vector3[] work = (Vector3[])points.Clone();
        for (int count = work.Length - 1; count > 0; --count)
        {
            for (int i = 0; i < count; ++i)
            {
                work[i] = work[i] + (work[i + 1] - work[i]) * t;
            }
        }
        return work[0];
    }
}
