/*
 * Turns EZ GUI pointer events into a smoothed look delta and two-finger gesture messages. Init
 * registers OnInput on a button. OnInput keeps one MyPtrInfo per pointer pressed on
 * "FullScreenButton". The first such pointer becomes the primary one, whose last two positions
 * feed GetPrimaryTouchDelta. Update drops all tracking while paused, or when a frame passes with
 * touches tracked but no event received; OnInput sets receivedEvent and Update clears it. Update
 * also advances the primary, secondary and after-release timers. CheckGestureEvents compares two
 * tracked touches against their start points. It sends OnZoomGesture or OnTwoFingerSlideGesture
 * through SendMessage, then rebases the start points.
 */
using System.Collections.Generic;

using UnityEngine;
using System.Collections;

public class HUD_GestureRecognizer : MonoBehaviour
{
	public class MyPtrInfo
	{
		public int actionID;
		public Vector3 devicePos;
		public Vector3 origPos;
		public Vector3 inputDelta;
		
		public static MyPtrInfo CreateFrom(POINTER_INFO ptr)
		{
			return new MyPtrInfo() { actionID = ptr.actionID, devicePos = ptr.devicePos, origPos = ptr.origPos, inputDelta = Vector3.zero };
		}
		
		public void UpdateFrom(POINTER_INFO ptr)
		{
			if (actionID == ptr.actionID)
			{
				// This test runs before devicePos is updated, so the first movement after a press
				// is quartered (a delta of 8 becomes 2), damping the initial jump.
				if (devicePos == origPos)
				{
					inputDelta = ptr.inputDelta / 4f;
				}
				else
				{
					inputDelta = ptr.inputDelta;
				}
				devicePos = ptr.devicePos;
			}
		}
	}
	
	/// <summary>
	/// Read through MAGIC_TIME and DELAY_AFTER_RELEASE, which scale it by timeScale.
	/// </summary>
	private const float MAGIC_TIME_CONST = 0.08f;
	private const float DELAY_AFTER_RELEASE_CONST = 0.3f;

	private float m_zoomThreshold = 30;
	private float m_twoFingerSlideThreshold = 30;
	private float m_minDelayBetweenGestures = 0.30f;

	/// <summary>
	/// Action ID of the pointer driving GetPrimaryTouchDelta; -1 means none.
	/// </summary>
	private int currentTackingId = -1;

	/// <summary>
	/// Action ID of a single press on a control other than the full-screen button, cleared on
	/// release.
	/// </summary>
	private int targetActionID = -1;

	private int dbg_p_ticks = 0;
	private float dbg_p_time = 0f;
	
	private float m_primaryTimer = 0;
	private float m_secondaryTimer = 0;
	private float m_gestureTimer = 0;
	private float m_delayAfterReleaseTimer = 0;

	private Vector3 originalPos;
	private Vector3 targetPos;
	private Vector3 previousUserInputDelta;

	private ArrayList m_trackedTouches = null;
	
	private float delta_zoom = 0;
	private Vector3 delta_avg = new Vector3();

	private bool receivedEvent = false;

	private float MAGIC_TIME
	{
		get { return MAGIC_TIME_CONST * Time.timeScale; }
	}

	private float DELAY_AFTER_RELEASE
	{
		get { return DELAY_AFTER_RELEASE_CONST * Time.timeScale; }
	}

	public Vector3 GetPrimaryTouchDelta() 
	{
		// Raw movement since the last event, averaged with the previous result and clamped to ±85
		// per axis; from (0,0) a raw (40,200) becomes (20,100), then (20,85). Each call advances
		// the smoothing state.
		Vector3 userInput = (targetPos - originalPos);
		userInput = Vector3.Lerp( previousUserInputDelta, userInput, 0.5f );
		userInput.x = Mathf.Clamp( userInput.x, -85f, 85f );
		userInput.y = Mathf.Clamp( userInput.y, -85f, 85f );
		previousUserInputDelta = userInput;
		return previousUserInputDelta;
	}

	void Awake()
	{
	    this.m_trackedTouches = new ArrayList(5);
	    originalPos = targetPos = this.previousUserInputDelta = new Vector3(0, 0, 0);
	    currentTackingId = -1;
	}

	public void Init( UIButton button )
	{
		// reuse fullscreen button
		button.AddInputDelegate( new EZInputDelegate( OnInput ) );
	}
	
	void Update()
	{
		if (World.IsPaused)
		{
			// Paused: all tracking and deltas are reset so nothing carries over into resume.
			if (m_trackedTouches.Count > 0)
			{
				m_trackedTouches.Clear();
				currentTackingId = -1;
					
				originalPos = targetPos = this.previousUserInputDelta = new Vector3(0, 0, 0);
			}
			
			return;
		}

		if (Application.isEditor)
		{
			// Editor aid: holding q adds a simulated touch at (50,200) with action ID -1, and
			// releasing q removes it.
			if (Input.GetKeyDown("q"))
			{
				MyPtrInfo i = new MyPtrInfo();
				i.actionID = -1;
				i.origPos = new Vector3(50f, 200f, 0);
				i.devicePos = new Vector3(50f, 200f, 0);
				i.inputDelta = Vector3.zero;
				m_trackedTouches.Add(i);
			}
			if (Input.GetKeyUp("q"))
			{
				foreach (MyPtrInfo info in m_trackedTouches)
				{
					if (info.actionID == -1)
					{
						m_trackedTouches.Remove(info);
						break;
					}
				}
			}
		}
			
		// No event arrived last frame while touches were tracked, so they are treated as stale and
		// dropped.
		if (m_trackedTouches.Count > 0 && !receivedEvent)
		{
			m_trackedTouches.Clear();
			originalPos = targetPos = this.previousUserInputDelta = new Vector3(0, 0, 0);
			currentTackingId = -1;
		}

		receivedEvent = false;

        MyPtrInfo ptr;
		if (m_trackedTouches.Count == 1)
		{
			ptr = (MyPtrInfo)m_trackedTouches[0];

			// With timeScale 1 this window is 0.04–0.08 s. A touch still within 5 px of its press
			// point jumps the primary timer to MAGIC_TIME and resets the secondary one.
			if (m_primaryTimer > MAGIC_TIME/2 && m_primaryTimer < MAGIC_TIME)
			{
				Vector3 delta = ptr.devicePos - ptr.origPos;
				if (delta.sqrMagnitude < 5*5)
				{
					m_primaryTimer = MAGIC_TIME;
					m_secondaryTimer = 0;
				}
			}
			// The frame the primary timer crosses MAGIC_TIME naturally, the secondary timer is set
			// to MAGIC_TIME and then decays below.
			if (m_primaryTimer < MAGIC_TIME && m_primaryTimer + Time.deltaTime > MAGIC_TIME)
			{
				m_secondaryTimer = MAGIC_TIME;
			}
			m_primaryTimer += Time.deltaTime;
		}
		else
		{
			m_primaryTimer = 0f;
		}

		m_secondaryTimer -= Time.deltaTime;
		if (m_secondaryTimer < 0f) m_secondaryTimer = 0f;

		m_delayAfterReleaseTimer -= Time.deltaTime;
		if (m_delayAfterReleaseTimer < 0f) m_delayAfterReleaseTimer = 0f;
	}

	void CheckGestureEvents()
	{
		if (m_trackedTouches.Count == 2)
		{
			m_gestureTimer += Time.deltaTime;
			MyPtrInfo p1 = (MyPtrInfo)m_trackedTouches[0];
			MyPtrInfo p2 = (MyPtrInfo)m_trackedTouches[1];

			// Change in finger spacing; fingers that started 100 apart and are now 140 apart give
			// +40, above the threshold of 30.
			delta_zoom = (p1.devicePos - p2.devicePos).magnitude - 
				(p1.origPos - p2.origPos).magnitude;
			delta_avg = (p1.devicePos + p2.devicePos -
				(p1.origPos + p2.origPos)) / 2;

			// Presses and releases set the gesture timer to the minimum delay, so a gesture can
			// fire at once; after one fires it restarts from 0, and the next must wait 0.3 s.
			if (m_gestureTimer >= m_minDelayBetweenGestures)
			{
				// Zoom also needs the fingers' horizontal moves to be opposite or one of them
				// zero, which the product being zero or less checks.
				if (Mathf.Abs(delta_zoom) > m_zoomThreshold &&
					(p1.devicePos.x - p1.origPos.x)*
					(p2.devicePos.x - p2.origPos.x) <= 0)
				{
					base.SendMessage
						("OnZoomGesture", 
						 delta_zoom, 
						 SendMessageOptions.DontRequireReceiver);
					m_gestureTimer = 0;
				   
					// Start points move to the current positions, so the next gesture is measured
					// from here.
					MyPtrInfo info = (MyPtrInfo)m_trackedTouches[0];
					info.origPos = p1.devicePos;
					m_trackedTouches[0] = info;
					
					info = (MyPtrInfo)m_trackedTouches[1];
					info.origPos = p2.devicePos;
					m_trackedTouches[1] = info;
				}
				else if (delta_avg.sqrMagnitude >
					m_twoFingerSlideThreshold * m_twoFingerSlideThreshold)
				{
					base.SendMessage
						("OnTwoFingerSlideGesture",
						 delta_avg,
						 SendMessageOptions.DontRequireReceiver);
					m_gestureTimer = 0;
				   
					MyPtrInfo info = (MyPtrInfo)m_trackedTouches[0];
					info.origPos = p1.devicePos;
					m_trackedTouches[0] = info;
					
					info = (MyPtrInfo)m_trackedTouches[1];
					info.origPos = p2.devicePos;
					m_trackedTouches[1] = info;
				}
			}
		}
	}
		
	public void OnInput( ref POINTER_INFO ptr ) 
	{
		receivedEvent = true;

		switch (ptr.evt)
		{
			case POINTER_INFO.INPUT_EVENT.PRESS:
                // Only presses on the full-screen button are tracked; the first one while none is
                // active becomes primary.
                if (ptr.targetObj != null && ptr.targetObj.name == "FullScreenButton")
                {
                    if (currentTackingId == -1)
                    {
                        currentTackingId = ptr.actionID;
                        originalPos = targetPos = ptr.devicePos;
                    }

                    m_trackedTouches.Add(MyPtrInfo.CreateFrom(ptr));
                    m_primaryTimer = 0f;
                    m_secondaryTimer = 0f;
                    m_gestureTimer = m_minDelayBetweenGestures;
                    if (m_trackedTouches.Count == 1)
                    {
                        dbg_p_ticks = 0;
                        dbg_p_time = 0f;
                    }
                }
                else
                {
                    // Presses elsewhere are ignored during multi-touch; otherwise they are
                    // remembered so their release can clear targetActionID.
                    if (Input.touchCount > 1)
                    {
        	            return;
                    }

                    targetActionID = ptr.actionID;
                }
				break;
			
			case POINTER_INFO.INPUT_EVENT.NO_CHANGE:
			case POINTER_INFO.INPUT_EVENT.MOVE:
			case POINTER_INFO.INPUT_EVENT.DRAG:
				if (currentTackingId == ptr.actionID)
				{
					// originalPos takes the previous target, so the delta is per-event movement; a
					// NO_CHANGE event leaves both equal and yields a zero delta.
					originalPos = targetPos;
					
// Not for no-change
                    if (ptr.evt != POINTER_INFO.INPUT_EVENT.NO_CHANGE)
                    {
                        targetPos = ptr.devicePos;
                    }
                }

                if (m_trackedTouches.Count == 1)
                {
                    dbg_p_ticks ++;
                    dbg_p_time += Time.deltaTime;
                }
                                
				for (int i = 0; i < m_trackedTouches.Count; i++)
				{
					if (((MyPtrInfo)m_trackedTouches[i]).actionID == ptr.actionID)
					{
						((MyPtrInfo)m_trackedTouches[i]).UpdateFrom(ptr);
					
						break;
					}
				}
				break;
				
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
			case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
				if (targetActionID == ptr.actionID)
				{
					targetActionID = -1;
				}

				if (currentTackingId == ptr.actionID)
				{
					originalPos = targetPos = ptr.devicePos;
					currentTackingId = -1;
				}
				bool removeIt = false;
				for (int i = 0; i < m_trackedTouches.Count; i++)
				{
					if (((MyPtrInfo)m_trackedTouches[i]).actionID == ptr.actionID)
					{
						removeIt = true;
					}
				}
				
				if (removeIt)
				{
					// A single touch released before MAGIC_TIME counts as a quick tap and arms the
					// secondary timer.
					if (m_trackedTouches.Count == 1 && m_primaryTimer < MAGIC_TIME)
					{
						m_secondaryTimer = MAGIC_TIME;
					}
					m_primaryTimer = 0;
					m_gestureTimer = m_minDelayBetweenGestures;
					if (m_trackedTouches.Count == 2)
					{
						// Lifting one of two fingers starts the after-release delay (0.3 s at
						// timeScale 1).
						m_delayAfterReleaseTimer = DELAY_AFTER_RELEASE;
					}
					
					foreach (MyPtrInfo info in m_trackedTouches)
					{
						if (info.actionID == ptr.actionID)
						{
							// The loop breaks right after Remove, so the ArrayList enumerator is
							// never advanced after the list changes.
							m_trackedTouches.Remove(info);
							break;
						}
					}
					for (int i = 0; i < m_trackedTouches.Count; i++)
					{
						if (((MyPtrInfo)m_trackedTouches[i]).actionID == ptr.actionID)
						{
							((MyPtrInfo)m_trackedTouches[i]).UpdateFrom(ptr);
							
							break;
						}
					}
				}
				break;
		}
		
		// With no touches left there is no primary pointer.
		if (m_trackedTouches.Count <= 0)
		{
			currentTackingId = -1;
		}
	}
}
