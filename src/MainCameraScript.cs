/*
 * Sets up the camera: Init caches the echo and reverb filters on this object, turns them off,
 * finds the Player and sets the near clip plane to 0.2. SetSoundEffectsEnabled switches whichever
 * of the filters exist, and ToggleQuality steps the Android quality preset.
 */
using UnityEngine;

public class MainCameraScript : MonoBehaviour
{
    private Player				_cachedPlayerScript;
    public  Texture2D			crossHair;
    public  Texture2D			progressBar;
	private AudioEchoFilter 	_echoFilter;
	private AudioReverbFilter 	_reverbFilter;

    #region Init

	/// <summary>
	/// Initialize camera
	/// </summary>
	public void Init()
	{
		_echoFilter = GetComponent<AudioEchoFilter>();
		_reverbFilter = GetComponent<AudioReverbFilter>();

		SetSoundEffectsEnabled(false);

		InitCachedInformation();

		GetComponent<Camera>().nearClipPlane = 0.2f;
	}

	#endregion

	/// <summary>
	/// Init cachedplayer
	/// </summary>
	void InitCachedInformation()
	{
		_cachedPlayerScript = FindObjectOfType(typeof(Player)) as Player;
	}

	/// <summary>
	/// The null checks let this run when a filter is missing or before Init has cached them.
	/// </summary>
	public void SetSoundEffectsEnabled(bool enabled)
	{
		Debug.Log("sound effects = " + enabled);
		if (_echoFilter != null)
		{
			_echoFilter.enabled = enabled;
		}
		if (_reverbFilter != null)
		{
			_reverbFilter.enabled = enabled;
		}
	}
	
	/// <summary>
	/// Cycles DROID_N1 to DROID_N2 to MOTOROLA to MOTOROLA_MILESTONE to FASTEST and back to
	/// DROID_N2, so DROID_N1 is never chosen again; any other value leaves newQuality as the cast
	/// -1, which is still passed on.
	/// </summary>
	void ToggleQuality()
	{
		AndroidQuality quality = AndroidQualitySettings.Quality;
		var newQuality = (AndroidQuality) (-1);
		switch(quality)
		{
		case AndroidQuality.DROID_N1:
			newQuality = AndroidQuality.DROID_N2;
			break;

		case AndroidQuality.DROID_N2:
			newQuality = AndroidQuality.MOTOROLA;
			break;
				
		case AndroidQuality.MOTOROLA:
			newQuality = AndroidQuality.MOTOROLA_MILESTONE;
			break;
				
		case AndroidQuality.MOTOROLA_MILESTONE:
			newQuality = AndroidQuality.FASTEST;
			break;

		case AndroidQuality.FASTEST:
			newQuality = AndroidQuality.DROID_N2;
			break;					
		}
		
		Debug.Log("ToggleQuality: " + quality + " -> " + newQuality);
		AndroidQualitySettings.OverrideQualitySetting(newQuality);
	}
}
