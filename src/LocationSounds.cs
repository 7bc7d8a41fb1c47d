/*
 * Supplies the audio clips that units play, grouped by UnitAudioChannel, for the current mission
 * location. OnMissionStart must run first: it can load a random, capped subset of location voice
 * lines from the "VoiceOver" XML, installs the fixed hit, death, step and knife sets, preloads
 * every set, and starts a repeating clear timer. PlayUnitSound then draws clips through
 * GetRandomUnitSound, which skips indices already played on that channel until the timer empties
 * those lists every four seconds. OnMissionEnd unloads every set and nulls the shared
 * dictionaries.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Xml;
using Zenmetor.Localization;

// List of all possible unit sounds depending on current location.
public class LocationSounds
{
	/// <summary>
	/// Default cap on how many voice lines LoadConfig keeps per channel; GetMaxVoicesCount
	/// overrides it for some channels.
	/// </summary>
	private const int MAX_SOUNS_FOR_TYPE = 3;
	/// <summary>
	/// Seconds between wipes of the recently played index lists.
	/// </summary>
	private const float TIME_TO_CLEAR = 4.0f;

	/// <summary>
	/// Clip set per channel; a null value means the channel has no sounds, and the whole dictionary
	/// becomes null after OnMissionEnd.
	/// </summary>
	private Dictionary<UnitAudioChannel, SoundNameSet> _sets;
	private string _locationId;
	/// <summary>
	/// Per channel, the clip indices already played since the last clear; GetRandomUnitSound uses
	/// them to avoid repeats.
	/// </summary>
	private Dictionary<UnitAudioChannel, List<int>> _lastSoundsIndexes;
	/// <summary>
	/// Created in OnMissionStart, so Update must not be called before it.
	/// </summary>
	private ManualTimer _clearTimer;

	private SoundNameSet _headShotSet = new SoundNameSet(
		"Assets/Sounds/Unit/headshot_rev1_1.wav",
		"Assets/Sounds/Unit/headshot_rev1_2.wav",
		"Assets/Sounds/Unit/headshot_rev1_7.wav");

	private SoundNameSet _bodyShotSet = new SoundNameSet(
		"Assets/Sounds/Unit/bodyshot1_rev1_1.wav",
		"Assets/Sounds/Unit/bodyshot2_rev1_1.wav");
	
	private SoundNameSet _legShotSet = new SoundNameSet(
		"Assets/Sounds/Unit/legshot1_rev1_1.wav",
		"Assets/Sounds/Unit/legshot1_rev2.wav",
		"Assets/Sounds/Unit/legshot2_rev2.wav");

	private SoundNameSet _deathSet = new SoundNameSet(
		"Assets/Sounds/Unit/ai_death_1.wav",
		"Assets/Sounds/Unit/ai_death_2.wav",
		"Assets/Sounds/Unit/ai_death_3.wav",
		"Assets/Sounds/Unit/ai_death_4.wav",
		"Assets/Sounds/Unit/ai_death_5.wav",
		"Assets/Sounds/Unit/ai_death_6.wav",
		"Assets/Sounds/Unit/ai_death_7.wav");

	private SoundNameSet _stepSet = new SoundNameSet(
		"Assets/Sounds/Unit/specialAI_step_1.wav");

	private SoundNameSet _criticalSet = new SoundNameSet(
		"Assets/Sounds/Player/critical_hit.wav");

	private SoundNameSet _knifeSet = new SoundNameSet(
		"Assets/Sounds/Weapons/knife_hit_rev1_1.wav");

	public LocationSounds()
	{
		_sets = new Dictionary<UnitAudioChannel, SoundNameSet>();
		_lastSoundsIndexes = new Dictionary<UnitAudioChannel, List<int>>();

		// Pre-fills every enum value so later lookups by channel never miss a key.
		foreach (UnitAudioChannel uat in Enum.GetValues(typeof(UnitAudioChannel)))
		{
			_sets[uat] = null;
            _lastSoundsIndexes[uat] = new List<int>();
		}
	}

	// Load unique location set of sounds
	private void LoadConfig()
	{
		// Collects every configured sound path per channel before trimming each list to its cap.
		Dictionary<UnitAudioChannel, List<string>> voices = new Dictionary<UnitAudioChannel, List<string>>();
		foreach (UnitAudioChannel uat in Enum.GetValues(typeof(UnitAudioChannel)))
		{
			voices[uat] = new List<string>();
		}

		XmlDocument document = Utils.LoadXMLConfigFromAssetBundleAsXML("VoiceOver");
		XmlNode voicesNode = document["voices"];

		XmlNode locationVoicesNode = voicesNode[_locationId];
		// A location with no entry in the config keeps all its voice channels null.
		if (locationVoicesNode == null)
		{
			return;
		}
		XmlNodeList soundsNode = locationVoicesNode.SelectNodes("voice");
		foreach (XmlNode node in soundsNode)
		{
			string sound = XmlHelper.GetStringAttribute(node, "sound");
			if (string.IsNullOrEmpty(sound))
			{
				return;
			}

			string typeStr = XmlHelper.GetStringAttribute(node, "type");
			// The type attribute must exactly match a UnitAudioChannel name, or Enum.Parse throws.
			UnitAudioChannel type = (UnitAudioChannel)System.Enum.Parse(typeof(UnitAudioChannel), typeStr);
			
			voices[type].Add(sound);
		}

        foreach (UnitAudioChannel uat in Enum.GetValues(typeof(UnitAudioChannel)))
        {
			int max = GetMaxVoicesCount(uat);
			// Clamps to the cap, e.g. 5 configured lines with a cap of 3 give count 3, and a cap
			// of 0 leaves the channel empty.
			int count = voices[uat].Count > max ? max : voices[uat].Count;

			if (count <= 0)
			{
				continue;
			}
			string[] randomVoices = new string[count];
			for (int i = 0; i < count; i++)
			{
				// Drawing and then removing picks count distinct lines with no duplicates, e.g. 3
				// out of 5.
				int randomIndex = UnityEngine.Random.Range(0, voices[uat].Count);
				randomVoices[i] = voices[uat][randomIndex];
				voices[uat].RemoveAt(randomIndex);
			}
			_sets[uat] = new SoundNameSet(randomVoices);
        }
	}

	// Load location specific sounds
	public void OnMissionStart(string locationId)
	{
		_locationId = locationId;

        // Location voice lines are only loaded when voice-overs are enabled in the quality
        // settings.
        if (Singleton.Quality.VoiceOvers)
        {
            LoadConfig();
        }
		// load only sounds that all units use
		_sets[UnitAudioChannel.HeadShot] = _headShotSet;
		_sets[UnitAudioChannel.BodyShot] = _bodyShotSet;
		_sets[UnitAudioChannel.LegShot] = _legShotSet;
		_sets[UnitAudioChannel.CriticalShot] = _criticalSet;
        _sets[UnitAudioChannel.Death] = _deathSet;
        _sets[UnitAudioChannel.KnifeHit] = _knifeSet;
        _sets[UnitAudioChannel.Step] = _stepSet;

		// preload sounds
		foreach (UnitAudioChannel uat in Enum.GetValues(typeof(UnitAudioChannel)))
		{
			if (_sets.ContainsKey(uat) && _sets[uat] != null)
			{
				_sets[uat].Preload();
			}
		}

		_clearTimer = new ManualTimer();
		// ClearLastSounds restarts the timer itself, so the lists are cleared every TIME_TO_CLEAR
		// seconds for as long as the mission runs.
		_clearTimer.OnTimerFinished = ClearLastSounds;
		_clearTimer.Start(TIME_TO_CLEAR);
	}

	/// <summary>
	/// Returns how many location lines a channel may keep, based on the active objective and
	/// mission; 0 disables the channel.
	/// </summary>
	private int GetMaxVoicesCount(UnitAudioChannel type)
	{
		int result = MAX_SOUNS_FOR_TYPE;
		switch (type)
		{
			case UnitAudioChannel.TargetArrives:
				// The target-arrival line is kept, at most one, only in assassination missions.
				result = Singleton.Objective.Type == ObjectiveType.Assassinate ? 1 : 0;
				break;

			case UnitAudioChannel.Suspicious:
				if (Singleton.Objective.Type == ObjectiveType.Survival)
				{
					result = 0;
				}
				break;

			case UnitAudioChannel.Stunned:
				if (Singleton.MissionManager.ActiveMission.IsSniper())
				{
					result = 0;
				}
				break;

			case UnitAudioChannel.Wartime:
				if (Singleton.Objective.Type == ObjectiveType.Ghost || Singleton.Objective.Type == ObjectiveType.Terrorize)
				{
					result = 0;
				}
				break;

			case UnitAudioChannel.Death:
				// Death keeps as many lines as the built-in death set holds (7).
				result = _deathSet.GetClipsCount();
				break;
		}
		return result;
	}

	/// <summary>
	/// Once peacetime ends, the suspicious lines are unloaded and that channel yields no sound.
	/// </summary>
	public void OnPeaceTimeEnded()
	{
		Unload(UnitAudioChannel.Suspicious);
	}

	private void Unload(UnitAudioChannel type)
	{
		if (_sets == null)
		{
			return;
		}
		if (!_sets.ContainsKey(type))
		{
			return;
		}
		if (_sets[type] == null)
		{
			return;
		}
		_sets[type].Unload();
		_sets[type] = null;
	}

	public void OnMissionEnd()
	{
		foreach (UnitAudioChannel type in Enum.GetValues(typeof(UnitAudioChannel)))
		{
			Unload(type);
		}

		_locationId = null;
		// Nulling these makes GetSoundNameSet return null and ClearLastSounds stop restarting the
		// timer.
		_lastSoundsIndexes = null;
		_sets = null;
	}

	public SoundNameSet GetSoundNameSet(UnitAudioChannel type)
	{
		if (_sets == null)
		{
			return null;
		}
		// For Wartime, each call picks with equal odds between the Alerted set and the Wartime
		// set.
		if (type == UnitAudioChannel.Wartime)
		{
			bool isWartime = UnityEngine.Random.Range(0, 2) < 1;
			if (isWartime) return _sets[UnitAudioChannel.Alerted];
			else return _sets[UnitAudioChannel.Wartime];
		}
		return _sets[type];
	}

	public void Update()
	{
		_clearTimer.Update(Time.deltaTime);
	}

	private void ClearLastSounds()
	{
		// After OnMissionEnd the lists are gone, so the timer is not restarted.
		if (_lastSoundsIndexes == null)
		{
			return;
		}
		_clearTimer.Start(TIME_TO_CLEAR);
		foreach (UnitAudioChannel uat in Enum.GetValues(typeof(UnitAudioChannel)))
		{
			if (_lastSoundsIndexes.ContainsKey(uat))
			{
				_lastSoundsIndexes[uat].Clear();
			}
		}
	}

	/// <summary>
	/// Returns a random clip not played recently on this channel, or null when the set is missing
	/// or empty or every index was played since the last clear.
	/// </summary>
	private AudioClip GetRandomUnitSound(UnitAudioChannel type)
	{
		SoundNameSet set = GetSoundNameSet(type);

		if (set == null)
		{
			return null;
		}

		int max = set.GetClipsCount();
        List<int> iterationIndexes = new List<int>();

        // Repeats the draw until every index has been seen among the recent ones, e.g. with 3
        // clips and {0, 2} recent it keeps drawing until it gets 1; with all 3 recent it returns
        // null.
        while(iterationIndexes.Count < max)
		{
			int index = UnityEngine.Random.Range(0, max);
            if (_lastSoundsIndexes[type].Contains(index))
            {
                if (!iterationIndexes.Contains(index))
                {
    				iterationIndexes.Add(index);
                }
            }
			else
			{
				// Records the choice so it is skipped until the next clear.
				_lastSoundsIndexes[type].Add(index);
				return set.GetClipByIndex(index);
			}
		}
		return null;
	}
	
	public void PlayUnitSound(UnitAudioChannel type, Unit unit, bool useSingletonSound)
	{
		// Shots bypass the clip sets and go to the unit's own shot sound.
		if (type == UnitAudioChannel.Shot)
		{
			unit.GetSound().PlayShotSound();
			return;
		}
	
		AudioClip clip = GetRandomUnitSound(type);
		if (clip == null)
		{
			return;
		}
		// Either plays the clip through the global sound player or on the unit's own sound
		// component.
		if (useSingletonSound)
		{
			Singleton.Sound.Play(clip);
		}
		else
		{
			unit.GetSound().PlaySound(clip);
		}
	}
}
