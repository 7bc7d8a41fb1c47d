/*
 * Draws a bowed bullet trail on a line renderer. Each blink samples an ease-in Bézier curve
 * through three points into a fixed set of vertices, sets full alpha, resets the fade timer and
 * activates the object. Fades go through the material colour cached on wake.
 */
using UnityEngine;

public class BulletSplineTrail : BulletTrail {

    private const int QUALITY_PARTS = 10;
    private const int SLICES_COUNT = 22;

    private Material _material;

    protected override int GetVertexCount()
    {
        return SLICES_COUNT;
    }

    protected override void DoAwake()
    {
        _material = _lineRenderer.material;
    }

    protected override void UpdateAlpha()
    {
        _material.color = _alphaColor;
    }

    protected override void DoBlink(Vector3 firstPoint, Vector3 lastPoint)
    {
        float width = Vector3.Magnitude(lastPoint - firstPoint);
        // The control point is offset from the start, not centred. For a 9-unit shot it sits 3
        // units from firstPoint along the main camera's forward axis, which bends the curve.
        Vector3 middlePoint = firstPoint + Camera.main.transform.forward * width / 3;

        Vector3[] points = new Vector3[]{
            firstPoint,
            middlePoint,
            lastPoint
        };

        int verticeIdx = 0;
        // Only the first 22 sampled points are written; any extra points are counted but not
        // written.
        foreach (Vector3 interpolatedPosition in Interpolate.NewBezier(Interpolate.Ease(Interpolate.EaseType.EaseInCubic), points, QUALITY_PARTS)) {
            if (verticeIdx < BulletSplineTrail.SLICES_COUNT) {
                _lineRenderer.SetPosition(verticeIdx, interpolatedPosition);
            }
            ++verticeIdx;
        }

        // Slots the curve did not fill are collapsed onto lastPoint so no vertices from an earlier
        // shot remain.
        for (; verticeIdx < BulletSplineTrail.SLICES_COUNT; ++verticeIdx) {
            _lineRenderer.SetPosition(verticeIdx, lastPoint);
        }
        
        SetAlpha(1);
        _trailTimeLeft = m_trailTime;
        gameObject.active = true;
    }
}
