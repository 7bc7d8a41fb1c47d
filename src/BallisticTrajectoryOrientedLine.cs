/*
 * Draws the trajectory with a LineRenderer sized to one point per step; points go straight into
 * the renderer, so PostUpdate has nothing left to do.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class BallisticTrajectoryOrientedLine : BallisticTrajectory
{
    LineRenderer _lineRenderer;

    protected override void Init(int stepsCount)
    {
        _lineRenderer = GetComponent<LineRenderer>();
        _lineRenderer.SetVertexCount(stepsCount);
    }

    protected override void PostUpdate()
    {
    }

    protected override void SetPosition(int id, Vector3 pos)
    {
        _lineRenderer.SetPosition(id, pos);
    }
}
