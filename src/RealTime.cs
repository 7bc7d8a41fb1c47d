/*
 * Measures real elapsed seconds between frames, ignoring time scale: Awake seeds the reference
 * time and each Update stores the difference in Delta.
 */
using UnityEngine;


public class RealTime : MonoBehaviour
{
	public static RealTime Create()
	{
		GameObject go = new GameObject("RealTime");
		return go.AddComponent<RealTime>();
	}

	public float Delta { get { return _dt; } }

	private float _realtimeAtLastFrame;
	private float _dt;

	void Awake()
	{
		_realtimeAtLastFrame = Time.realtimeSinceStartup;
		_dt = 0.0f;
	}

	void Update()
	{
		float realtime = Time.realtimeSinceStartup;
		_dt = realtime - _realtimeAtLastFrame;
		_realtimeAtLastFrame = realtime;
	}
}
