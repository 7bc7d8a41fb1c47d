/*
 * Moves a transform in a straight line from its position at construction to a destination at a
 * given speed, advanced by Update calls that take a frame delta. The duration is fixed in the
 * constructor. Update places the object at the point for the elapsed time until that time passes
 * the duration, then snaps to the destination and fires the finish delegate once.
 */
using System;
using UnityEngine;

public class LinearMover
{
	private Vector3 _destPos = new Vector3(0, 0, 0);
	private Vector3 _startPos = new Vector3(0, 0, 0);
	private Vector3 _deltaVec = new Vector3(0, 0, 0);
	private Action _finishMovingDelegate;

	private Transform _playerTransform;

	private float _totalTime = 0;
	private float _elapsedTime = 0;
	private float _t = 0;
	private bool _finished = false;

	public Vector3 StartPos
	{
		get
		{
			return _startPos;
		}
	}

	public LinearMover(Vector3 destPos, float speed, Transform playerTransform)
	{
		_playerTransform = playerTransform;

		_startPos = playerTransform.position;
		_destPos = destPos;
		// Zero speed or a near-zero distance gets a 0.01 s duration; otherwise, for example, 10
		// units at speed 5 take 2 s.
		if (Mathf.Approximately(speed, 0.0f))
		{
			_totalTime = 0.01f;
		}
		else
		{
			_totalTime = (_destPos - _startPos).magnitude/speed;
			if (Mathf.Approximately(_totalTime, 0.0f))
			{
				_totalTime = 0.01f;
			}
		}

		_deltaVec = _destPos - _startPos;
	}

    public float GetCalculatedMovingTime()
    {
        return _totalTime;
    }

	public void SetFinishMovingDelegate(Action finishMovingDelegate)
	{
		_finishMovingDelegate = finishMovingDelegate;
	}

	public bool Finished
	{ 
		get
		{
			return _t >= 1.0f;
		}
	}

	public Vector3 GetPositionIn(float time, out float t)
	{
		if (_totalTime == 0.0f)
		{
			t = 1.0f;
		}
		else
		{
			t = time/_totalTime;
		}

		if (t > 1.0f)
		{
			return _destPos;
		}

		return new Vector3(_startPos.x + _deltaVec.x * t,
						   _startPos.y + _deltaVec.y * t,
						   _startPos.z + _deltaVec.z * t);
	}

	public float CurrentTime
	{
		get
		{
			return _elapsedTime;
		}

		set
		{
			_elapsedTime = value;
		}
	}

	public void Update(float deltaTime)
	{
        if (World.IsPaused)
        {
            return;
        }

		// The fraction is written into _t, so Finished reflects the most recent Update.
		Vector3 finalPosition = GetPositionIn(_elapsedTime, out _t);

		if ( _t > 1.0f && !_finished)
		{
			if (_finishMovingDelegate != null)
			{
				_finishMovingDelegate();
				_finishMovingDelegate = null;
			}
			_finished = true;
			// After the snap, _finished stops any further position writes, even if CurrentTime is
			// later set back.
			_playerTransform.position = _destPos;
			return;
		}

		if (!_finished)
		{
			_playerTransform.position = finalPosition;
		}

		// Dividing by timeScale advances in unscaled seconds; while World.IsPaused, nothing
		// advances.
		_elapsedTime += deltaTime / Time.timeScale;
	}
}
