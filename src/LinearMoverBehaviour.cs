/*
 * Builds a LinearMover toward Dest at Speed in Start and steps it every frame. OnFinishMoving is
 * copied only in Start, so setting it afterwards has no effect.
 */
using System;
using UnityEngine;

public class LinearMoverBehaviour : MonoBehaviour
{
	public float Speed;
	public Vector3 Dest = Vector3.zero;
	
	private Action _finishMovingDelegate;
	public Action OnFinishMoving
	{
		set
		{
			_finishMovingDelegate = value;
		}
	}

	private LinearMover _linearMover;

	void Start()
	{
		_linearMover = new LinearMover(Dest, Speed, this.gameObject.transform);
		_linearMover.SetFinishMovingDelegate(_finishMovingDelegate);
	}

	void Update ()
	{
		_linearMover.Update(Time.deltaTime);
	}
}
