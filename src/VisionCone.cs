/*
 * Tests points and segments against a unit's vision cone, projected onto the horizontal XZ plane.
 * The range comes from the unit's role, the apex and forward direction from its transform, and the
 * angle limits from its prop. All of these are read on each call, so results follow the unit's
 * current pose.
 */
using UnityEngine;

public class VisionCone
{
    private readonly Unit _unit;

    public VisionCone(Unit unit)
    {
        _unit = unit;
    }

    private float Range
    {
        get
        {
            UnitRole role = _unit.GetRole();
            // A unit without a role has range 0, so only a point exactly at the apex counts as
            // seen.
            return role != null ? role.GetVisualConeRange() : 0.0f;
        }
    }

    private Vector2 Apex
    {
        get
        {
            Vector3 pos = _unit.transform.position;
            return new Vector2(pos.x, pos.z);
        }
    }

    private Vector2 Forward
    {
        get
        {
            Vector3 forward = _unit.transform.forward;
            Vector2 dir = new Vector2(forward.x, forward.z);
            // Looking straight up or down leaves no horizontal heading, so +Z is used instead.
            if (dir.sqrMagnitude < 1e-6f)
                return new Vector2(0.0f, 1.0f);
            return dir.normalized;
        }
    }

    public bool PointInVisionCone(Vector3 point)
    {
        return PointInCone(new Vector2(point.x, point.z));
    }

    public bool SegmentInVisionCone(Vector3 from, Vector3 to)
    {
        Vector2 a = new Vector2(from.x, from.z);
        Vector2 b = new Vector2(to.x, to.z);

        // The segment tests run cheapest first: endpoints, then the two cone edges, then the point
        // nearest the apex, which catches a segment that passes through the cone without touching
        // an edge or ending inside.
        if (PointInCone(a) || PointInCone(b))
            return true;

        float range = Range;
        if (range <= 0.0f)
            return false;

        Vector2 apex = Apex;
        Vector2 forward = Forward;
        float halfAngle = _unit.GetProp().VisualConeAngle * 0.5f;

        Vector2 leftEdge = apex + Rotate(forward, halfAngle) * range;
        Vector2 rightEdge = apex + Rotate(forward, -halfAngle) * range;
        if (Segment2.DoSegmentsIntersect(a, b, apex, leftEdge) || Segment2.DoSegmentsIntersect(a, b, apex, rightEdge))
            return true;

        Segment2 segment = new Segment2(a, b);
        Vector2 closest = segment.ClosestPoint(apex);
        return PointInCone(closest);
    }

    public static bool SegmentsIntersects(Vector3 p1, Vector3 p2, Vector3 q1, Vector3 q2)
    {
        return Segment2.DoSegmentsIntersect(
            new Vector2(p1.x, p1.z), new Vector2(p2.x, p2.z),
            new Vector2(q1.x, q1.z), new Vector2(q2.x, q2.z));
    }

    private bool PointInCone(Vector2 point)
    {
        float range = Range;
        Vector2 toPoint = point - Apex;
        float distSqr = toPoint.sqrMagnitude;
        if (distSqr > range * range)
            return false;
        if (distSqr < 1e-6f)
            return true;

        // Cosine of the angle between the point and forward. With forward (0,1) and an offset of
        // (3,4), the distance is 5 and the cosine is 0.8, which passes when the prop threshold is
        // at most 0.8.
        float cos = Vector2.Dot(toPoint / Mathf.Sqrt(distSqr), Forward);
        return cos >= _unit.GetProp().VisualConeCosAngleHalf;
    }

    private static Vector2 Rotate(Vector2 v, float degrees)
    {
        float rad = degrees * Mathf.Deg2Rad;
        float cos = Mathf.Cos(rad);
        float sin = Mathf.Sin(rad);
        // Positive degrees turn counterclockwise in x-y terms: (0,1) turned by 90 gives (-1,0).
        return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
    }
}
