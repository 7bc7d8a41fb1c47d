/*
 * Spawns, tracks and removes the enemy units of the active mission, wave by wave. Init chooses
 * scripted or generated waves and spawns the first one. Update then runs once per frame in a fixed
 * order: rebuild the live list, tick every unit, trim corpses in endless mode, apply queued
 * removals, then advance spawning. Each wave group has a SpawnsLeft counter that UpdateWaves
 * lowers by one unit per group per frame, gated by CanSpawnOneMoreUnit. Once every counter is
 * zero, the thresholds set in SpawnWave decide when the next wave starts. Units come from an
 * EnemiesPull, and death callbacks feed the one-by-one timer and vacancy count that throttle later
 * spawns.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemiesManager
{
	#region private data
	/// <summary>
	/// Every unit created here, including neutralized ones; entries leave only through RemoveUnits.
	/// </summary>
	private readonly List<Unit> _units = new List<Unit>();
	/// <summary>
	/// Rebuilt by UpdateLiveUnits as a new list of non-null units that are neither neutralized nor
	/// being neutralized, so a list a caller kept earlier is not refreshed.
	/// </summary>
	private List<Unit> _liveUnits = new List<Unit>();
	/// <summary>
	/// Queue filled by RemoveUnit and drained once per frame, so _units is never changed while
	/// another loop walks it.
	/// </summary>
	private readonly List<Unit> _unitsToRemove = new List<Unit>();
	
	private Transform _enemiesHolderTransform;
	
	/// <summary>
	/// Largest wave size seen so far; it only grows. It caps the live unit count in
	/// CanSpawnOneMoreUnit and the group split in DefineUnitGroup.
	/// </summary>
	private int _totalUnitCountAvailableInWave = 0;
	/// <summary>
	/// These three counts are reset and recounted for each new wave by DefineCountOfUnitsInWave.
	/// </summary>
	private int _totalUnitCountInNewWave = 0;
	private int _gruntCountInNewWave = 0;
	private int _nonGruntCountInNewWave = 0;
	/// <summary>
	/// Spawns allowed right now in one-by-one mode: each death adds one, and each successful spawn
	/// removes one while that mode is on.
	/// </summary>
	private int _oneByOneModeVacancyCount = 0;
	
	/// <summary>
	/// Set in UpdateWaves once the groups of the first wave are drained; it gates the one-by-one
	/// mode and timer.
	/// </summary>
	private bool _wasFirstWaveTotallySpawned = false;
	
	/// <summary>
	/// Set by MarkNextUnitAsBonus; the next spawn attempt makes a bonus-target unit instead, which
	/// does not use up a group spawn.
	/// </summary>
	private bool _nextUnitIsBonus = false;
	
	/// <summary>
	/// Non-null while a spawn pause runs, and in one-by-one mode its presence blocks spawning;
	/// OnOneByOneTimerFinished sets it back to null.
	/// </summary>
	private ManualTimer _oneByOneTimer;
	/// <summary>
	/// Deaths not caused by a hand grenade since the last Update; more than one triggers multi-kill
	/// scoring, then the count resets.
	/// </summary>
	private int _deathCountOnLastFrame = 0;
	
	/// <summary>
	/// In endless mode, at most this many neutralized units stay in the scene.
	/// </summary>
	const int MAX_DEAD_UNIT_COUNT = 5;
	
	private int _enemiesSpawned;
	private bool _needToSpawnDummyUnit;
	
	private Unit _dummyUnit;
	
	private SkinBakerQueue _skinBakerQueue = null;
	private bool _isUnitsSpanwEnabled = true;


	private	EnemiesWaves			_enemiesWaves;
	private EnemiesWaves.Wave       _currentWave = null;
	private AudioClip               _spawnWaveClip;
	private EnemiesPull				_pull = new EnemiesPull();

	private EnemiesConfig           _enemiesConfig;
	private int						_wavesSpawned = 0;
	/// <summary>
	/// -1 until the first SpawnWave, which uses it as a first-wave marker. Afterwards it is how
	/// many non-Commando live units may remain before the next wave starts; 0 means all of them
	/// must be gone.
	/// </summary>
	private int _spawnNewWaveUnitCount = -1;
	/// <summary>
	/// Used in place of the threshold above while exactly one wave has spawned and it is not peace
	/// time.
	/// </summary>
	private int _unitCountToSpawnSecondWaveInWarTime = -1;
	/// <summary>
	/// True when GetNextWaveId has wrapped to 0, that is, the wave just spawned ends a cycle.
	/// </summary>
	private bool                    _isLastWave;
	private bool                    _repeatWaves;
	/// <summary>
	/// Waves per cycle; for generated waves, 0 means no limit and turns on repeating.
	/// </summary>
	private int                     _wavesToSpawn;
	private bool                    _scriptableWaves;
	#endregion
	
	#region public methods
	public EnemiesManager()
	{
	}
	
	public List<Unit> Units
	{
		get {
			return _units;
		}
	}
	
	public List<Unit> LiveUnits
	{
		get { 
			return _liveUnits;
		}
	}
	
	public Transform HolderTransform
	{
		get {
			return _enemiesHolderTransform;
		}
	}
	
	public int TotalUnitsInLastWave
	{
		get {
			return _totalUnitCountInNewWave;
		}
	}
	
	/// <summary>
	/// Returns the first unit whose role's ScreenName equals the argument, skipping null units and
	/// units without a role; null if none matches.
	/// </summary>
	public Unit GetUnitByScreenName(string screenName)
	{
		foreach (Unit unit in _units)
		{
			if (unit == null)
				continue;
			
			if (unit.GetRole() == null)
				continue;
			
			if (unit.GetRole().ScreenName.Equals(screenName))
			{
				return unit;
			}
		}
		return null;
	}
	
	public int EnemiesSpawned
	{
		get { return _enemiesSpawned; }
	}
	
	public bool NeedToSpawnDummyUnit
	{
		get { return _needToSpawnDummyUnit; }
		set { _needToSpawnDummyUnit = value; }
	}
	
	public Unit DummyUnit
	{
		get { return _dummyUnit; }
	}
	
	public SkinBakerQueue SkinBakerQueue
	{
		get { return _skinBakerQueue; }
	}
	
    public EnemiesConfig Config 
    {
        get { return _enemiesConfig; }
    }

	public int WavesSpawned
	{
		get { return _wavesSpawned; }
	}

	public int GetNextWaveId()
	{
		// if waves were not repeated once - we take waves one by one in growing sequence
		// otherwise we start again from first wave (wave id = 0)
		if (_wavesToSpawn > 0)
		{
			// Called after SpawnWave has incremented the count, so 0 marks the last wave of a
			// cycle: with 3 waves, 3 spawned gives 0 and 4 spawned gives 1.
			return _wavesSpawned % _wavesToSpawn;
		} else {
			return _wavesSpawned;
		}
	}

	public EnemiesWaves.Wave CurrentWave { get { return _currentWave; } }
	#endregion

	#region init methods
	/// <summary>
	/// Must run before Update, because Update reads _currentWave, which is first set by the
	/// SpawnWave reached from here. Needs an active mission with a non-null Script.
	/// </summary>
	public void Init()
	{
		_pull.Init();
		GameObject go = new GameObject("Enemies");
		_enemiesHolderTransform = go.transform;
		_enemiesConfig = new EnemiesConfig();
		_enemiesConfig.Load();
		_enemiesWaves = new EnemiesWaves();
		_wavesSpawned = 0;
		_enemiesSpawned = 0;

		_spawnWaveClip = Zenmetor.AssetBundles.AssetBundles.Load("Assets/Sounds/Unit/next_ai_wave.wav") as AudioClip;


		Mission mission = Singleton.MissionManager.ActiveMission;
		// A non-empty script name selects scripted waves; otherwise waves are generated from the
		// enemies config.
		bool haveScriptableWaves = mission.Script.Length > 0;
		if (haveScriptableWaves)
		{
			_scriptableWaves = true;
			InitScriptableWaves(mission.Script);
		} else {
			_scriptableWaves = false;
			InitFirstWaves();
		}

		_skinBakerQueue = global::SkinBakerQueue.Create();
	}
	#endregion

	#region waves methods

	/// <summary>
	/// The first wave is stealth unless the objective says otherwise. For an EndLess objective, the
	/// vacancy count starts at the first wave's size, so one-by-one mode can refill up to that many
	/// units.
	/// </summary>
	private void InitFirstWaves()
	{
		_enemiesWaves.Load(_enemiesConfig);
		DefineWaveToSpawnCount();
		
		bool firstWaveStelth = true;
		if (Singleton.Objective != null)
		{
			firstWaveStelth = Singleton.Objective.IsFirstWaveStealth();
		}
		
		Singleton.Sound.Play(_spawnWaveClip);
		EnemiesWaves.Wave wave = _enemiesWaves.GetWave(firstWaveStelth, false, false, false);
		SpawnWave(wave);
		
		if (Singleton.Objective != null &&
		    Singleton.Objective.Type == ObjectiveType.EndLess)
		{
			_oneByOneModeVacancyCount = _totalUnitCountInNewWave;
		}
	}

	public WaveSet GetWaveSetForActiveMission()
	{
		Mission missionModel = Singleton.MissionManager.ActiveMission;
		return (null != missionModel) ? _enemiesWaves.GetWaveSet(missionModel.WaveSetName) : null;
	}
	
	/// <summary>
	/// Reads Singleton.Objective.WavesNum first, so an objective must exist. If a wave set is found
	/// and every id in it resolves, the set's length and Repeat flag win. If an id does not
	/// resolve, the method returns early, leaving the objective's count and the old repeat flag.
	/// With no set, an objective count of 0 means repeat forever.
	/// </summary>
	private void DefineWaveToSpawnCount()
	{
		_wavesToSpawn = Singleton.Objective.WavesNum;
		WaveSet waveSet = GetWaveSetForActiveMission();
		
		if (null != waveSet)
		{
			int waveCount = waveSet.Waves.Length;
			
			for (int i = 0; i < waveCount; ++i)
			{
				string uniqueId = waveSet.Waves[i];
				EnemiesWaves.Wave wave = _enemiesWaves.GetWaveWithUniqueId(uniqueId);
				
				if (null == wave)
				{
					string errMsg = string.Format("Can't find a wave with {0} name", uniqueId);
					return;
				}
			}
			_repeatWaves = waveSet.Repeat;
			_wavesToSpawn = waveCount;
		}
		else
		{
			_repeatWaves = (0 == _wavesToSpawn);
		}
	}
	
	private void InitNextWave()
	{
		// Spare fronts are generated only while the player stands on the faraway front.
		bool generateSpareFronts = World.PlayerController.Front == World.PlayerPointsController.FarawyFront();
		bool specialWave = false;
		// On a non-repeating Assassinate objective, the final wave asks for a special wave (for
		// example 5 to spawn, 4 spawned) and falls back to an ordinary one if none exists.
		if (!_repeatWaves &&
		    (_wavesToSpawn - _wavesSpawned == 1) &&
		    Singleton.Objective != null &&
		    Singleton.Objective.Type == ObjectiveType.Assassinate)
		{
			specialWave = true;
		}
		EnemiesWaves.Wave wave = _enemiesWaves.GetWave(false, generateSpareFronts, false, specialWave);
		if (wave == null)
		{
			wave = _enemiesWaves.GetWave(false, generateSpareFronts, false, false);
		}
		SpawnWave(wave);
		
		if (specialWave)
		{
			// Overrides the threshold SpawnWave just set, so nothing follows until every
			// non-Commando unit is gone.
			_spawnNewWaveUnitCount = 0;
		}
	}

	/// <summary>
	/// Builds one wave per script wave, pre-creates pooled units for every group, then spawns wave
	/// _wavesSpawned, which is 0 right after Init.
	/// </summary>
	private void InitScriptableWaves(string scriptConfigFilename)
	{
		Singleton.SS.LoadFromConfig(scriptConfigFilename);
		CreateScriptableWaves();
		_pull.CacheEnemiesFromScriptableWaves(_enemiesWaves);
		_wavesToSpawn = _enemiesWaves.Waves.Count;
		SpawnWave(_enemiesWaves.Waves[_wavesSpawned]);
	}

	private void CreateScriptableWaves()
	{
        // Script wave ids start at 1, so wave id n lands at list index n-1.
        for (int waveScriptId = 1; waveScriptId <= Singleton.SS.WavesCount; ++waveScriptId)
		{
			EnemiesWaves.Wave wave = new EnemiesWaves.Wave(_enemiesConfig, Singleton.SS.SequencesByWave(waveScriptId));
			_enemiesWaves.Waves.Add(wave);
		}
	}
	#endregion


	/// <summary>
	/// The live list is rebuilt before the spawn step so its gates see this frame's deaths, and
	/// queued removals are applied only after every unit has been ticked.
	/// </summary>
	public void Update()
	{
		UpdateLiveUnits();
		UpdateAllUnitImpl();
		RemoveDeadUnits();
		RemoveUnits();
		UpdateWaves();
		
		if (_deathCountOnLastFrame > 1)
		{
			Singleton.Stats.RegisterDoubleKill();
			World.UnitScore.ApplyMultiKillScore(_deathCountOnLastFrame);
		}
		
		_deathCountOnLastFrame = 0;
		
		if (_oneByOneTimer != null &&
		    Time.timeScale > 0.001f)
		{
			// Dividing by timeScale makes the pause run on unscaled time: deltaTime 0.01 at
			// timeScale 0.5 advances it by 0.02. It is skipped near zero to avoid dividing by zero
			// while paused.
			_oneByOneTimer.Update(Time.deltaTime / Time.timeScale);
		}
	}
	
	
	private void UpdateLiveUnits()
	{
		_liveUnits = _units.FindAll(
			(Unit unit) => { return(null != unit &&
				!unit.IsNeutralized() &&
				!unit.IsDuringNeutralization); }
			);
	}

	private void UpdateAllUnitImpl()
	{
		// Every unit, neutralized ones included, is ticked with delta time scaled by
		// World.TimeSpeed.
		float timeDelta = World.TimeSpeed * Time.deltaTime;
		
		foreach( Unit unit in _units )
		{
			unit.UpdateImpl(timeDelta);
		}
	}

	private void RemoveUnits()
	{
		foreach (Unit unit in _unitsToRemove)
		{
			_units.Remove(unit);
		}
		_unitsToRemove.Clear();
	}

	/// <summary>
	/// Endless mode only. Dead units are sorted by GetTimeDeath in ascending order and removed from
	/// the end, so with 8 dead, the 3 with the largest death times are removed from the scene and 5
	/// remain.
	/// </summary>
	private void RemoveDeadUnits()
	{
		if (Singleton.Objective != null &&
		    Singleton.Objective.Type == ObjectiveType.EndLess)
		{
			List<Unit> deadUnits = _units.FindAll(
				(Unit unit) => { return(null != unit &&
					unit.IsNeutralized()); }
				);
			
			if (deadUnits.Count <= MAX_DEAD_UNIT_COUNT)
				return;
			
			deadUnits.Sort(
				(Unit lhs, Unit rhs) => { return lhs.GetTimeDeath().CompareTo(rhs.GetTimeDeath()); }
				);
			
			while (deadUnits.Count > MAX_DEAD_UNIT_COUNT)
			{
				Unit unit = deadUnits[deadUnits.Count - 1];
				unit.RemoveFromScene();
				deadUnits.Remove(unit);
			}
		}
	}
	
	/// <summary>
	/// Removes neutralized and still-dying units alike, for any objective.
	/// </summary>
	public void RemoveAllDeadUnitsForTutorialStep()
	{
		foreach (Unit unit in _units)
		{
			if (unit.IsNeutralized(
			) || unit.IsDuringNeutralization) {
				unit.RemoveFromScene(
				);
			}
		}
	}

	/// <summary>
	/// True only for a non-repeating run where every wave has spawned, the current wave has nothing
	/// left to spawn and no live unit remains.
	/// </summary>
	public bool AreAllUnitsDead()
	{
		// when repeating waves - return false as we never ending spawning them
		if (_repeatWaves)
		{
			return false;
		}
		
		if (_wavesSpawned < _wavesToSpawn)
		{
			return false;
		}
		
		int liveUnitCount = LiveUnits.Count;
		bool spawnQueueEmpty = IsSpawnQueueEmpty();
		
		if (spawnQueueEmpty && liveUnitCount <= 0)
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Sums SpawnsLeft over the current wave's groups, including one-shot groups added by
	/// SpawnScriptableEnemy.
	/// </summary>
	public int GetRemainingUnitCount()
	{
		int rv = 0;
		foreach (EnemiesWaves.WaveGroup group in _currentWave.WaveGroups) {
			rv += group.SpawnsLeft;
		}
		return rv;
	}
	
	public bool IsSpawnQueueEmpty()
	{
		foreach (EnemiesWaves.WaveGroup group in _currentWave.WaveGroups)
		{
			if (group.SpawnsLeft > 0) {
				return false;
			}
		}
		return true;
	}

	public bool IsLastWave()
	{
        return _isLastWave;
	}

	public bool IsLastUnit()
	{
		// Two cases: the last wave of a non-repeating run with an empty queue and one live unit,
		// or peace time with one live unit outside EndLess. The second case reads
		// Singleton.Objective, so it needs one.
		return	IsLastWave() && !_repeatWaves && (LiveUnits.Count == 1) && IsSpawnQueueEmpty() ||
				World.PeaceTime && LiveUnits.Count == 1 && !(Singleton.Objective.Type == ObjectiveType.EndLess);
	}

	/// <summary>
	/// The threshold is forced to 0 after SpawnWave set it, so the next wave waits until every
	/// non-Commando unit is dead.
	/// </summary>
	public void SpawnSpecialWave(bool stealth)
	{
		SpawnWave(_enemiesWaves.GetRandomWaveWithParams(stealth, false, true, true));
		_spawnNewWaveUnitCount = 0;
	}

	/// <summary>
	/// In each frame, every group with spawns left tries one unit, so three unfinished groups can
	/// add up to three units. A failed AddEnemy, such as one with no spawn node, still uses up the
	/// spawn, so that unit is dropped, not retried.
	/// </summary>
	private void UpdateWaves()
	{
		if (_needToSpawnDummyUnit)
		{
			_needToSpawnDummyUnit = false;
			_dummyUnit = SpawnDummyEnemy();
		}

		bool needSpawnWave = true;
		foreach (EnemiesWaves.WaveGroup group in _currentWave.WaveGroups)
		{
			if (group.SpawnsLeft > 0) {
				needSpawnWave = false;
                // While spawning is refused, SpawnsLeft is left alone, so blocked groups resume
                // later with their full count.
                if (CanSpawnOneMoreUnit())
                {
                    // Read before AddEnemy, because AddBonusEnemy clears _nextUnitIsBonus.
                    bool decrementSpawnLeft = !_nextUnitIsBonus;
                    if (AddEnemy(group))
                    {
                        DecOneByOneSpawnVavancy();
                    }
                    if (decrementSpawnLeft)
                        --(group.SpawnsLeft);
				}
			}
		}
		
		if (!needSpawnWave) {
			return;
		}

		// Reached when every group is drained; with exactly one wave spawned, that wave is now
		// fully out.
		if (_wavesSpawned == 1)
		{
			_wasFirstWaveTotallySpawned = true;
		}

		// In one-by-one or repeat mode, the next wave starts as soon as the current one is
		// drained, without waiting for kills.
		if (IsOneByOneSpawnMode() || _repeatWaves)
		{
			SpawnWarWaveRoutine();
			return;
		}
		
		// Commando units are left out of the count, so they never hold back the next wave.
		int undeadCount = 0;
		foreach (Unit unit in _liveUnits)
		{
			if (unit.GetProp().MindType != UnitMindType.Commando)
			{
				++undeadCount;
			}
		}
		
		// Example: with a threshold of 2 and 3 non-Commando units alive, it waits; after one more
		// death, 2 <= 2 and the wave may spawn.
		bool canSpawnWave = undeadCount <= _spawnNewWaveUnitCount;
		if (1 == _wavesSpawned && false == World.PeaceTime)
		{
			canSpawnWave = undeadCount <= _unitCountToSpawnSecondWaveInWarTime;
		}
		
		if (!canSpawnWave)
		{
			return;
		}
		
		// During a melee-kill cut scene, the wave change waits until the scene ends. If that kill
		// cleared the last unit in peace time on Assassinate, the fade and win delay are zeroed
		// first.
		if ( World.PlayerController.MeleeKillInProgress )
		{
			if ( World.PeaceTime && undeadCount == 0 && 
				Singleton.Objective.Type == ObjectiveType.Assassinate )
			{
				Singleton.Objective.FadeTime = 0.0f;
				Singleton.Objective.WinDelayTime = 0.0f;
			}
			
			if ( World.PlayerController.GetTimeToFinishCutScene(
				PlayerModel.CutSceneType.MeleeKill) > 0.0f )
			{
				return;
			}
		}
		
		// A silent clear in peace time is reported instead of spawning; only a tutorial loads its
		// next listed wave, while any remain.
		if (World.PeaceTime && undeadCount == 0)
		{
			Singleton.ObjectiveManager.OnAllUnitKilledSilent();
			if (Singleton.Tutorial.InProgress && _wavesSpawned < _enemiesWaves.Waves.Count){
				SpawnWave(_enemiesWaves.Waves[_wavesSpawned]);
			}
		}
		else
		{
			SpawnWarWaveRoutine();
		}
	}

	/// <summary>
	/// With no repeat and a wave count of 0, nothing spawns. Scripted waves are indexed by
	/// _wavesSpawned; generated waves go through InitNextWave.
	/// </summary>
	void SpawnWarWaveRoutine()
	{
		if (_repeatWaves ||
		    _wavesToSpawn > 0 && _wavesSpawned < _wavesToSpawn)
		{
			if (_scriptableWaves)
			{
				SpawnWave(_enemiesWaves.Waves[_wavesSpawned]);
			}
			else
			{
				InitNextWave();
			}
		}
	}
	
	private void SpawnWave(EnemiesWaves.Wave wave)
	{
		// if we are waiting until all live units are dead
		// to spawn next wave - we should not spawn another wave
		if (_repeatWaves && _isLastWave && _liveUnits.Count > 0) {
			return;
		}
		
		// Score, objective and front offset are updated before the wave becomes current; the front
		// shifts only for non-stealth waves.
		World.UnitScore.RegsterNewWave(wave);
		
		if (Singleton.Objective != null)
		{
			Singleton.Objective.OnWaveSpawned();
		}
		
		if (!wave.Stealth)
		{
			World.UnitScheduler.ShiftFrontOffset();
		}
		
		_currentWave = wave;
		// Must follow the assignment, since the count reads _currentWave. The loop below refills
		// each group, so a wave object that is used again starts full.
		DefineCountOfUnitsInWave();
		
		foreach (EnemiesWaves.WaveGroup group in _currentWave.WaveGroups) {
			group.SpawnsLeft = group.Count;
		}

		++_wavesSpawned;
		// Computed after the increment, so it describes the wave just spawned.
		_isLastWave = (GetNextWaveId() == 0);
		
		// On the first wave, the new-wave threshold is 0 and the second-wave threshold comes from
		// the objective. Later waves take the objective's new-wave threshold, or 0 without an
		// objective.
		if (_spawnNewWaveUnitCount == -1)
		{
			_spawnNewWaveUnitCount = 0;
			_unitCountToSpawnSecondWaveInWarTime = 0;
			if (Singleton.Objective != null)
			{
				_unitCountToSpawnSecondWaveInWarTime =
					Singleton.Objective.GetUnitCountToSpawnSecontWaveInAlert();
			}
		}
		else
		{
			_spawnNewWaveUnitCount = 0;
			if (Singleton.Objective != null)
			{
				_spawnNewWaveUnitCount = Singleton.Objective.GetUnitCountToSpawnNewWave();
			}
		}
	}
	
	/// <summary>
	/// Example: a group of 4 Grunt units and a group of 2 of another mind type give a total of 6,
	/// grunts 4 and non-grunts 2, and raise the available maximum to 6 if it was lower.
	/// </summary>
	private void DefineCountOfUnitsInWave()
	{
		_totalUnitCountInNewWave = 0;
		_gruntCountInNewWave = 0;
		_nonGruntCountInNewWave = 0;
		
		if (_currentWave == null)
			return;

		foreach (EnemiesWaves.WaveGroup group in _currentWave.WaveGroups) {
			_totalUnitCountInNewWave += group.Count;
			if (group.EnemyUnitProp.MindType == UnitMindType.Grunt) {
				_gruntCountInNewWave += group.Count;
			} else {
				_nonGruntCountInNewWave += group.Count;
			}
		}
		
		if (_totalUnitCountInNewWave > _totalUnitCountAvailableInWave)
		{
			_totalUnitCountAvailableInWave = _totalUnitCountInNewWave;
		}
	}

	/// <summary>
	/// Clears the flag first, so a bonus is tried only once. There is no bonus on the last wave;
	/// otherwise a random BonusTarget prop takes the attack spawn path.
	/// </summary>
	private bool AddBonusEnemy(EnemiesWaves.WaveGroup fromGroup)
	{
		_nextUnitIsBonus = false;
		
		if (IsLastWave())
			return false;

		UnitProp prop = _enemiesConfig.GetRandomPropWithMindType(UnitMindType.BonusTarget);
		
		return AddEnemyAttack(fromGroup, prop);
	}
	
	/// <summary>
	/// Order of choice: bonus unit, then a scripted sequence, then attack placement when not in
	/// peace time or in EndLess after the first wave, else stealth placement.
	/// </summary>
	private bool AddEnemy(EnemiesWaves.WaveGroup fromGroup)
	{
		if (_nextUnitIsBonus)
		{
			return AddBonusEnemy(fromGroup);
		}
		
		UnitProp prop = fromGroup.EnemyUnitProp;
		if ( fromGroup.Sequence != null )
		{
			return AddEnemyScriptable(fromGroup, prop, fromGroup.Sequence);
		}

		bool isEndLess = Singleton.Objective != null && 
			ObjectiveType.EndLess == Singleton.Objective.Type;
		if (World.PeaceTime == false ||
            (isEndLess && _wasFirstWaveTotallySpawned)
		    )
		{
			return AddEnemyAttack(fromGroup, prop);
		}
		else
		{
			return AddEnemyStealth(fromGroup, prop);
		}
	}

	/// <summary>
	/// A Heli uses the boss node and all others use the sequence's node. The unit is placed as
	/// stealth and the result is always true. A sequence UnitName becomes the ScreenName that
	/// GetUnitByScreenName searches.
	/// </summary>
	private bool AddEnemyScriptable(EnemiesWaves.WaveGroup gr, UnitProp prop, ScriptSequence sequence)
	{
		NavigationNode spawnNode = null;

		switch (prop.MindType){
			case UnitMindType.Heli:
				spawnNode = World.NavNodeManager.GetHeliBossSpawnNode();
				break;
			default:
				spawnNode = sequence.GetSpawnNode();
				break;
		}

		Unit unit = CreateUnitOnNode(gr, prop, sequence, spawnNode, true);
		if ( sequence.UnitName != null )
		{
			unit.GetRole().ScreenName = sequence.UnitName;
		}
		return true;
	}
	
	/// <summary>
	/// Adds a one-shot group to the current wave; the next UpdateWaves spawns it, subject to
	/// CanSpawnOneMoreUnit. _currentWave must be set.
	/// </summary>
	public void SpawnScriptableEnemy(ScriptSequence sequence)
	{
		EnemiesWaves.WaveGroup gr = new EnemiesWaves.WaveGroup(_enemiesConfig, sequence);
		gr.SpawnsLeft = 1;
		_currentWave.WaveGroups.Add(gr);
	}
	
	/// <summary>
	/// Skips wave groups and all spawn gates, creates the unit with a null group on a looping
	/// attack node and uses the prop named Killer.
	/// </summary>
	public Unit SpawnDummyEnemy()
	{
		UnitProp prop = _enemiesConfig.GetUnitPropByName("Killer");
		NavigationNode node = World.NavNodeManager.GetAttackSpawnNodeLoop();
		
		_dummyUnit = CreateUnitOnNode(null, prop, null, node, true);
		
		return _dummyUnit;
	}
	
	public void RemoveDummyEnemy()
	{
		if (_dummyUnit != null)
		{
			_dummyUnit.RemoveFromScene();
		}
	}
	
	/// <summary>
	/// Fails for Commando units or when no stealth ground node is free; the node choice follows the
	/// current wave's Special flag.
	/// </summary>
	private bool AddEnemyStealth(EnemiesWaves.WaveGroup gr, UnitProp prop)
	{
		if (prop.MindType == UnitMindType.Commando)
		{
			// commando can spawned only in attack waves
			return false;
		}
		
		NavigationNode spawnNode = World.NavNodeManager.GetRandomStealthSpawnNodeGround(_currentWave.Special);
		if (null == spawnNode)
		{
			return false;
		}
		
		CreateUnitOnNode(gr, prop, null, spawnNode, true);
		
		return true;
	}

	/// <summary>
	/// The spawn node depends on mind type. Fails when no node is found, or for a Commando in peace
	/// time.
	/// </summary>
	private bool AddEnemyAttack(EnemiesWaves.WaveGroup gr, UnitProp prop)
	{
		if (World.PeaceTime && prop.MindType == UnitMindType.Commando)
		{
			// commando can spawned only in attack waves
			return false;
		}
		
		NavigationNode spawnNode = null;
		switch (prop.MindType)
		{
		case UnitMindType.Commando:
			spawnNode = World.NavNodeManager.GetRandomSniperSpawnNode();
			break;
			
		case UnitMindType.Special:
			spawnNode = World.NavNodeManager.GetClosestAttackSpawnNode();
			break;
			
		case UnitMindType.Heli:
			spawnNode = World.NavNodeManager.GetHeliBossSpawnNode();
			break;
			
		default:
			spawnNode = World.NavNodeManager.GetAttackSpawnNodeLoop();
			break;
		}
		
		if (null == spawnNode)
		{
			return false;
		}
		
		CreateUnitOnNode(gr, prop, null, spawnNode, false);
		
		return true;
	}
	
	/// <summary>
	/// DefineUnitGroup runs before the add, so it counts only the units already alive. The live
	/// list is rebuilt at once, so later spawns in the same frame hit the CanSpawnOneMoreUnit cap.
	/// Needs a non-null Singleton.Objective.
	/// </summary>
	private Unit CreateUnitOnNode(EnemiesWaves.WaveGroup gr, UnitProp unitProp, ScriptSequence sequence, NavigationNode spawnNode, bool isStealthWave)
	{
		Unit unit = _pull.GetUnit(unitProp, sequence, spawnNode, isStealthWave);
		unit.RegisterWaveGroup(gr);
		unit.transform.parent = _enemiesHolderTransform;
		
		DefineUnitGroup(unit);
		
		_units.Add(unit);
		UpdateLiveUnits();
		++_enemiesSpawned;
		Singleton.Objective.OnEnemySpawned(unit);
		
		return unit;
	}

	/// <summary>
	/// Splits units into group 0 (counted as ground) and group 1 (counted as from-air), aiming for
	/// 70% in group 0. Example: 4 alive, all in group 0, a new wave of 6 and 8 available gives 10,
	/// capped at 8. Group 0 may hold (int)5.6 = 5 and group 1 may hold 3, leaving 1 spare in group
	/// 0 and 3 in group 1. A Grunt goes to 0 and any other unit to 1.
	/// </summary>
	private void DefineUnitGroup(Unit unit)
	{
		if (unit.GetProp().MindType == UnitMindType.Dummy)
		{
			return;
		}
		
		int aliveUnitCount = 0;
		int groundUnitCount = 0;
		int fromAirUnitCount = 0;
		
		foreach (var tunit in _liveUnits)
		{
			if (tunit == null)
			{
				continue;
			}
			
			if (tunit.GetProp().MindType == UnitMindType.Dummy)
			{
				continue;
			}
			
			if (tunit.IsNeutralized())
			{
				continue;
			}
			
			++aliveUnitCount;
			
			if (tunit.GroupID == 0)
			{
				++groundUnitCount;
			}
			else
			{
				++fromAirUnitCount;
			}
		}

		int maxUnitCountOnTheGround = aliveUnitCount + _totalUnitCountInNewWave;
		
		if (maxUnitCountOnTheGround > _totalUnitCountAvailableInWave)
		{
			maxUnitCountOnTheGround = _totalUnitCountAvailableInWave;
		}
		
		if (maxUnitCountOnTheGround == 0)
		{
			return;
		}
		
		int maxGroundUnitCount = (int)(maxUnitCountOnTheGround * 0.7f);
		// With a cap of 1, 0.7 truncates to 0; forcing 1 keeps at least one group-0 slot.
		if (maxGroundUnitCount == 0)
		{
			maxGroundUnitCount = 1;
		}
		int maxFromAirUnitCount = maxUnitCountOnTheGround - maxGroundUnitCount;
		
		int spareGroundCount = maxGroundUnitCount - groundUnitCount;
		int spareFromAirCound = maxFromAirUnitCount - fromAirUnitCount;
		
		// if we have more to bring in the future - swap them
		if (maxUnitCountOnTheGround < _totalUnitCountAvailableInWave)
		{
			if (spareFromAirCound < 0)
			{
				spareGroundCount += spareFromAirCound;
				spareFromAirCound = 0;
			}
			else if (spareGroundCount < 0)
			{
				spareFromAirCound += spareGroundCount;
				spareGroundCount = 0;
			}
		}
		
		bool isGrunt = UnitMindType.Grunt == unit.GetProp().MindType;
		
		// With no spare in either group, the unit's mind type alone picks the group.
		if (spareGroundCount == 0 && spareFromAirCound == 0)
		{
			unit.GroupID = isGrunt ? 0 : 1;
			
			return;
		}
		
		if (spareGroundCount > 0 && isGrunt)
		{
			unit.GroupID = 0;
		}
		else if (spareFromAirCound > 0)
		{
			unit.GroupID = 1;
		}
		else
		{
			// Reached by a non-Grunt when group 1 has no spare, or by a Grunt when neither group
			// has any spare.
			unit.GroupID = 0;
		}
	}

	public void RemoveAllUnitsFromScene()
	{
		foreach (Unit unit in _units)
		{
			unit.RemoveFromScene();
		}
		
		World.UnitScheduler.Stop();
	}
	
	public void RemoveUnit(Unit unit)
	{
		// The unit leaves _units in the next Update's RemoveUnits, not at once.
		_unitsToRemove.Add(unit);
	}
	
	/// <summary>
	/// Only when the target front lies beyond the player's front. The search scans upward from
	/// front+1 for the first front holding units, up to the furthest front any unit currently
	/// stands on. Example: target 2, units on 4 and 5: front 3 is empty, so the units on 4 move to
	/// 2.
	/// </summary>
	public void RegroupFrontAssault(int front)
	{
		if (front > World.PlayerController.Front && _liveUnits.Count > 0 )
		{
			List<Unit> unitLive = _liveUnits.FindAll(
				(Unit unit) => { return unit.GetNavi() != null; }
				);
			int maxFront = 0;
			foreach (Unit unit in unitLive)
			{
				if (maxFront < unit.GetNavi().CurrentNode.Front)
				{
					maxFront = unit.GetNavi().CurrentNode.Front;
				}
			}

			List<Unit> unitForFiring = new List<Unit>();
			int frontForRegroup = front + 1;
			while (frontForRegroup <= maxFront && unitForFiring.Count == 0)
			{
				unitForFiring = unitLive.FindAll(
					(Unit u) => { return u.GetNavi().CurrentNode.Front == frontForRegroup; }
				);
				frontForRegroup++;
			}

			foreach (Unit unit in unitForFiring)
			{
				unit.GetMind().OnNeedToChangeFront( front );
				World.StartCoverFireMode();
			}
		}
	}
	
	/// <summary>
	/// Non-Brave units with navigation whose target node lies on frontFrom and that can retreat are
	/// all sent to the front after the current one.
	/// </summary>
	private void RegroupFrontRetreat(int frontFrom)
	{
		List<Unit> unitsForRetreat = new List<Unit>();
		foreach (Unit unit in World.EnemiesManager.Units)
		{
			if (unit.Brave)
				continue;
			if (unit.GetNavi() == null)
				continue;
			
			if (unit != null
			    && !unit.IsNeutralized()
			    && !unit.IsDuringNeutralization
			    && unit.GetNavi().TargetNode != null
			    && unit.GetNavi().TargetNode.Front == frontFrom
			    && unit.CanRetreat()
			    )
			{
				unitsForRetreat.Add(unit);
			}
		}

		if (unitsForRetreat.Count == 0)
			return;

		int spareFront = World.NavNodeManager.Front + 1;
		foreach (Unit u in unitsForRetreat)
		{
			u.GetMind().OnNeedToChangeFront(spareFront);
		}
	}

	/*
	 * Units that can be shot,
	 * Units that are not in regroup process
	 */
	public int GetAliveUnitCountOnFront(int front)
	{
		// Counted by each unit's target node, not the node it stands on.
		int unitCount = 0;
		
		foreach (Unit unit in World.EnemiesManager.Units)
		{
			if (unit != null
			    && !unit.IsNeutralized()
			    && !unit.IsDuringNeutralization
			    && unit.GetNavi() != null
			    && unit.GetNavi().TargetNode != null
			    && unit.GetNavi().TargetNode.Front == front)
			{
				++unitCount;
			}
		}
		
		return unitCount;
	}
	
	/// <summary>
	/// True for the first alerted, living unit whose target node is on the current front.
	/// </summary>
	public bool HasAlertedUnitOnFrontLine()
	{
		foreach (Unit unit in World.EnemiesManager.Units)
		{
			if (unit != null
			    && !unit.IsNeutralized()
			    && !unit.IsDuringNeutralization
			    && unit.WasAlerted
			    && unit.GetNavi().TargetNode != null
			    && unit.GetNavi().TargetNode.Front == World.NavNodeManager.Front)
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// True for the first living unit heading to a node on the current front that has no cover.
	/// </summary>
	public bool HasFireUnitOnFrontLine()
	{
		foreach (Unit unit in World.EnemiesManager.Units)
		{
			if (unit.GetNavi() == null)
				continue;
			if (unit != null
			    && !unit.IsNeutralized()
			    && !unit.IsDuringNeutralization
			    && unit.GetNavi().TargetNode != null
			    && unit.GetNavi().TargetNode.Front == World.NavNodeManager.Front
			    && unit.GetNavi().TargetNode.CoverType == NavigationNode.NodeCoverType.None)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Each death adds a vacancy, even outside one-by-one mode. When one unit is left targeting the
	/// current front and more than one unit is alive overall, units targeting that front retreat.
	/// The after-death pause then starts, but only once the first wave is fully spawned.
	/// </summary>
	public void OnUnitDied(Unit unit, bool isHandGrenade)
	{
        _oneByOneModeVacancyCount++;

		if (!isHandGrenade)
		{
			_deathCountOnLastFrame++;
		}
		
		int frontAliveUnitCount = GetAliveUnitCountOnFront(World.NavNodeManager.Front);
		if (frontAliveUnitCount == 1)
		{
			int liveUnitCount = LiveUnits.Count;
			
			if (liveUnitCount > 1)
			{
				RegroupFrontRetreat(World.NavNodeManager.Front);
			}
		}
		
		StartOneByOneTimer(Singleton.CommonConfig.OneByOneSpawnAfterDeathDelay);
	}
	
	public void OnPlayerMovementCompleted()
	{
		foreach (Unit unit in World.EnemiesManager.Units)
		{
			if (unit != null
			    && !unit.IsNeutralized()
			    && !unit.IsDuringNeutralization)
			{
				unit.GetMind().OnPlayerMovementCompleted();
			}
		}
	}
	
	public void MarkNextUnitAsBonus()
	{
		_nextUnitIsBonus = true;
	}
	
	/// <summary>
	/// The order matters: the tutorial turns the mode off, EndLess turns it on even before the
	/// first wave is fully spawned, and otherwise it needs war time, a non-Assassinate objective
	/// and a fully spawned first wave.
	/// </summary>
	private bool IsOneByOneSpawnMode()
	{
		if (Singleton.Tutorial.InProgress)
		{
			return false;
		}
		
		if (Singleton.Objective != null &&
		    Singleton.Objective.Type == ObjectiveType.EndLess)
			return true;
		
		if (World.PeaceTime)
			return false;
		
		if (Singleton.Objective != null &&
		    Singleton.Objective.Type == ObjectiveType.Assassinate)
			return false;
		
		if (!_wasFirstWaveTotallySpawned)
			return false;
		
		return true;
	}
	
	/// <summary>
	/// Example: with 6 available and 6 alive, it refuses. In one-by-one mode it also needs no
	/// running pause and a vacancy above 0.
	/// </summary>
	private bool CanSpawnOneMoreUnit()
	{
		if (!_isUnitsSpanwEnabled)
			return false;
		
		if (_liveUnits.Count >= _totalUnitCountAvailableInWave)
			return false;
		
		if (!IsOneByOneSpawnMode())
			return true;
		
		if (_oneByOneTimer != null)
			return false;
		
        if (_oneByOneModeVacancyCount > 0)
            return true;
		
		return false;
	}
	
	/// <summary>
	/// A vacancy is used only in one-by-one mode, but every successful spawn starts the spawn
	/// pause.
	/// </summary>
	private void DecOneByOneSpawnVavancy()
	{
		if (IsOneByOneSpawnMode())
			_oneByOneModeVacancyCount--;
		
		StartOneByOneTimer(Singleton.CommonConfig.OneByOneSpawnPause);
	}
	
	/// <summary>
	/// Does nothing before the first wave is fully spawned. The timer is made lazily and only
	/// lengthened: with 0.5 left, asking for 2 restarts it at 2, while with 3 left it stays.
	/// </summary>
	private void StartOneByOneTimer(float duration)
	{
		if (!_wasFirstWaveTotallySpawned)
			return;
		
		if (_oneByOneTimer == null)
		{
			_oneByOneTimer = new ManualTimer();
			_oneByOneTimer.OnTimerFinished = OnOneByOneTimerFinished;
		}
		
		if (_oneByOneTimer.RemainTime < duration)
			_oneByOneTimer.Start(duration);
	}
	
	/// <summary>
	/// Dropping the timer reopens spawning; the next start creates a new one.
	/// </summary>
	private void OnOneByOneTimerFinished()
	{
		_oneByOneTimer = null;
	}

	/// <summary>
	/// Kills at most one unit: the first live unit not yet neutralized, using default HitParams,
	/// then shows its score and tells the objective.
	/// </summary>
	public void KillOneLiveUnit()
	{
		for (int i = 0; i < LiveUnits.Count; ++i)
		{
			if (!LiveUnits[i].IsNeutralized())
			{
				Unit unit = LiveUnits[i];
				LiveUnits[i].Die(new HitParams());
				World.UnitScore.ShowEndlessScore(unit, false, false);
				Singleton.Objective.OnUnitKilled(unit);	
				return;
			}
		}
	}
	
	
	public void KillAllLiveUnits()
	{
		// Does nothing for an EndLess objective.
		if (Singleton.Objective.Type == ObjectiveType.EndLess)
			return;
		
		foreach (Unit unit in LiveUnits) {
			if (!unit.IsNeutralized()){
				unit.Die(new HitParams());
				World.UnitScore.ShowEndlessScore(unit, false, false);
				Singleton.Objective.OnUnitKilled(unit);
			}
		}
	}
	
	public void EnableUnitsSpawn(bool enable)
	{
		// Blocks group spawns only; SpawnDummyEnemy does not check this flag.
		_isUnitsSpanwEnabled = enable;
	}
	
	private bool IsObjectiveType(ObjectiveType type)
	{
        return Singleton.Objective != null && Singleton.Objective.Type == type;
	}
}
