/*
 * Draws a straight laser trail of fixed length. The start is shifted and jittered sideways,
 * vertices are spaced along the shot direction by the fractions in Points, and the texture offset
 * is randomised per shot.
 */
using UnityEngine;
using System;

public class BulletTrailLaserFallout : BulletTrail
{
    public float TrailLength = 50.0f;
    public float DeviationRadius = 0.1f;
    public float[] Points = { 0.0f, 0.5f, 1.0f };
    public float StartWidth = 0.5f;
    public float EndWidth = 0.2f;
    public Vector3 SourcePointShift = Vector3.zero;

    protected override int GetVertexCount()
    {
        return Points.Length;
    }

    protected override void DoBlink(Vector3 firstPoint, Vector3 lastPoint)
    {
        Vector3 direction = (lastPoint - firstPoint).normalized;
        
        firstPoint += this.SourcePointShift;
        firstPoint += GetRandomPointOnDisk(direction, DeviationRadius);

        for (int i = 0; i < this.Points.Length; i++)
        {
            // With the defaults, vertices land 0, 25 and 50 units from the jittered start;
            // lastPoint sets only the direction, never the length.
            _lineRenderer.SetPosition(i, firstPoint + this.Points[i] * TrailLength * direction);
        }

        _lineRenderer.SetWidth(this.StartWidth, this.EndWidth);
        // Integer Range(0, 2) yields 0 or 1, so the vertical offset is -1 or 1.
        _lineRenderer.renderer.material.mainTextureOffset = new Vector2(UnityEngine.Random.value, 2 * UnityEngine.Random.Range(0, 2) - 1);

        this.SetAlpha(1);
    }

    private static Vector3 GetRandomPointOnDisk(Vector3 direction, float radius)
    {
        // The cross product gives a sideways vector that is rotated randomly about the shot,
        // placing the jitter on a disk; a vertical shot gives zero jitter.
        Vector3 randomPointOnDiskDirection = UnityEngine.Random.Range(0.0f, radius) * Vector3.Cross(direction, Vector3.up).normalized;
        Quaternion quatDirection = Quaternion.AngleAxis(UnityEngine.Random.Range(0.0f, 360.0f), direction);
        return quatDirection * randomPointOnDiskDirection;
    }
}
