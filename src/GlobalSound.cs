/*
 * Plays a queue of clips loaded from asset bundles one after another through a single AudioSource.
 * Play clears any current playback and enqueues the names; Update starts the next clip when the
 * current one stops; SetPause pauses and resumes. While a clip plays, the game options are set
 * quiet and the HUD phone is shown. Awake creates the AudioSource, so it has to run before any
 * other member is used.
 */
#define KONTAGENT_ENABLED
using UnityEngine;
using System.Collections.Generic;

public class GlobalSound : MonoBehaviour
{
	// Fields
	AudioSource _globalSound;
	string      _currentlyPlayingSoundFilename = null;

	Queue<string> _globalSoundClips = new Queue<string>();
	bool          _globalSoundPaused;
	bool          _globalSoundOnPause;

	// Creation
	public static GlobalSound Create()
	{
		var GO = new GameObject("GlobalSound");
		return GO.AddComponent<GlobalSound>();
	}

	// Operations
	public void Play(string filename)
	{
		Play(new string[] {filename});
	}

	public void Play(string[] filenames)
	{
		Reset();
		foreach (var filename in filenames)
		{
			// Empty names are skipped, so they take no place in the queue.
			if (filename != string.Empty)
			{
				_globalSoundClips.Enqueue(filename);
			}
		}
		PlayNext();
	}

	public void Reset()
	{
		StopCurrent();
		_globalSoundClips.Clear();
		_globalSoundOnPause = false;
		_globalSoundPaused = false;
	}

	public string PlayingFilename
	{
		get
		{
			return _currentlyPlayingSoundFilename;
		}
	}

	public bool IsSoundsPlaying(string[] sounds)
	{
		if (sounds == null || sounds.Length == 0)
		{
			return false;
		}
		foreach (var sound in sounds)
		{
			if (PlayingFilename == sound)
			{
				return true;
			}
		}
		return false;
	}

	void Awake()
	{
		_globalSound = gameObject.AddComponent<AudioSource>();
		_globalSound.playOnAwake   = false;
		_globalSound.bypassEffects = true;
		_globalSound.volume = Singleton.GameOptions.SoundVolume.Get();
		Singleton.GameOptions.SoundVolume.ChangeEventSpecial += OnSoundVolumeChanged;
	}
	
	void Update()
	{
		if (_globalSound.clip == null)
		{
			return;
		}
		
		// Resumes automatically once the world is no longer paused, without needing a
		// SetPause(false) call from elsewhere.
		if (!World.IsPaused && _globalSoundPaused)
		{
			SetPause(false);
		}
		
		if (_globalSoundPaused)
		{
			return;
		}		
		
		bool playing = _globalSound.isPlaying;
		// After the last clip, PlayNext sets the clip to null, so the early return above keeps
		// Update idle until the next Play.
		if (!playing)
		{
			PlayNext();
		}
		
		if ((null != World.Instance) && (null != World.HUD))
		{
			// Uses the state read before PlayNext, so the phone is hidden for the frame in which
			// one clip ends and the next starts.
			World.HUD.PhoneVisible = playing;
		}
	}

	/// <summary>
	/// _globalSoundOnPause records whether a clip was actually interrupted: unpausing resumes that
	/// clip, otherwise the next queued clip starts.
	/// </summary>
	public void SetPause(bool pause)
	{
		if (_globalSoundPaused == pause)
		{
			return;
		}
		_globalSoundPaused = pause;
		if (_globalSoundPaused)
		{
			if (_globalSound.isPlaying)
			{
				_globalSound.Pause();
				_globalSoundOnPause = true;
			}
		}
		else
		{
			if (_globalSoundOnPause)
			{
				_globalSound.Play();
			}
			else
			{
				PlayNext();
			}
			_globalSoundOnPause = false;
		}
	}

	void OnSoundVolumeChanged(float volume)
	{
		_globalSound.volume = volume;
	}
	
	void PlayNext()
	{
		StopCurrent();
		
		if (_globalSoundClips.Count > 0)
		{
			// Dequeuing happens before loading, so a name is played at most once per Play call.
			_currentlyPlayingSoundFilename = _globalSoundClips.Dequeue();
			_globalSound.clip = Zenmetor.AssetBundles.AssetBundles.Load(
				_currentlyPlayingSoundFilename) as AudioClip;
			_globalSound.Play();
			Singleton.GameOptions.SetQuiet(true);
		}
		else
		{
			_globalSound.clip = null;
			_currentlyPlayingSoundFilename = null;
			Singleton.GameOptions.SetQuiet(false);
		}
	}
	
	void StopCurrent()
	{
		// Quiet mode is cleared even when nothing is playing, and the stopped clip's asset is
		// unloaded rather than kept cached.
		Singleton.GameOptions.SetQuiet(false);
		
		_currentlyPlayingSoundFilename = null;
		if (_globalSound.clip == null)
		{
			return;
		}
		_globalSound.Stop();
		Resources.UnloadAsset(_globalSound.clip);
		_globalSound.clip = null;
	}
}
