/*
 * Moves a transform from its position at construction to a destination along a cubic Bezier curve
 * over a fixed duration, one step per Update call. The constructor bends the curve sideways by
 * shifting both inner control points by a vector perpendicular to the path, and SetCurveDirecton
 * can replace those offsets. Update turns elapsed time into a curve parameter, and ImplMoving
 * writes the evaluated point to the transform.
 */
using UnityEngine;

public class BezierMover
{
	struct SBezierCurve
	{
		public Vector3 p0;
		public Vector3 p1;
		public Vector3 p2;
		public Vector3 p3;
	};

	SBezierCurve _cameraCurve;
	Vector3 _destPos = new Vector3(0, 0, 0);
	Vector3 _startPos = new Vector3(0, 0, 0);
	float _time;
	Transform _movingTransform;

    float _elapsedTime = 0.0f;

	System.Action _onFinishMoving;

	public BezierMover( Vector3 destPos, float time, Transform movingTransform, Vector3 directionPos )
	{
		_destPos = destPos;
        _startPos = movingTransform.position;
        _movingTransform = movingTransform;

		_cameraCurve.p0 = movingTransform.position;
		_cameraCurve.p3 = _destPos;

        directionPos = directionPos + _startPos;

        // The -1 candidate is kept unless its dot product with the start minus the shifted
        // direction point is negative; in that case the +1 side is used.
        Vector3 cp = GetPerpVector(_startPos, _destPos, 2.0f, -1.0f);

        float dotP = Vector3.Dot(cp, _startPos - directionPos);
        if (dotP < 0)
        {
            cp = GetPerpVector(_startPos, _destPos, 2.0f, 1.0f);
        }

        // The inner points keep the heights of start and destination; only their X and Z are
        // shifted sideways.
        _cameraCurve.p1 = new Vector3(cp.x + _startPos.x, _startPos.y, cp.z + _startPos.z);
        _cameraCurve.p2 = new Vector3(cp.x + _destPos.x, _destPos.y, cp.z + _destPos.z);

        _time = time;
	}

	public System.Action OnFinishMoving 
	{ 
		set{ _onFinishMoving = value; }
	}

    public void SetCurveDirecton(Vector3 dir)
    {
        Vector3 p1 = dir + _startPos;
        Vector3 p2 = dir + _destPos;
        _cameraCurve.p1 = p1;
        _cameraCurve.p2 = p2;
    }

    Vector3 CalculatePosition(SBezierCurve curve, float t)
    {
        // This is the cubic Bernstein form: t = 0 gives p0, t = 1 gives p3, and t = 0.5 gives (p0
        // + 3p1 + 3p2 + p3) / 8.
        return Mathf.Pow(1.0f - t, 3) * curve.p0
            + 3.0f * t * Mathf.Pow(1.0f - t, 2) * curve.p1
            + 3.0f * t * t * (1.0f - t) * curve.p2
            + Mathf.Pow(t, 3) * curve.p3;
    }
    public Vector3 GetPerpVector(Vector3 start, Vector3 end, float lenght, float direction)
    {
        // Rotates the start-to-end vector a quarter turn in the XZ plane, with the sign of
        // direction choosing which way, then scales X and Z to the given length; Y is set to end.y
        // and is not scaled.
        Vector3 vec = end - start;

        Vector3 perpVec = Vector3.zero;
        if (Mathf.Sign(direction) > 0) 
        {
            perpVec = new Vector3(-vec.z, end.y, vec.x);
        } 
        else
        {
            perpVec = new Vector3(vec.z, end.y, -vec.x);
        }

        perpVec = perpVec.normalized;
        Vector3 perpendVec = new Vector3(perpVec.x * lenght, end.y, perpVec.z * lenght);
        return perpendVec;
    }

	public void Update()
	{
        float t = _elapsedTime / _time;

		// Past the end the object is pinned at t = 1, and the callback runs once before it is
		// cleared; elapsed time stops growing, so later calls keep the object at the destination.
		if (t > 1.0f)
		{
            ImplMoving(1.0f);

			if (_onFinishMoving != null)
			{
				_onFinishMoving();
	        }
			_onFinishMoving = null;
			return;
		}
        ImplMoving(t);
        // Time is added after positioning, so the first call places the object at t = 0.
        _elapsedTime += Time.deltaTime;
    }

	void ImplMoving( float t )
	{
		Vector3 pos = CalculatePosition(_cameraCurve, t);
		_movingTransform.position = pos;
	}

	public void DebugDraw()
	{
		Gizmos.DrawSphere(_cameraCurve.p0, 0.5f);
		Gizmos.DrawSphere(_cameraCurve.p1, 0.5f);
		Gizmos.DrawSphere(_cameraCurve.p2, 0.5f);
		Gizmos.DrawSphere(_cameraCurve.p3, 0.5f);
	}
}
