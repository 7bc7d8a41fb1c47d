/*
 * Immutable 2D line segment with closest-point, circle-hit and segment-crossing tests, all using a
 * 1e-6 tolerance.
 */
using UnityEngine;

public class Segment2
{
    private const float EPSILON = 1e-6f;

    private readonly Vector2 _start;
    private readonly Vector2 _end;

    public Segment2(Vector2 start, Vector2 end)
    {
        _start = start;
        _end = end;
    }

    public bool DoesIntersectWithCircle(Vector2 center, float radius)
    {
        Vector2 closest = ClosestPoint(center);
        // Compares squared distances, so a circle that just touches the segment counts as a hit.
        return (closest - center).sqrMagnitude <= radius * radius;
    }

    public Vector2 ClosestPoint(Vector2 point)
    {
        Vector2 dir = _end - _start;
        float lengthSqr = dir.sqrMagnitude;
        // For a zero-length segment, the closest point is always the start.
        if (lengthSqr < EPSILON)
            return _start;

        // t is the point's projection onto the segment, clamped to its ends. From (0,0) to (10,0),
        // point (15,3) gives t = 150 / 100 = 1.5, which clamps to 1, so the closest point is
        // (10,0).
        float t = Vector2.Dot(point - _start, dir) / lengthSqr;
        t = Mathf.Clamp01(t);
        return _start + dir * t;
    }

    public static bool DoesSegments2Intersects(Segment2 first, Segment2 second)
    {
        return DoSegmentsIntersect(first._start, first._end, second._start, second._end);
    }

    public static bool DoSegmentsIntersect(Vector2 p1, Vector2 p2, Vector2 q1, Vector2 q2)
    {
        // The signs of these cross products tell on which side of each segment the other segment's
        // endpoints lie.
        float d1 = Cross(q2 - q1, p1 - q1);
        float d2 = Cross(q2 - q1, p2 - q1);
        float d3 = Cross(p2 - p1, q1 - p1);
        float d4 = Cross(p2 - p1, q2 - p1);

        if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) &&
            ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0)))
            return true;

        // A near-zero cross product means the points are collinear. The endpoint then counts only
        // inside the other segment's bounding box, which covers touching ends and overlaps.
        if (Mathf.Abs(d1) < EPSILON && OnSegment(q1, q2, p1)) return true;
        if (Mathf.Abs(d2) < EPSILON && OnSegment(q1, q2, p2)) return true;
        if (Mathf.Abs(d3) < EPSILON && OnSegment(p1, p2, q1)) return true;
        if (Mathf.Abs(d4) < EPSILON && OnSegment(p1, p2, q2)) return true;

        return false;
    }

    private static float Cross(Vector2 a, Vector2 b)
    {
        return a.x * b.y - a.y * b.x;
    }

    private static bool OnSegment(Vector2 a, Vector2 b, Vector2 p)
    {
        return p.x >= Mathf.Min(a.x, b.x) - EPSILON && p.x <= Mathf.Max(a.x, b.x) + EPSILON &&
               p.y >= Mathf.Min(a.y, b.y) - EPSILON && p.y <= Mathf.Max(a.y, b.y) + EPSILON;
    }
}
