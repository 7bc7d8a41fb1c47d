/*
 * Starts menu music clip 0 at the menu-volume option through the required Music component, and
 * reapplies clip 0 at the new volume whenever that option changes. Awake caches the component
 * before Start uses it.
 */
using UnityEngine;

[RequireComponent(typeof(Music))]
public class MusicManager : MonoBehaviour
{
	public Music Music
	{
		get;
		private set;
	}

	public void SetMusic(int clipID, float volume, float changeTime)
	{
		Music.SetMusic(clipID, volume, changeTime);
	}

	private void Awake()
	{
		Music = gameObject.GetComponent<Music>();
	}

	private void Start()
	{
		Music.SetMusic(0, Singleton.GameOptions.MenuMusicVolume.Get(), 0);

		Singleton.GameOptions.MenuMusicVolume.ChangeEvent += OnMenuMusicVolumeChanged;
	}

	private void OnDestroy()
	{
		// Unsubscribes only while the singleton still exists.
		if(Singleton.Instance != null)
			Singleton.GameOptions.MenuMusicVolume.ChangeEvent -= OnMenuMusicVolumeChanged;
	}

	private void OnMenuMusicVolumeChanged(float volume)
	{
		Music.SetMusic(0, volume, 0);
	}
}
