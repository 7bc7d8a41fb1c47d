/*
 * Tracks how far a transform moved between consecutive Update calls; DeltaPosition keeps its last
 * value whenever the stored previous position is the zero vector, which includes the first call.
 */
using UnityEngine;

public class DeltaMonitor
{
	private Vector3 _prevPosition = Vector3.zero;
	private Transform _transformToTrack;

	public Vector3 DeltaPosition { get; private set; }

	public DeltaMonitor(Transform transformToTrack)
	{
		_transformToTrack = transformToTrack;
	}

	public void Update()
	{
		if(_prevPosition != Vector3.zero)
		{
			DeltaPosition = _transformToTrack.position - _prevPosition;			
		}
		_prevPosition = _transformToTrack.position;
	}
}
