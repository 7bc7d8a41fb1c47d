/*
 * Fades a plane's material alpha between 0 and 1. Time is counted as deltaTime divided by
 * timeScale, so fades run at real speed under slow motion and pause while timeScale is near zero.
 * Fade starts from the current alpha and activates the object. Update lerps toward the target,
 * snaps to it at the end and marks the fade finished, deactivating the object when it ends at 0.
 * FadeIn and FadeOut first reset the starting alpha to 0 or 1.
 */
using UnityEngine;

public class HUD_Fader : MonoBehaviour
{
	private static float FADE_ALPHA_MIN = 0f;
	private static float FADE_ALPHA_MAX = 1f;
	private static float FADE_DURATION = 1f;
	private float _sourceAlpha = 0f;
	private float _currentAlpha = 0f;
	private float _targetAlpha = 0f;
	/// <summary>
	/// A negative value means no fade is running; InProgress reads this.
	/// </summary>
	private float _fadeDuration = -1f;
	
	private float _fadeTime = 0f;

	private Material _fadePlaneMaterial;
	private Color _fadePlaneColor;

	private GameObject _gameObject;

	public void FadeIn()
	{
		FadeIn(FADE_DURATION);
	}
	
	public void FadeIn( float duration )
	{
		_currentAlpha = FADE_ALPHA_MIN;
		Fade(FADE_ALPHA_MAX, duration);
	}
	
	public void FadeOut()
	{
		_currentAlpha = FADE_ALPHA_MAX;
		Fade(FADE_ALPHA_MIN, FADE_DURATION);
	}
	
	public void Fade( float targetAlpha, float duration )
	{
		_sourceAlpha = _currentAlpha;
		_targetAlpha = targetAlpha;
		_fadeDuration = duration;
		_fadeTime = 0f;
		
		_gameObject.active = true;
	}
	
	public bool InProgress
	{
		get
		{
			return _fadeDuration >= 0f;
		}
	}

	private void Update()
	{
		if (_fadeDuration < 0)
			return;
		
		if (Time.timeScale > 0.0001f)
		{
			// With timeScale 0.5 and deltaTime 0.01, the fade advances 0.02 s of real time.
			_fadeTime += Time.deltaTime / Time.timeScale;
		}
		else
		{
			return;
		}
		
		if (_fadeTime > _fadeDuration)
		{
			_currentAlpha = _targetAlpha;
			_fadeDuration = -1f;
			
			if (_currentAlpha == FADE_ALPHA_MIN)
				_gameObject.active = false;
		}
		else
		{
			// From 0 to 1 over 1 s, at _fadeTime 0.25 the alpha is 0.25.
			_currentAlpha = Mathf.Lerp(_sourceAlpha, _targetAlpha, _fadeTime / _fadeDuration);
		}
		
		SetColorAlpha(_currentAlpha); 
	}

	private void Awake()
	{
		_gameObject = gameObject;
		// Renderer.material gives this renderer its own material instance, so alpha changes stay
		// local.
		_fadePlaneMaterial = GetComponent<Renderer>().material;
		_fadePlaneColor = _fadePlaneMaterial.color;
		
		_currentAlpha = 0;
		// A zero-length fade to 0 ends on the first running Update: alpha becomes 0 and the object
		// is deactivated.
		Fade(0f, 0f);
	}
	
	private void SetColorAlpha(float alpha)
	{
		_fadePlaneColor.a = alpha;
		_fadePlaneMaterial.color = _fadePlaneColor;
	}
}
