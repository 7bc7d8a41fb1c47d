/*
 * Plays a named intro in its own "Skype" level. The static Show methods decide between loading
 * that level, going straight to the mission, or doing nothing. They pass the name through
 * Singleton.Instance.SkypeName and the abort mode and mission flag through static fields, which
 * survive the level load. In the new level, Awake builds SkypeData from config and Start loads the
 * data's scene additively. Update waits for that load, then hands the data to the SkypeScene it
 * finds. It then steps through sound items or waits for that scene to complete. After the closing
 * fade it marks the intro as shown and moves on to a mission or the GUI level.
 */
using System;

using UnityEngine;


[RequireComponent(typeof(AudioSource))]
public class Skype : MonoBehaviour
{
	private const string FILENAME_PREFIX = "SkypeAlreadyShown.";
	private SkypeData _skypeData;
	private SimpleSprite _background;
	private AudioSource _sound;
	private string _sub;
	private SpriteText _subsLabel;
	private HUD_Fader _fader;
	private AsyncOperation _loading;
	private bool _initComplete;
	private bool _finishing;

	private SkypeScene _skypeScene;
	private int _itemID;
	private bool isSkypeDialogScene;
	private static bool _needMisionAfterSkype;

	public enum SkypeAbortPermission
	{
		NEEDABORT,
		NEEDCHECK,
		CANABORT,
		NOABORT
	}

	/// <summary>
	/// Static so the mode chosen in Show is still there for the instance created after
	/// Application.LoadLevel; Show turns NEEDCHECK into NEEDABORT or NOABORT before it is used.
	/// </summary>
	private static SkypeAbortPermission _abortPermition = SkypeAbortPermission.NEEDCHECK;

	private static string GetSkypeSaveFileName(string skypeName)
	{
		// Dots and slashes become underscores, so "intro/a.xml" is saved under the key
		// "SkypeAlreadyShown.intro_a_xml".
		return FILENAME_PREFIX + skypeName.Replace(".", "_").Replace("/", "_");
	}

	private static bool IsSkypeAlreadyShown(string skypeName)
	{
		return StorageHelper.ReadBool(GetSkypeSaveFileName(skypeName), false);
	}

	private static void SetSkypeAlreadyShown(string skypeName)
	{
		StorageManagerCached.WriteCached(GetSkypeSaveFileName(skypeName), true);
	}

	public static void Show(string skypeName)
	{
		Show(skypeName, SkypeAbortPermission.CANABORT);
	}

	public static void Show(string skypeName, SkypeAbortPermission abortPermition)
	{
		Show(skypeName, abortPermition, false);
	}

	public static void Show(string skypeName, SkypeAbortPermission abortPermition, bool needMisionAfterSkype)
	{
		Singleton.Instance.SkypeName = skypeName;
		// A null or empty name skips the intro and loads the mission even when
		// needMisionAfterSkype is false.
		if (skypeName == null || skypeName.Equals(string.Empty))
		{
			ProcessToMission();
			return;
		}

		_needMisionAfterSkype = needMisionAfterSkype;

		_abortPermition = abortPermition;
		// NEEDCHECK becomes NEEDABORT when the intro was shown before, so it is skipped. Otherwise
		// it becomes NOABORT, so it plays and cannot be skipped by input.
		if (_abortPermition == SkypeAbortPermission.NEEDCHECK)
		{
			if (IsSkypeAlreadyShown(skypeName))
			{
				_abortPermition = SkypeAbortPermission.NEEDABORT;
			}
			else
			{
				_abortPermition = SkypeAbortPermission.NOABORT;
			}
		}
		// A skipped intro never loads the Skype level. Control moves on only when the caller asked
		// for the mission afterwards.
		if (_abortPermition == SkypeAbortPermission.NEEDABORT)
		{
			if (_needMisionAfterSkype)
			{
				ProcessToMission();
			}
			return;
		}

		Application.LoadLevel("Skype");
	}

	private void Awake()
	{
		if (Singleton.Instance.SkypeName == null)
		{
			return;
		}
		_skypeData = SkypeData.FromConfig(Singleton.Instance.SkypeName);
		_fader = GameObject.Find("Fader").GetComponent<HUD_Fader>();
		_subsLabel = GameObject.Find("Subs Label").GetComponent<SpriteText>();
		_subsLabel.text = string.Empty;
		_sound = GetComponent<AudioSource>();
		_sound.volume = Singleton.GameOptions.SoundVolume.Get();
		// Removed again in OnDestroy, so the global volume event does not keep calling into a
		// destroyed component.
		Singleton.GameOptions.SoundVolume.ChangeEvent += OnSoundVolumeChanged;
	}

	private void OnSoundVolumeChanged(float volume)
	{
		_sound.volume = volume;
	}
	
	private void Start()
	{
		_fader.Fade(1f, 0f);
		_initComplete = false;
		_finishing = false;
		LoadSkypeData();
	}
	
	private void OnDestroy()
	{
		Singleton.GameOptions.SoundVolume.ChangeEvent -= OnSoundVolumeChanged;
	}

	private void Init()
	{
		_fader.FadeOut();
		_skypeScene = FindObjectOfType(typeof(SkypeScene)) as SkypeScene;
		// The scene is told abort is allowed only in CANABORT mode. NOABORT and resolved modes
		// pass false.
		_skypeScene.SetData(_skypeData, _abortPermition == SkypeAbortPermission.CANABORT);
		StartSkype();
	}
	private void Update()
	{
		// Stays null until Start has begun the additive load, so Update does nothing before then.
		if (_loading == null)
		{
			return;
		}

		if (!_initComplete)
		{
			if (_loading.isDone)
			{
				Init();
				_initComplete = true;
			}
			else
			{
				return;
			}
		}

		if (!_finishing)
		{
			// While the mouse button is held or a screen is touched, the sequence does not advance
			// that frame. Only CANABORT turns the input into a finish.
			if ((Input.GetMouseButton(0) || Input.touchCount > 0))
			{
				if (_abortPermition == SkypeAbortPermission.CANABORT)
				{
					FinishSkype();
				}
				return;
			}

			//Sequence
			if (!isSkypeDialogScene && _skypeData.ItemsCount > 0)
			{
				// When the current clip stops, move on to the next item. With 3 items, the clip of
				// item 2 ending makes _itemID 3, which finishes the intro.
				if (!_sound.isPlaying)
				{
					_itemID++;
					if (_itemID >= _skypeData.ItemsCount)
					{
						FinishSkype();
						return;
					}
					PlayItem();
				}
			}

			//Movie and Slideshow
			else
			{
				if (_skypeScene.IsComplete())
				{
					FinishSkype();
					return;
				}
			}
		}
		else
		{
			// Leaving waits until the fade-in started by FinishSkype has ended.
			if (_fader.InProgress)
			{
				return;
			}

			SetSkypeAlreadyShown(Singleton.Instance.SkypeName);

			if (Singleton.Tutorial.InProgress || _needMisionAfterSkype)
			{
				ProcessToMission();
			}
			else
			{
				Singleton.GUIInitializationAction = ReturnToMissionsScreen;
				Loading.Load("GUI");
			}
		}
	}

	private void ReturnToMissionsScreen()
	{
		ScreensManager.Instance.InitScreen <MissionsScreen>();
	}

	private void StartSkype()
	{
		_itemID = 0;
		// For the dialog scene PlayItem plays nothing, and Update relies on the scene's IsComplete
		// instead of the sound items.
		isSkypeDialogScene = _skypeData.SceneName.Equals("SkypeDialogScene");
		PlayItem();
	}

	private void FinishSkype()
	{
		_fader.FadeIn();
		_sound.Stop();
		_finishing = true;
	}

	private void PlayItem()
	{
		if (_skypeData.ItemsCount <= 0)
		{
			return;
		}
		if (isSkypeDialogScene)
		{
			return;
		}
		_sound.clip = _skypeData.ItemSound(_itemID);
		_sound.Play();
		_subsLabel.Text = _skypeData.ItemText(_itemID);
	}
	private static void ProcessToMission()
	{
		// Tutorial parts 1 and 2 and the default case all load the active mission.
		switch (Singleton.Tutorial.PartToPlay)
		{
			case 1:
			case 2:
				{
					Singleton.MissionManager.LoadActiveMission();
					break;
				}
			default:
				{
					Singleton.MissionManager.LoadActiveMission();
					break;
				}
		}
	}

	private void ReplaySkype()
	{
		StartSkype();
	}

	private void LoadSkypeData()
	{
		LoadGraphics();
	}

	private void LoadGraphics()
	{
		// Additive so this object, the fader and the subtitle label stay alive. Update polls this
		// operation's isDone before calling Init.
		_loading = Application.LoadLevelAdditiveAsync(_skypeData.SceneName);
	}
}
