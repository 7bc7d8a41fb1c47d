using Zenmetor.AssetBundles;
using UnityEngine;

/// <summary>
/// Encapsulate mission and its triggers
/// </summary>
public class Location
{
	private Music _ambient;

    #region Init
    
    /// <summary>
    /// Initialize mission from structure
    /// </summary>	
    public void Init(AudioClip ambientSound)
	{
		GameObject go = new GameObject("Ambient");
		_ambient = go.AddComponent<Music>();
		_ambient.Init(new AudioClip[]{ambientSound});

		// Must be undone in Destroy, otherwise the volume event keeps calling this instance.
		Singleton.GameOptions.SoundVolume.ChangeEvent += OnSoundVolumeChanged;
    }

	#endregion	
	
	public void Start()
	{
		_ambient.SetMusic(0, Singleton.GameOptions.SoundVolume.Get(), 2);
	}
	
	public void Stop()
	{
		_ambient.SetMusic(0, 0, 0);
	}
	
	/// <summary>
	/// Destroy this instance.
	/// </summary>
	public void Destroy()
	{
		// Singleton may already be gone during shutdown, so the handler is only removed while it
		// exists.
		if (Singleton.Instance != null)
		{
			Singleton.GameOptions.SoundVolume.ChangeEvent -= OnSoundVolumeChanged;		
		}
	}
	
	void OnSoundVolumeChanged(float volume)
	{
		_ambient.SetMusic(0, volume, 0);
	}
}
