/*
 * Shows a timed bonus panel built from a prefab: one selected icon, a countdown text, and a bonus
 * name drawn with four shadow copies. The constructor builds everything inactive. ShowWithIcon
 * activates the panel and resets the countdown and animation state. SetTime must then be called
 * each frame with the elapsed time. It counts down, writes the mm:ss text, plays the fly-in and
 * name animations, and flashes the icon near the end. When time runs out the panel deactivates
 * itself.
 */
using Zenmetor.Localization;
using UnityEngine;

public class HUD_BonusPanel
{
	private const float	_totalAnimationDelay 	= 0.65f;
	private const float _moveAmplitude			= 30.0f;

	private const float _bonusNameFlyDelay 		= 2.2f;
	private const float _bonusNameFlyHeight 	= 50.0f;

	private const int FLASHING_REPEAT_TIMES = 3;

	private GameObject _obj;
	
    private SpriteText _text;
    private float _timeLeft;
	
	private PackedSprite _iconSprite = null;

	private GameObject _bonusNameObject = null;

	private SpriteText _bonusName = null;

	private SpriteText _bonusNameShadow1 = null;
	private SpriteText _bonusNameShadow2 = null;
	private SpriteText _bonusNameShadow3 = null;
	private SpriteText _bonusNameShadow4 = null;

	private Vector3 _defBonusIconPosition;
	private float _animationTime;
	private Vector3 _spawnPoint;

	private float _bonusNameFlyStep;
	private Vector2 _target2DPosition;

	/// <summary>
	/// A null transform leaves _obj null, so ShowWithIcon and Hide do nothing, and SetTime returns
	/// early because _timeLeft stays zero.
	/// </summary>
	public HUD_BonusPanel(Transform transform)
	{
		if (null == transform)
		{
			return;
		}
		Transform offset = Utils.FindTransform(transform, "EndlessModeBonusPanelOffset");

		_obj = Utils.LoadAndInstantiateFromAssetBundles("Assets/HUD/BundledPrefabs/BonusPanel.prefab");
		_obj.transform.parent = offset;
		_obj.transform.localPosition = Vector3.zero;

		_obj.SetActiveRecursively(false);
		
		// World position of the panel at its anchor, before any animation offset; the spawn offset
		// is measured from it.
		_defBonusIconPosition = _obj.transform.position;
		
		// The timer text is searched from the caller's transform, not from inside the prefab.
		_text = Utils.FindComponent<SpriteText>(transform, "BonusTimer", true);
        _text.Hide(true);

		_bonusNameObject = _obj.transform.FindChild("BonusName").gameObject;
		_bonusName = _bonusNameObject.transform.FindChild("Text").gameObject.GetComponent<SpriteText>();
		_bonusNameShadow1 = _bonusNameObject.transform.FindChild("Shadow1").gameObject.GetComponent<SpriteText>();
		_bonusNameShadow2 = _bonusNameObject.transform.FindChild("Shadow2").gameObject.GetComponent<SpriteText>();
		_bonusNameShadow3 = _bonusNameObject.transform.FindChild("Shadow3").gameObject.GetComponent<SpriteText>();
		_bonusNameShadow4 = _bonusNameObject.transform.FindChild("Shadow4").gameObject.GetComponent<SpriteText>();
	}

	public void ShowWithIcon(string iconPath, float duration, Vector2? target2DPosition, string bonusName)
	{
		if (null == _obj)
			return;

		_obj.SetActiveRecursively(true);
		_obj.transform.localScale = Vector3.one;

		// The animated path needs both a target and GUI effects enabled. For example, a default
		// position (100, 50) and a target (300, 200) give a spawn offset of (200, 165, 0).
		if (target2DPosition.HasValue && Singleton.Quality.GUIEffects)
		{
			_target2DPosition = target2DPosition.Value;

			_animationTime = 0.0f;
			_bonusNameFlyStep = 0.0f;

			_spawnPoint = new Vector3(target2DPosition.Value.x,
				target2DPosition.Value.y + 15.0f,
				_defBonusIconPosition.z) - _defBonusIconPosition;

			_obj.transform.localPosition = _spawnPoint;

			_bonusName.Text = Strings.GetString(bonusName);
			_bonusNameShadow1.Text = Strings.GetString(bonusName);
			_bonusNameShadow2.Text = Strings.GetString(bonusName);
			_bonusNameShadow3.Text = Strings.GetString(bonusName);
			_bonusNameShadow4.Text = Strings.GetString(bonusName);
		}
		else
		{
			// Counters set past their limits make SetTime skip both the fly-in and the name
			// animation.
			_animationTime = _totalAnimationDelay + 1.0f;
			_bonusNameFlyStep = _bonusNameFlyDelay + 1.0f;

			_obj.transform.localPosition = Vector3.zero;
			_bonusNameObject.SetActiveRecursively(false);
		}

		GameObject icons = Utils.FindObject(_obj,"Icons");
		// All icons are deactivated first, so only the one named by iconPath is shown; a null or
		// empty path shows none.
		icons.SetActiveRecursively(false);

		if (iconPath != null && iconPath.Length > 0)
		{
			GameObject icon = Utils.FindObject(_obj, iconPath, true);
			icon.SetActiveRecursively(true);

			_iconSprite = icon.GetComponentInChildren<PackedSprite>();
			_iconSprite.SetColor(new Color(1f, 1f, 1f, 1f));
		}

        _beepSoundWasPlayed = false;
		_timeLeft = duration;

		_flashingDuration = World.PlayerController.Sound.GetEndlessBonusExpiredLength();
		// Gives FLASHING_REPEAT_TIMES flashes over the length of the expiry sound; a 1.5 s sound
		// gives 2 flashes per second.
		_flashingFrequency = ((float)FLASHING_REPEAT_TIMES) / _flashingDuration;
	}
	
	public void Hide()
	{
		if (null != _obj)
			_obj.SetActiveRecursively(false);
	}

    bool _beepSoundWasPlayed;

    float _flashingFrequency;
    float _flashingDuration;

	public void SetTime(float dt)
	{		
        // Calls before a show or after expiry are ignored, so the deactivation below happens once
        // per show.
        if (_timeLeft <= 0)
            return;

        _timeLeft -= dt;
		
		if (_timeLeft <= 0)
		{
			_obj.gameObject.SetActiveRecursively(false);
			return;
		}
		
		if(_timeLeft < _flashingDuration)
        {
            // The beep plays once per ShowWithIcon, when the remaining time first drops under the
            // sound's length.
            if(!_beepSoundWasPlayed)
            {
                _beepSoundWasPlayed = true;
                PlayBeepSound();
            } 

            UpdateFlashing();
        }

        //это таймерочек
		if (null != _text)
			_text.Text = string.Format("{0:D2}:{1:D2}", ((int)_timeLeft) / 60, ((int)_timeLeft) % 60);

        //а это для обработки анимации гучи
		if (_animationTime < _totalAnimationDelay)
		{
			// Both animations advance by Time.deltaTime, not by dt. The panel moves linearly from
			// _spawnPoint to zero and dips down by sin(pi*p)*30*sqrt(p); at p = 0.5 the dip is
			// about 21 units.
			_animationTime = Mathf.Clamp(_animationTime + Time.deltaTime, 0, _totalAnimationDelay);
			
			float	animationProgress = _animationTime / _totalAnimationDelay;
			
			Vector3 offset = _spawnPoint * (1.0f - animationProgress);
			offset.y -= Mathf.Sin(animationProgress * (float)System.Math.PI) * _moveAmplitude *
			                      Mathf.Sqrt(animationProgress);
			
			_obj.transform.localPosition = offset;
			
			animationProgress = 1.0f - animationProgress;
			animationProgress *= animationProgress;
			animationProgress *= animationProgress;
			// Scale is 2(1-p)^4 + 1: it is 3 at the start, 1.125 at p = 0.5 and 1 at the end.
			animationProgress = 2.0f * animationProgress + 1.0f;
			
			_obj.transform.localScale = new Vector3(animationProgress, animationProgress, 1.0f); 
		}

        if(_bonusNameFlyStep < _bonusNameFlyDelay)
        {
            _bonusNameFlyStep = Mathf.Clamp(_bonusNameFlyStep + Time.deltaTime, 0, _bonusNameFlyDelay);

            float animationProgress = _bonusNameFlyStep / _bonusNameFlyDelay;

            // Over 2.2 s the name rises 50 units above the target while fading from opaque to
            // transparent.
            Vector3 crtPos = new Vector3( _target2DPosition.x, 
                _target2DPosition.y + (animationProgress * _bonusNameFlyHeight), 0);

            _bonusNameObject.transform.position = crtPos;

            // The position is set in world space, then the local z is zeroed so the name stays on
            // its parent's plane.
            crtPos = _bonusNameObject.transform.localPosition;
            crtPos.z = 0;
            _bonusNameObject.transform.localPosition = crtPos;

            SetBonusNameAlpha(1 - animationProgress);
        }
    }

    private void PlayBeepSound()
    {
        World.PlayerController.Sound.PlayEndlessBonusExpired();
    }

    private void UpdateFlashing()
    {
        if (null == _iconSprite)
            return;

        float argument = _timeLeft * _flashingFrequency;

        argument = argument * 6.2831855f + 3.1415927f;

        // Alpha is 0.5(1 + cos(2*pi*t*f + pi)): it is 0 when t*f is a whole number and 1 halfway
        // between. For example, f = 2 and t = 0.25 give alpha 1.
        float alpha = 0.5f * (1.0f + Mathf.Cos(argument));
        //активную альфу, которая 0 до 1
        //завесте в игровые данные по гучи
        _iconSprite.SetColor(new Color(1f, 1f, 1f, alpha));
	}

    private void SetBonusNameAlpha(float alpha)
    {
        SetSpriteTextAlpha(_bonusName, alpha);

        SetSpriteTextAlpha(_bonusNameShadow1, alpha);
        SetSpriteTextAlpha(_bonusNameShadow2, alpha);
        SetSpriteTextAlpha(_bonusNameShadow3, alpha);
        SetSpriteTextAlpha(_bonusNameShadow4, alpha);
    }

    private void SetSpriteTextAlpha(SpriteText spText, float alpha)
    {
        // The color is copied and only its alpha changed, so the RGB tint of each text is kept.
        Color c = spText.color;
        c.a = alpha;
        spText.SetColor(c);
    }
}
