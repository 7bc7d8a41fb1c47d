/*
 * Flashes a plane that starts near full alpha and fades out as (1-x)², where x is elapsed real
 * time over the duration. FlashWithDelay shows the plane at alpha 0, stores the duration and
 * starts a ManualTimer whose callback is Flash. Update ticks that timer with real time.
 * Flash(float) takes the stored duration over its argument, then Reset clears it. Reset also hides
 * the object and marks the flash idle.
 */
using UnityEngine;

public class HUD_Flasher : MonoBehaviour
{
	private static float FLASH_DURATION = 0.6f;
	private float _currentAlpha = 0f;
	private float _delayDuration = -1f;
	/// <summary>
	/// A negative value means idle; InProgress reads it.
	/// </summary>
	private float _flashDuration = -1f;
	
	private float _flashTime = 0f;

	private Material _flashPlaneMaterial;
	private Color _flashPlaneColor;

	private GameObject _gameObject;
	
	private ManualTimer _startTimer = null;
	
	public void Flash()
	{
		// With a delay timer pending, the duration saved by FlashWithDelay is used; otherwise the
		// default is 0.6 s.
		Flash(null == _startTimer ? FLASH_DURATION : _delayDuration);
	}
	
	public void FlashWithDelay(float delay, float duration)
	{
		Reset();
		SetColorAlpha(_currentAlpha);
		_delayDuration = duration;	
		// The plane is shown at alpha 0 for the whole delay.
		_gameObject.active = true;
		_startTimer = new ManualTimer();
		_startTimer.OnTimerFinished = Flash;
		_startTimer.Start(delay);
	}
	
	public void Flash(float duration)
	{
		if (_delayDuration > 0)
			duration = _delayDuration;
		// Reset clears _delayDuration and the timer, so the stored duration must be read before
		// it.
		Reset();
		_flashDuration = duration;	
		_gameObject.active = true;
	}
	
	public bool InProgress
	{
		get
		{
			return _flashDuration >= 0f;
		}
	}

	private void Update()
	{
		if (Time.timeScale < 0.0001f)
			return;
		
		// Unscaled step, so flashes keep their real-time length under slow motion.
		float dt = Time.deltaTime / Time.timeScale;
		
		if (null != _startTimer)
		{
			_startTimer.Update(dt);
		}
		
		if (!InProgress)
			return;
		
		_flashTime += dt;
		float x = _flashTime / _flashDuration;
		// With duration 0.6 and _flashTime 0.3, x is 0.5 and alpha is 0.25.
		float alpha = (1 - x) * (1 - x);
		
		if (x < 1f)
		{
			_currentAlpha = alpha;
		}
		else
		{
			// At the end Reset hides the object and zeroes alpha, which the line below then
			// applies.
			Reset();
		}
		
		SetColorAlpha(_currentAlpha); 
	}

	private void Awake()
	{
		_gameObject = gameObject;
		_flashPlaneMaterial = GetComponent<Renderer>().material;
		_flashPlaneColor = _flashPlaneMaterial.color;
		
		Reset();
	}
	
	private void Reset()
	{
		_gameObject.active = false;
		_currentAlpha = 0f;
		_flashTime = 0f;
		_flashDuration = -1f;
		_delayDuration = -1f;
		_startTimer = null;
	}
	
	private void SetColorAlpha( float alpha )
	{
		_flashPlaneColor.a = alpha;
		_flashPlaneMaterial.color = _flashPlaneColor;
	}
}
