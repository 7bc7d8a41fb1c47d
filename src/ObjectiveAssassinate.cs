/*
 * Assassination objective: the mission is won once the chosen target unit is neutralized. A target
 * is picked in one of two ways. One is from live units on the last wave. The other is from the
 * units of a silent special wave, spawned when everything is killed silently or the player reaches
 * the maximum front. Two flags allow at most one special wave and one target choice. Picking a
 * boss-type unit announces its arrival and plays its speech after a short delay.
 */
using UnityEngine;
using System.Collections.Generic;
using Zenmetor.Localization;

public sealed class ObjectiveAssassinate : Objective
{
	const float BOSS_SPEACH_DELAY = 2.3f; //sync with sound

	private Unit _currentTarget = null;
	
	/// <summary>
	/// Started in ChooseTargetImpl when a boss-type target is found; on finishing, it plays the
	/// target's arrival line.
	/// </summary>
	private ManualTimer _bossSpeachTimer = new ManualTimer();
	
	private bool _wasSilentTargetWaveSpawned = false;
	private bool _wasCombatTargetChosen = false;
	
	public ObjectiveAssassinate(ObjectiveParameters parameters)
		: base(parameters)
	{
		_startMessage = GenerateStartMessage();
		
		_bossSpeachTimer.OnTimerFinished = OnBossSpeachTimerFinished;
	}
	
	/// <summary>
	/// Mission "1" gets an empty start message, which ShowTextMessage skips.
	/// </summary>
	string GenerateStartMessage()
	{
		if (Singleton.MissionManager.ActiveMission.ID == "1")
		{
			return string.Empty;
		}
		
		string message = Strings.GetString("Kill enemies to flush out [AI NAME]!");
		return message.Replace("[AI NAME]", Singleton.MissionManager.ActiveMission.TargetName);
	}
	
	public override void OnAllUnitKilledSilent()
	{
		AddSpecialWaveSilent();
	}
	
	public void ShowBossArrivedMessage()
	{
		string message = Strings.GetString("[AI NAME] has arrived - assassinate him!").Replace("[AI NAME]", Singleton.MissionManager.ActiveMission.TargetName);
		ShowTextMessage(message);
	}
	
	public override void UpdateImpl()
	{
		// The win request repeats every frame once the target is neutralized, but only the first
		// one takes effect.
		_bossSpeachTimer.Update(Time.deltaTime);
		
		if (null != _currentTarget && _currentTarget.IsNeutralized())
		{
			SetObjectiveResultWithDelay(ObjectiveResult.WIN);
		}
		else
		{
			// A combat choice needs the last wave, no earlier choice or silent wave, and at least
			// one live unit.
			if (World.EnemiesManager.IsLastWave() &&
				!_wasCombatTargetChosen && !_wasSilentTargetWaveSpawned && 
				World.EnemiesManager.LiveUnits.Count > 0)
			{
				ChooseUnitAndSetAsTarget();
			}
			
			if (World.PlayerController.Front == World.Gameplay.MaxFront)
			{
				AddSpecialWaveSilent();
			}
			
			// After the silent wave it retries every frame until newly spawned units exist to
			// choose from.
			if (null == _currentTarget && _wasSilentTargetWaveSpawned && !_wasCombatTargetChosen)
			{
				TryToChooseTargetInNewAssasinateWave();
			}
		}
	}
	
	public override int GetUnitCountToSpawnSecontWaveInAlert()
	{
		// Random.Range with integers excludes the maximum, so this gives 2 or 3.
		return 2 + Random.Range(0, 2);
	}
	
	public override Unit GetTargetUnit()
	{
		return _currentTarget;
	}
	
	void AddSpecialWaveSilent()
	{
		if (_wasSilentTargetWaveSpawned || _wasCombatTargetChosen)
		{
			return;
		}
		
		World.EnemiesManager.SpawnSpecialWave(true);
		_wasSilentTargetWaveSpawned = true;
	}
	
	void ChooseUnitAndSetAsTarget()
	{
		List<Unit> aliveUnits = World.EnemiesManager.LiveUnits;
		// Keeps only units whose GetTimeLife is 0 or 1, that is, the newest ones.
		aliveUnits.RemoveAll(unit => unit.GetTimeLife() > 1ul);

		if (aliveUnits.Count == 0)
		{
			return;
		}
		
		ChooseTargetImpl(aliveUnits);
		if (_currentTarget != null)
		{
			_currentTarget.GetRole().ScreenName = Singleton.MissionManager.ActiveMission.TargetName;
			_currentTarget.GetMind().OnSelectedAsTarget();
		}
		_wasCombatTargetChosen = true;
	}
	
	void TryToChooseTargetInNewAssasinateWave()
	{
		List<Unit> aliveUnits = World.EnemiesManager.LiveUnits;
		aliveUnits.RemoveAll(unit => unit.GetTimeLife() > 1ul);

		if (aliveUnits.Count == 0)
		{
			return;
		}
		
		ChooseTargetImpl(aliveUnits);
		_currentTarget.MarkAsTarget();
		_currentTarget.GetRole().ScreenName = Singleton.MissionManager.ActiveMission.TargetName;
		_wasCombatTargetChosen = true;
	}
	
	/// <summary>
	/// The first candidate whose mind type is Boss, SergeantSniper or Special becomes the target
	/// and is announced. Otherwise a random candidate, index 0 to Count-1, is chosen without an
	/// announcement, and an existing target is kept.
	/// </summary>
	void ChooseTargetImpl(List<Unit> candidates)
	{
		foreach (Unit unit in candidates)
		{
			if (unit.GetProp().MindType == UnitMindType.Boss ||
				unit.GetProp().MindType == UnitMindType.SergeantSniper ||
				unit.GetProp().MindType == UnitMindType.Special)
			{
				_currentTarget = unit;
				ShowBossArrivedMessage();
				_bossSpeachTimer.Start(BOSS_SPEACH_DELAY);
				return;
			}
		}
		
		if (null == _currentTarget)
		{
			_currentTarget = candidates[Random.Range(0, candidates.Count)];
		}
	}
	
	void OnBossSpeachTimerFinished()
	{
		if (_currentTarget != null)
		{
			_currentTarget.GetSound().Play(UnitAudioChannel.TargetArrives);
		}
	}
	
	/// <summary>
	/// The bullet camera starts only for the death of the target.
	/// </summary>
	public override bool IsTimeToStartBulletCamera(Unit deadEnemy)
	{
		return deadEnemy == _currentTarget;
	}
	
	/// <summary>
	/// Reads ActiveMissionForResult, which is set only by SetObjectiveResult.
	/// </summary>
	public override string GetWinString()
	{
		string youKilledString = Strings.GetString("You killed [AI NAME]!");
		return youKilledString.Replace("[AI NAME]", ActiveMissionForResult.TargetName);
	}
}
