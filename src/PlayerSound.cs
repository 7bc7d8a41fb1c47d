/*
 * Plays the player's sound effects. Awake adds two AudioSource components: one for bullet crack
 * and whip clips, one for hit clips. Both play directly at the options volume scaled by the sound
 * manager's highlight factor. Every other clip goes through Singleton.Sound. LoadFrom reads clip
 * paths from the XML node's child tags and loads them from asset bundles, skipping groups the
 * current mission or objective does not use. LoadFrom, or SetPlayerHitSounds, must run before
 * Init, because Init preloads the hit sets those calls create. OnDestroy unloads the four
 * random-choice sets and drops clip references.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

using Zenmetor.AssetBundles;

public class PlayerSound : MonoBehaviour
{
	/// <summary>
	/// Random-choice sets built from semicolon-separated paths by SetPlayerHitSounds; they are null
	/// until then.
	/// </summary>
	SoundNameSet _playerHitSounds;
	SoundNameSet _playerArmorHitSounds;

	/// <summary>
	/// Fixed crack and whip sets; PlayMissSound picks between them with its isTooClose flag.
	/// </summary>
	SoundNameSet _bulletCrackSounds = new SoundNameSet(new string[] 
	{
		"Assets/Sounds/BulletHit/bullet_crack_rev2_1.wav", 
		"Assets/Sounds/BulletHit/bullet_crack_rev2_2.wav",
		"Assets/Sounds/BulletHit/bullet_crack_rev2_3.wav"
	});

	SoundNameSet _bulletMissSounds = new SoundNameSet(new string[]
	{
		"Assets/Sounds/BulletHit/bullet_whip_rev2_1.wav",
		"Assets/Sounds/BulletHit/bullet_whip_rev2_2.wav",
		"Assets/Sounds/BulletHit/bullet_whip_rev2_3.wav"
	});

	/// <summary>
	/// Each source holds one clip at a time, so starting a new miss or hit sound replaces the clip
	/// already playing on that source.
	/// </summary>
	AudioSource _audioBullets;
	AudioSource _audioHits;

	AudioClip _missionEndSound;
	AudioClip _meleeFailedSound;
	AudioClip _criticalAmmoSound;
	AudioClip _coverExitSound;
	AudioClip _coverEnterSound;
	AudioClip _switchWeaponSound;
	AudioClip _fetchItemSound;
	AudioClip _selectKnifeSound;
	AudioClip _knifeThrowSound;
	AudioClip _grenadeThrowSound;
	AudioClip _runSound;
	AudioClip _lowHpWarningSound;
	AudioClip _criticalHpWarningSound;

	/// <summary>
	/// Mission-end sounds are kept as paths and loaded only when PlayMissionEndSound picks one.
	/// </summary>
	string _endlessVictoryPath;
	string _endlessFailurePath;

	string _missionVictoryPath;
	string _missionFailurePath;

	AudioClip _meleeSuccess;
	AudioClip _meleeFailure;
	AudioClip _challengeCompleted;
	AudioClip _playerDeathSound;
	AudioClip _playerExplosionSound;
	AudioClip _playerStockKillSound;
	AudioClip _carsExplodeSound;

	AudioClip _killingSpreeBonusCollected;
	AudioClip _killingSpreeBonusExpired;
	AudioClip _killingSpreeBonusTargetSpawned;
	AudioClip _killingSpreeBonusTargetEscaped;

	/// <summary>
	/// Sources are created here rather than in Init or LoadFrom, so they exist before any miss or
	/// hit sound can play.
	/// </summary>
	void Awake()
	{ 
		_audioBullets = AddAudioSource();
		_audioHits = AddAudioSource();
	}

	/// <summary>
	/// Preloads all four sets; the hit sets must already exist, or the call throws a
	/// NullReferenceException.
	/// </summary>
	public void Init()
	{
		_bulletCrackSounds.Preload();
		_bulletMissSounds.Preload();
		_playerHitSounds.Preload();
		_playerArmorHitSounds.Preload();
	}

	/// <summary>
	/// Unloads the clip sets and clears clip references; the AudioSource components stay on the
	/// GameObject.
	/// </summary>
	void OnDestroy()
	{
		_bulletCrackSounds.Unload();
		_bulletCrackSounds = null;

		_bulletMissSounds.Unload();
		_bulletMissSounds = null;

		_playerHitSounds.Unload();
		_playerHitSounds = null;

		_playerArmorHitSounds.Unload();
		_playerArmorHitSounds = null;

		_lowHpWarningSound = null;
		_criticalHpWarningSound = null;
		_criticalAmmoSound = null;
		_switchWeaponSound = null;
		_challengeCompleted = null;
		_playerDeathSound = null;
		_playerStockKillSound = null;
		_coverEnterSound = null;
		_coverExitSound = null;
		_fetchItemSound = null;
		_selectKnifeSound = null;
		_knifeThrowSound = null;
		_grenadeThrowSound = null;
		_runSound = null;
		_meleeFailedSound = null;
		_meleeSuccess = null;
		_meleeFailure = null;
		_playerExplosionSound = null;
		_carsExplodeSound = null;
		_killingSpreeBonusCollected = null;
		_killingSpreeBonusExpired = null;
		_missionEndSound = null;
	}

	/// <summary>
	/// playOnAwake is off, so the source stays silent until Play assigns a clip.
	/// </summary>
	AudioSource AddAudioSource()
	{
		AudioSource audio = gameObject.AddComponent<AudioSource>();
		audio.playOnAwake = false;
		audio.bypassEffects = true;
		return audio;
	}

	/// <summary>
	/// Volume is the options volume times the highlight factor for this clip; for example, 0.8
	/// times a factor of 0.5 gives 0.4.
	/// </summary>
	void Play(AudioSource audioSource, AudioClip audioClip)
	{
		audioSource.clip = audioClip;
		audioSource.volume = Singleton.GameOptions.SoundVolume.Get() * Singleton.Sound.CheckForHighlight(audioClip);
		audioSource.Play();
	}

	/// <summary>
	/// Appends to the caller's list rather than replacing it, so the list must already exist.
	/// </summary>
	void LoadAudioClips(XmlNode node, string name, ref List<AudioClip> sounds)
	{
		string path = XmlHelper.GetStringAttribute(XmlHelper.FindTag(node, name), "path");
		CreateAudioClips(ref sounds, path); 
	}

	/// <summary>
	/// Reads the path attribute of the named child tag and loads that asset as a clip.
	/// </summary>
	AudioClip LoadAudioClip(XmlNode node, string name)
	{
		string path = XmlHelper.GetStringAttribute(XmlHelper.FindTag(node, name), "path");
		return CreateAudioClip(path);
	}

	/// <summary>
	/// Tag names are looked up exactly as written here, including criticaHpWarningSound and
	/// runingSound, so the XML must use the same names.
	/// </summary>
	public void LoadFrom(XmlNode node)
	{
		_lowHpWarningSound = LoadAudioClip(node, "lowHpWarningSound");
		_criticalHpWarningSound = LoadAudioClip(node, "criticaHpWarningSound");
		_criticalAmmoSound = LoadAudioClip(node, "criticalAmmoSound");
		_switchWeaponSound = LoadAudioClip(node, "switchWeaponSound");
		_challengeCompleted = LoadAudioClip(node, "challengeCompletedSound");
		_playerDeathSound = LoadAudioClip(node, "playerDeathSound");
		_playerStockKillSound = LoadAudioClip(node, "playerStockKillSound");

		// In sniper missions these fields stay null, so their Play methods pass null to the sound
		// manager.
		if (!Singleton.MissionManager.ActiveMission.IsSniper())
		{
			_coverEnterSound = LoadAudioClip(node, "coverEnterSound");
			_coverExitSound = LoadAudioClip(node, "coverExitSound");
			_fetchItemSound = LoadAudioClip(node, "fetchItemSound");
			_selectKnifeSound = LoadAudioClip(node, "selectKnifeSound");
			_knifeThrowSound = LoadAudioClip(node, "knifeThrowSound");
			_grenadeThrowSound = LoadAudioClip(node, "grenadeThrowSound");
			_runSound = LoadAudioClip(node, "runingSound");
			_meleeFailedSound = LoadAudioClip(node, "meleeFailedSound");
			_meleeSuccess = LoadAudioClip(node, "meleeVictorySound");
			_meleeFailure = LoadAudioClip(node, "meleeFailureSound");
		}

		// Explosion clips are loaded only for Bomber and Defuse objectives.
		if (Singleton.Objective.Type == ObjectiveType.Bomber || Singleton.Objective.Type == ObjectiveType.Defuse)
		{
			_playerExplosionSound = LoadAudioClip(node, "playerExplosionSound");
			_carsExplodeSound = LoadAudioClip(node, "carsExplodeSound");
		}

		// Killing-spree clips are loaded only for EndLess objectives; GetEndlessBonusExpiredLength
		// depends on one of them.
		if (Singleton.Objective.Type == ObjectiveType.EndLess)
		{
			_killingSpreeBonusCollected = LoadAudioClip(node, "killingSpreeBonusCollected");
			_killingSpreeBonusExpired = LoadAudioClip(node, "killingSpreeBonusExpired");
			_killingSpreeBonusTargetSpawned = LoadAudioClip(node, "killingSpreeBonusTargetSpawned");
			_killingSpreeBonusTargetEscaped = LoadAudioClip(node, "killingSpreeBonusTargetEscaped");
		}

		// These are stored as paths and not loaded; all four are read whatever the objective.
		_missionVictoryPath = XmlHelper.GetStringAttribute(XmlHelper.FindTag(node, "missionVictorySound"), "path");
		_missionFailurePath = XmlHelper.GetStringAttribute(XmlHelper.FindTag(node, "missionFailureSound"), "path");

		_endlessVictoryPath = XmlHelper.GetStringAttribute(XmlHelper.FindTag(node, "endlessVictorySound"), "path");
		_endlessFailurePath = XmlHelper.GetStringAttribute(XmlHelper.FindTag(node, "endlessFailureSound"), "path");

		// A path attribute may list several files: "a.wav;b.wav" gives a set of two clips.
		string playerHitSound = XmlHelper.GetStringAttribute(XmlHelper.FindTag(node, "playerHitSound"), "path");
		string playerArmorHitSound = XmlHelper.GetStringAttribute(XmlHelper.FindTag(node, "playerArmorHitSound"), "path");

		SetPlayerHitSounds(playerHitSound, playerArmorHitSound);
	}

	/// <summary>
	/// Both choices play on _audioBullets, so a new miss sound cuts off the one before it.
	/// </summary>
	public void PlayMissSound(bool isTooClose)
	{
		if (isTooClose)
		{
			Play(_audioBullets, _bulletCrackSounds.GetRandomClip());
		}
		else
		{
			Play(_audioBullets, _bulletMissSounds.GetRandomClip());
		}
	}

	/// <summary>
	/// The new sets are not preloaded here; Init does that.
	/// </summary>
	public void SetPlayerHitSounds(string soundPaths, string soundArmorPaths)
	{
		_playerHitSounds = new SoundNameSet(soundPaths.Split(';'));
		_playerArmorHitSounds = new SoundNameSet(soundArmorPaths.Split(';'));
	}

	/// <summary>
	/// Armor is checked when the sound plays: any equipped armor selects the armor set.
	/// </summary>
	public void PlayHitSound()
	{
		if (Singleton.Player.CurrArmor == null)
		{
			Play(_audioHits, _playerHitSounds.GetRandomClip());
		}
		else
		{
			Play(_audioHits, _playerArmorHitSounds.GetRandomClip());
		}
	}

	/// <summary>
	/// The as cast yields null, instead of throwing, when the loaded object is not an AudioClip.
	/// </summary>
	AudioClip CreateAudioClip(string path)
	{
		AudioClip audioClip = AssetBundles.Load(path) as AudioClip;
		
		return audioClip;
	}

	/// <summary>
	/// The split does not trim spaces: "a.wav; b.wav" passes " b.wav", with its leading space, to
	/// the loader.
	/// </summary>
	void CreateAudioClips(ref List<AudioClip> clips, string paths)
	{
		string[] pathList = paths.Split(';');
		foreach (string path in pathList)
		{
			clips.Add(CreateAudioClip(path));
		}
	}

	/// <summary>
	/// The int overload of Random.Range excludes its upper bound, so the index runs from 0 to
	/// Count-1. An empty list gives index 0 and the lookup throws.
	/// </summary>
	void PlayRandomSound(List<AudioClip> sounds)
	{
		int soundIndex = UnityEngine.Random.Range(0, sounds.Count);
		AudioClip audioClip = sounds[soundIndex];
		Singleton.Sound.Play(audioClip);
	}

	public void PlayMeleeFiledSound()
	{
		Singleton.Sound.Play(_meleeFailedSound);
	}

	public void PlayCriticalAmmoSound()
	{
		Singleton.Sound.Play(_criticalAmmoSound);
	}

	public void PlayExitCoverSound()
	{
		Singleton.Sound.Play(_coverExitSound);
	}

	public void PlayEnterCoverSound()
	{
		Singleton.Sound.Play(_coverEnterSound);
	}

	public void PlaySwitchWeaponSound()
	{
		Singleton.Sound.Play(_switchWeaponSound);
	}

	public void PlayFetchItemSound()
	{
		Singleton.Sound.Play(_fetchItemSound);
	}

	public void PlaySelectKnifeSound()
	{
		Singleton.Sound.Play(_selectKnifeSound);
	}

	public void PlayKnifeThrowSound()
	{
		Singleton.Sound.Play(_knifeThrowSound);
	}

	public void PlayGrenadeThrowSound()
	{
		Singleton.Sound.Play(_grenadeThrowSound);
	}

	/// <summary>
	/// Starts the looping run sound only when the sound manager reports that it is not already
	/// playing.
	/// </summary>
	public void PlayRunSound()
	{
		if (!Singleton.Sound.IsPlaying(_runSound))
		{
			Singleton.Sound.Play(_runSound, true);
		}
	}

	/// <summary>
	/// The null check matters because _runSound stays null in sniper missions.
	/// </summary>
	public void StopRunSound()
	{
		if (_runSound != null)
		{
			Singleton.Sound.Stop(_runSound);
		}
	}

	/// <summary>
	/// Looping warning that starts only when it is not already playing; StopLowHpSound ends it.
	/// </summary>
	public void PlayLowHpSound()
	{
		if (!Singleton.Sound.IsPlaying(_lowHpWarningSound))
		{
			Singleton.Sound.Play(_lowHpWarningSound, true);
		}
	}

	public void StopLowHpSound()
	{
		Singleton.Sound.Stop(_lowHpWarningSound);
	}

	/// <summary>
	/// Same pattern as the low-HP warning, with its own clip, so both warnings can be active
	/// together.
	/// </summary>
	public void PlayCriticalHpSound()
	{
		if (!Singleton.Sound.IsPlaying(_criticalHpWarningSound))
		{
			Singleton.Sound.Play(_criticalHpWarningSound, true);
		}
	}

	public void StopCriticalHpSound()
	{
		Singleton.Sound.Stop(_criticalHpWarningSound);
	}

	/// <summary>
	/// The clip is loaded on every call and kept in _missionEndSound. For example, endless true and
	/// victory false loads _endlessFailurePath. A missing asset, or one that is not a clip, leaves
	/// null, and nothing plays.
	/// </summary>
	public void PlayMissionEndSound(bool victory, bool endless)
	{
		string path = string.Empty;

		if (endless)
		{
			path = victory ? _endlessVictoryPath : _endlessFailurePath;
		}
		else
		{
			path = victory ? _missionVictoryPath : _missionFailurePath;
		}

		_missionEndSound = CreateAudioClip(path);
		if (_missionEndSound != null)
		{
			Singleton.Sound.Play(_missionEndSound, false);
		}
	}

	public void PlayMeleeSuccessSound()
	{
		Singleton.Sound.Play(_meleeSuccess, false);
	}

	public void PlayMeleeFailureSound()
	{
		Singleton.Sound.Play(_meleeFailure, false);
	}

	/// <summary>
	/// While the mission-end clip is playing, the challenge sound is skipped so the two do not
	/// overlap. Before any mission end, the field is null and the sound plays.
	/// </summary>
	public void PlayChallengeCompletedSound()
	{
		if (null != _missionEndSound && Singleton.Sound.IsPlaying(_missionEndSound))
		{
			return;
		}
		Singleton.Sound.Play(_challengeCompleted, false);
	}

	/// <summary>
	/// Marks the death clip as the highlighted track, with its coefficient, before playing it. Play
	/// reads that highlight through CheckForHighlight, and nothing in this class resets it.
	/// </summary>
	public void PlayPlayerDeathSound()
	{
		Singleton.Sound.HighlightedCoeff = Singleton.CommonConfig.playerDeathSoundHighlightedCoeff;
		Singleton.Sound.HighlightedTrack = _playerDeathSound;
		Singleton.Sound.Play(_playerDeathSound, false);
	}

	public void PlayPlayerExplosionSound()
	{
		Singleton.Sound.Play(_playerExplosionSound, false);
	}

	public void PlayPlayerStockKillSound()
	{
		Singleton.Sound.Play(_playerStockKillSound, false);
	}

	public void PlayCarsExplodeSound()
	{
		Singleton.Sound.Play(_carsExplodeSound, false);
	}
 
	public void PlayEndlessBonusCollected()
	{
		Singleton.Sound.Play(_killingSpreeBonusCollected, false);
	}

	public void PlayEndlessBonusExpired()
	{
		Singleton.Sound.Play(_killingSpreeBonusExpired, false);
	}

	/// <summary>
	/// Returns the clip length in seconds; call it only with an EndLess objective, since LoadFrom
	/// loads this clip only then.
	/// </summary>
	public float GetEndlessBonusExpiredLength()
	{
		return _killingSpreeBonusExpired.length;
	}

	public void PlayEndlessBonusTargetSpawned()
	{
		Singleton.Sound.Play(_killingSpreeBonusTargetSpawned, false);
	}

	public void PlayEndlessBonusTargetEscaped()
	{
		Singleton.Sound.Play(_killingSpreeBonusTargetEscaped, false);
	}
}
