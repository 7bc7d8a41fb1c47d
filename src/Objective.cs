/*
 * Runs a mission goal as a small state machine. The constructor fixes the full mission time, the
 * wave count and the first-wave type from the parameters and the active mission's difficulty.
 * Start switches to InGame, and from then on Update runs the shared messages, countdown and death
 * or timeout checks before the subclass's UpdateImpl each frame. A result usually goes through
 * SetObjectiveResultWithDelay, which fades the screen and waits a real-time delay.
 * SetObjectiveResult then rewards the player, logs analytics, clears the scene and opens the
 * results screen, and End leaves the gameplay scene.
 */
using UnityEngine;
using Zenmetor.AssetBundles;
using Zenmetor.Localization;

public abstract class Objective
{
	/// <summary>
	/// Called once per frame, and only while the state is InGame, right after the shared timer,
	/// message and cutscene checks in UpdateCommon.
	/// </summary>
	public abstract void UpdateImpl(); //override it
	
	const float FADE_TIME = 1.0f;
	const float RESULT_DELAY_TIME = 1.50f;
	/// <summary>
	/// Delay before the first reminder only; OnReminderTimerFinished restarts the timer with 90
	/// seconds for later reminders.
	/// </summary>
	const float REMINDER_TIME = 45.0f;
	const float ENEMIES_COUNT_REMINDER_TIME = 30.0f;
	
	/// <summary>
	/// Used both as the screen fade duration and as the threshold of cutscene time left at which a
	/// death or timeout result is requested.
	/// </summary>
	float _fadeTime = FADE_TIME;
	/// <summary>
	/// Counted down in real time during ResultWithDelay; the deferred result is applied when it
	/// reaches zero.
	/// </summary>
	float _winDelayTime = RESULT_DELAY_TIME;
	
	/// <summary>
	/// Makes SetObjectiveResult run its rewards, analytics and scene teardown at most once.
	/// </summary>
	private bool _wasResultSet = false;
	
	protected ObjectiveParameters _parameters;
	protected float _missionFullTime;
	
	private ObjectiveResult _deferredResult;
	
	/// <summary>
	/// Stays None until Start, so Update does nothing before Start is called.
	/// </summary>
	private ObjectiveState _state;
	private bool _isFirstWaveStealth = true;
	public bool IsMissionTimerActive = true;
	
	private bool _wasStartMessageShown = false;
	protected string _startMessage; //empty by default
	
	private ManualTimer _reminderTimer;
	protected string _reminderMessage;
	
	/// <summary>
	/// Set in Start only outside the tutorial and for chapters below 3, then shown once and cleared
	/// by OnPeaceTimeEnded.
	/// </summary>
	private string _spottedMessage;
	
	private ManualTimer _enemiesCountMessageTimer;
	private string _enemiesCountMessage;
	/// <summary>
	/// Last seen count of enemies left. It starts at 0, so a first count of 1 or 2 counts as a
	/// change and shows the message.
	/// </summary>
	private int _enemiesCountCachedValue;
	
	/// <summary>
	/// Result held while the revive dialog is open; OnReviveDecline applies it through the delayed
	/// path.
	/// </summary>
	private ObjectiveResult _reviveObjectiveResult;
	private bool _wasReviveAccepted;
	
	private AudioClip _bossAppearSound;

	/// <summary>
	/// DefineMissionTime reads the active mission, while ChooseWavesCount writes WavesNum back into
	/// the parameters object passed in.
	/// </summary>
	public Objective(ObjectiveParameters parameters)
	{
		_parameters = parameters;
		DefineMissionTime();
		ChooseWavesCount();
		ChooseFirstWaveType();
	}

	public bool WasMissionResultSetted
	{
		get
		{
			return _wasResultSet;
		}
	}

	public ObjectiveType Type
	{
		get
		{
			return _parameters.Type;
		}
	}

	public int WavesNum
	{
		get
		{
			return _parameters.WavesNum;
		}
	}

	/// <summary>
	/// Picks the special timer for the active difficulty, falling back to Easy when no mission is
	/// active. An unset value gives 0; for example, Veteran with TimerSpecialVeteran unset returns
	/// 0.
	/// </summary>
	public float TimerSpecial
	{
		get
		{
			Difficulty.Type difficulty = Difficulty.Type.Easy;
			if (Singleton.MissionManager.ActiveMission != null)
			{
				difficulty = Singleton.MissionManager.ActiveMission.DifficultyValue;
			}
			switch (difficulty)
			{
				case Difficulty.Type.Easy:
					return _parameters.TimerSpecialEasy.HasValue ? _parameters.TimerSpecialEasy.Value : 0f;
				case Difficulty.Type.Veteran:
					return _parameters.TimerSpecialVeteran.HasValue ? _parameters.TimerSpecialVeteran.Value : 0f;
				case Difficulty.Type.Expert:
					return _parameters.TimerSpecialExpert.HasValue ? _parameters.TimerSpecialExpert.Value : 0f;
				default:
					return 0f;
			}
		}
	}

	public float FadeTime
	{
		get
		{
			return _fadeTime;
		}
		set
		{
			_fadeTime = value;
		}
	}
	
	public float WinDelayTime
	{
		get
		{
			return _winDelayTime;
		}
		set
		{
			_winDelayTime = value;
		}
	}

	public bool IsObjectiveStateInGame
	{
		get
		{
			return ObjectiveState.InGame == _state;
		}
		private set
		{
		}
	}
	
	public string GetTypeName()
	{
		return Strings.GetString(Type.ToString());
	}

	public bool IsFirstWaveStealth()
	{
		return _isFirstWaveStealth;
	}
	
	public Mission ActiveMissionForResult
	{
		get;
		protected set;
	}
	
	public AudioClip BossAppearSound
	{
		get
		{
			return _bossAppearSound;
		}
	}
	
	// Event handlers.
	
	public virtual void OnEnemySpawned(Unit enemy)
	{
	}
	
	public virtual void OnWaveSpawned()
	{
	}
	
	public virtual void OnWorldLoaded()
	{
	}
	
	public virtual void OnFirstWorkingUpdate()
	{
	}
	
	// Почти как OnEnemyDied, только вызывается в случае, если убит любой юнит из не-грабфила.
	public virtual void OnUnitKilled(Unit unit)
	{
	}
	
	// Почти как OnEnemyEscaed, только вызывается в случае, если сбег любой юнит из не-грабфила.
	public virtual void OnUnitEscaped(Unit unit)
	{
	}
	
	// Все из не-грабфилов убиты, с юнитами в его зоне ответственности не происходило никаких активностей в течение 2 сек (спавн с последующей смертью не в счет).
	public virtual void OnAllUnitKilledSilent()
	{
	}
	
	public virtual void OnMissionTimeIsOver()
	{
		World.PlayerController.OnMissionTimeIsOver();
	}
	
	//может умножаться на hp с параметром
	public virtual float GetUnitHitPointCoef()
	{
		return 1.0f;
	}
	
    public virtual PlayerPoint GetTargetPoint()
	{
		return null;
	}
	
	public virtual Unit GetTargetUnit()
	{
		return null;
	}
	
	/// <summary>
	/// The integer overload of Random.Range excludes its upper bound, so this returns 0, 1 or 2.
	/// </summary>
	public virtual int GetUnitCountToSpawnNewWave()
	{
		return UnityEngine.Random.Range(0, 3);
	}
	
	public virtual int GetUnitCountToSpawnSecontWaveInAlert()
	{
		return 0;
	}
	
	/// <summary>
	/// The regular final point stays active during the tutorial, but the ghost final point and the
	/// cover point are disabled in every case.
	/// </summary>
	public virtual void DisableFinalPoint()
	{
		if (!Singleton.Tutorial.InProgress)
		{
			World.PlayerPointsController.DisableFinalPoint();
		}
		World.PlayerPointsController.DisableGhostFinalPoint();
		World.PlayerPointsController.DisableCoverPoint();
	}
	
	/// <summary>
	/// Acts only after a death or timeout cutscene, and only if OnReviveAccepted was called. The
	/// flag is cleared first, so a later death needs a new acceptance.
	/// </summary>
	public virtual void OnPlayerCutSceneCompleted(PlayerModel.CutSceneType type)
	{
		if (type != PlayerModel.CutSceneType.PlayerDeath && type != PlayerModel.CutSceneType.TimerExpired)
		{
			return;
		}
		
		if (!_wasReviveAccepted)
		{
			return;
		}
		_wasReviveAccepted = false;
		
		World.HUD.DoRevive();
		World.PlayerController.Revive();
		GiveReviveBonus();
	}
	
	public virtual bool NeedToShowIntro()
	{
		return true;
	}
	
	public virtual bool CanShowRevive()
	{
		return false;
	}
	
	/// <summary>
	/// Prefers a random intro node; otherwise it uses a random fire node on the front returned for
	/// index 0.
	/// </summary>
	public virtual Vector3 GetCameraIntroPosition()
	{
		NavigationNode node = World.NavNodeManager.GetRandomIntroPoint();
		if (null != node)
		{
			return node.transform.position;
		}
		
		//fallback
		int front = World.NavNodeManager.GetMaxAttackFront(0);
		return World.NavNodeManager.GetRandomFireNodeOnFront(front, 0).transform.position;
	}
	
	
	/// <summary>
	/// Acts only while a cutscene of the given type runs with less than FadeTime left, for example
	/// 0.8 s left against the default 1.0 s. When a revive is possible, it shows the dialog and
	/// pauses the world once, then keeps storing the result each frame until it is declined or
	/// accepted. Otherwise it requests the delayed result, and repeat calls are ignored.
	/// </summary>
	protected void SetObjectiveResultIfCutSceneNearFinish(PlayerModel.CutSceneType type, ObjectiveResult result)
	{
		//use next update for allow to end the playercontroller state.
		if (World.PlayerController.IsCutSceneInProgress(type) &&
			World.PlayerController.GetTimeToFinishCutScene(type) < FadeTime)
		{
			if (CanShowRevive())
			{
				if (!World.HUD.Revive.HasBeenShown)
				{
					World.HUD.Revive.Show();
					World.IsPaused = true;
				}
				_reviveObjectiveResult = result;
			}
			else
			{
				SetObjectiveResultWithDelay(result);
			}
		}
	}
	
	void UpdateCommon()
	{
		UpdateMessages();
		UpdateTimer();

		// The timeout check runs before the death check. Once the state is ResultWithDelay, later
		// requests are ignored, so whichever delayed result comes first stands.
		if (MissionTime <= 0)
		{
			SetObjectiveResultIfCutSceneNearFinish(PlayerModel.CutSceneType.TimerExpired, ObjectiveResult.TIME_UP);
		}
		SetObjectiveResultIfCutSceneNearFinish(PlayerModel.CutSceneType.PlayerDeath, ObjectiveResult.PLAYER_KILLED);
	}
	
	// Main method.
	// Updates game objective state.
	public void Update()
	{
		switch (_state)
		{
			case ObjectiveState.None:
			break;
			
			// Dividing by timeScale turns scaled time into real time; for example, deltaTime 0.01
			// at timeScale 0.5 subtracts 0.02. A near-zero timeScale freezes the delay instead of
			// dividing by almost nothing.
			case ObjectiveState.ResultWithDelay:
				// using real time
				if (Time.timeScale > 0.01f)
				{
					_winDelayTime -= Time.deltaTime / Time.timeScale;
				}
				if (_winDelayTime <= 0)
				{
					SetObjectiveResult(_deferredResult);
				}
			break;
			
			case ObjectiveState.InGame:
				UpdateCommon();
				UpdateImpl();
			break;
			
			case ObjectiveState.Ended:
			break;
		}
	}
	
	public virtual bool CanTimerBeAlerted()
	{
		return true;
	}

	/// <summary>
	/// A full time of zero or below marks an untimed mission: the HUD timer is hidden, no countdown
	/// runs and the normalized time is 0.
	/// </summary>
	public virtual bool IsMissionTimeAvailable()
	{
		return _missionFullTime > 0;
	}
	
	public float MissionTime
	{
		get;
		protected set;
	}
	
	/// <summary>
	/// For example, 30 s left out of 120 gives 0.25.
	/// </summary>
	public float GetMissionTimeNormalized()
	{
		if (IsMissionTimeAvailable())
		{
			return MissionTime / _missionFullTime;
		}
		return 0;
	}

	/// <summary>
	/// Must run after construction; it resets MissionTime from the full time computed by
	/// DefineMissionTime.
	/// </summary>
	public void Start()
	{
		_state = ObjectiveState.InGame;
		MissionTime = _missionFullTime;
		
		Singleton.Stats.RegisterMissionStart();

		World.HUD.MissionTime.Visible = IsMissionTimeAvailable();

		World.LocationSounds.OnMissionStart(Singleton.MissionManager.ActiveMission.LocationNameId);

		if (!Singleton.Tutorial.InProgress &&
			Singleton.MissionManager.ActiveMission.ChapterID < 3)
		{
			_spottedMessage = Strings.GetString("You have been spotted!");
		}
		
		// The boss sound is loaded only for the tutorial and for Assassinate, Terrorize and
		// EndLess objectives, so BossAppearSound stays null for other types.
		if (Singleton.Tutorial.InProgress ||
			Type == ObjectiveType.Assassinate ||
			Type == ObjectiveType.Terrorize ||
			Type == ObjectiveType.EndLess)
		{
			_bossAppearSound = AssetBundles.Load("Assets/Sounds/Unit/boss_appear.wav") as AudioClip;
		}
	}

	/// <summary>
	/// The countdown pauses while the timer is off, the mission is untimed, input is locked or any
	/// cutscene plays. When input is locked, the time-over check is skipped too. Otherwise
	/// OnMissionTimeIsOver is called on every frame once time reaches zero.
	/// </summary>
	private void UpdateTimer()
	{
		if (!IsMissionTimerActive || !IsMissionTimeAvailable() || World.PlayerInputLocked)
		{
			return;
		}

		if (World.PlayerController.IsCutSceneInProgress())
		{
			return;
		}

		if (Time.timeScale != 0)
		{
			float deltaTime = Time.deltaTime;
			// Special endless missions count down in real time unless the config flag is set,
			// while the stats timer always gets the scaled delta.
			if (Singleton.MissionManager.ActiveMission.IsEndlessSpecial && !Singleton.CommonConfig.SpecialApplyReactixTimeScale)
			{
				deltaTime /= Time.timeScale;
			}
			MissionTime -= deltaTime;

			Singleton.Stats.UpdateInMissionTimer(Time.deltaTime);
		}

		if (MissionTime <= 0)
		{
			OnMissionTimeIsOver();
		}
	}

	// Set objective result.
	public void SetObjectiveResultWithDelay(ObjectiveResult result)
	{
		// Repeat calls are ignored, so the first deferred result and its fade are kept.
		if (_state == ObjectiveState.ResultWithDelay)
		{
			return;
		}
		
		_deferredResult = result;
		_state = ObjectiveState.ResultWithDelay;
		
		// The fade lasts FadeTime, while the result waits for WinDelayTime, counted separately in
		// Update; by default that is 1.0 s of fade against 1.5 s of delay.
		World.HUD.Fader.FadeIn(_fadeTime);
	}
	
	/// <summary>
	/// Can also be called directly, skipping the fade and the delay.
	/// </summary>
	public void SetObjectiveResult(ObjectiveResult result)
	{
		if (_wasResultSet)
		{
			return;
		}
		
		_wasResultSet = true;
		
		IsMissionTimerActive = false;
		if (null != Singleton.Tutorial && null != Singleton.Tutorial.View)
		{
			Singleton.Tutorial.View.HideArrows();
		}
		
		ActiveMissionForResult = Singleton.MissionManager.ActiveMission;
		
		bool isWin = result == ObjectiveResult.WIN;
		// A forfeit gives no reward; it only flags the mission.
		if (result != ObjectiveResult.FORFEITED)
		{
			ActiveMissionForResult.RewardPlayer(isWin, _parameters);
		}
		else
		{
			ActiveMissionForResult.IsForfeited = true;
		}
		
		Singleton.MissionManager.LastMissionObjectiveResult = result;
		
		bool isEndless = Type == ObjectiveType.EndLess;
		
		bool isEndlessSpecial = isEndless && ActiveMissionForResult.EndlessType == EndLessMissionType.Special;
		
		Singleton.MissionManager.LastMissionEndlessType = isEndless ? ActiveMissionForResult.EndlessType
		                                                      : EndLessMissionType.None;
		Singleton.MissionManager.TryBeforeBuy.OnMissionCompleted(ActiveMissionForResult);
		
		PlayHavenHelper.OnMissionEnded(isEndless, isWin, ActiveMissionForResult.PlayHavenName); // Должно быть между метриками и ActiveMission.RewardPlayer, так как для этого метода нужна информация об ActiveMission.
		
		// Special endless missions skip the regular analytics and completion marking; for them
		// only a failure is logged.
		if (!isEndlessSpecial)
		{
			if (isWin)
			{
				if (isEndless)
				{
					KillingSpreeAnalytics.LogStageCompleted();					
				}
				else
				{
					Analytics.LogMissionCompletedEvent();	
				}
				
				if (ActiveMissionForResult.IsTryBeforeBuy)
				{
					TBBAnalyticsKontagent.LogComplete();
				}

				// MakeConsistent follows every change to IsCompleted.
				ActiveMissionForResult.IsCompleted = true;
				Singleton.MissionManager.MakeConsistent();
				
				SocialHelper.ContractCompleted();
			}
			else
			{
				if (isEndless)
				{
					KillingSpreeAnalytics.LogStageFailed(GetMissionResultString(result));
				}
				else
				{
					Analytics.LogMissionFailed(GetMissionResultString(result));
				}
				
				// Проиграл миссию - TryBeforeBuy закончен.
				if (ActiveMissionForResult.IsTryBeforeBuy)
				{
					TBBAnalyticsKontagent.LogFail();
					ActiveMissionForResult.IsCompleted = true;
					Singleton.MissionManager.MakeConsistent();
				}
			}
		}
		else if (!isWin)
		{
			SpecialAnalyticsKontagent.LogFail(GetMissionResultString(result));
		}
		
		Singleton.Stats.RegisterMissionComplete(isWin);

		// handle any exit from mission
		World.IsPaused = true;
		World.UnitModelsCache.OnMissionEnded();
		World.EnemiesManager.RemoveAllUnitsFromScene();
		Singleton.MissionManager.OnMissionEnded();

		PlayObjectiveResultsSounds(isWin, isEndless);
		
		// A regular endless run opens its results prefab, while a special one ends at once. Both
		// reset timeScale, and a loss resets that endless type's progress.
		if (isEndless)
		{
			if (!isEndlessSpecial)
			{
				Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Endless/EndlessResults.prefab");
			}
			else
			{
				Singleton.Objective.End();
			}
			
			Time.timeScale = 1;
			
			if (!isWin)
			{
				Singleton.MissionManager.EndLessManager.ResetProgress(ActiveMissionForResult.EndlessType);
			}
		}
		else
		{
			GameObject result2 = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Common/MissionResult.prefab");
			result2.GetComponent<MissionResult>().Init(isWin, result, ActiveMissionForResult);
		}
		
		// Flushes storage last, after all reward and progress changes are made.
		StorageManagerCached.Flush();
	}
	
	/// <summary>
	/// Intro sounds are reset only if they are still playing. The outro plays only on a win and
	/// only when it is set, and the end sound is skipped for special endless missions.
	/// </summary>
	private void PlayObjectiveResultsSounds(bool isWin, bool isEndless)
	{
		Singleton.Sound.ResetHighlightedTrack();		
		
		string[] introStrings = ActiveMissionForResult.SoundIntro;
		if (Singleton.GlobalSound.IsSoundsPlaying(introStrings))
		{
			Singleton.GlobalSound.Reset();
		}
		
		World.LocationSounds.OnMissionEnd();
		World.PlayerController.PauseSounds();
		World.HUD.MissionTime.StopTimerSound();
		World.StopEmotionMusic();

		if (isWin && ActiveMissionForResult.SoundOutro != null)
		{
			Singleton.GlobalSound.Play(ActiveMissionForResult.SoundOutro);
		}
		
		if (!ActiveMissionForResult.IsEndlessSpecial)
		{
			World.PlayerController.Sound.PlayMissionEndSound(isWin, isEndless);
		}
	}
	
	/// <summary>
	/// Gives failure-reason labels for analytics. COVER_TIME_UP shares the time-up label, and
	/// results not listed, such as WIN, give an empty string.
	/// </summary>
	string GetMissionResultString(ObjectiveResult result)
	{
		string res = string.Empty;
		switch (result)
		{
			default:
				break;
			case ObjectiveResult.PLAYER_DETECTED:
				res = "Player detected";
				break;
			case ObjectiveResult.PLAYER_KILLED:
				res = "Player killed";
				break;
			case ObjectiveResult.TIME_UP:
			case ObjectiveResult.COVER_TIME_UP:
				res = "Time up";
				break;
			case ObjectiveResult.UNABLE_TO_DEFUSE:
				res = "Unable to difuse";
				break;
			case ObjectiveResult.FORFEITED:
				res = "FORFEITED";
				break;
		}
		return res;
	}

	/// <summary>
	/// After a result, goes to the post-gameplay events scene when that applies, otherwise
	/// continues endless gameplay, otherwise loads the GUI scene.
	/// </summary>
	public void End()
	{
		World.IsPaused = false;
		
		_state = ObjectiveState.Ended;
		
		Singleton.OnGameplayEnd();
		
		GUIUtils.WasLevelUp = GUIUtils.ShouldShowLevelUpScreen();
		
		if (GUIUtils.ShouldShowAfterGameplayEvents())
		{
			Application.LoadLevel("PostGameplayEvents");
		}
		else if (Singleton.ShouldContinueEndlessGameplay)
		{
			Singleton.ContinueEndlessGameplay();
		}
		else
		{
			Loading.Load("GUI");
		}
	}

	/// <summary>
	/// Endless missions take their remaining endless time; others take the timer for their
	/// difficulty. With no active mission or an unlisted difficulty the time stays 0, which makes
	/// the mission untimed.
	/// </summary>
	private void DefineMissionTime()
	{
		var mission = Singleton.MissionManager.ActiveMission;
		if (mission == null)
		{
			return;
		}
		
		if (mission.IsEndless)
		{
			_missionFullTime = Singleton.MissionManager.ActiveMission.EndlessRemainingTime;
		}
		else
		{
			Difficulty.Type difficulty = Singleton.MissionManager.ActiveMission.DifficultyValue;
			switch (difficulty)
			{
				case Difficulty.Type.Easy:
					_missionFullTime = _parameters.TimerEasy;
				break;
				case Difficulty.Type.Veteran:
					_missionFullTime = _parameters.TimerVeteran;
				break;
				case Difficulty.Type.Expert:
					_missionFullTime = _parameters.TimerExpert;
				break;
				default:
				break;
			}
		}
	}
	
	/// <summary>
	/// Overwrites WavesNum on the shared parameters: Survival gets 0 and EndLess gets 3, KillAll
	/// and Assassinate take the count from difficulty tables, and other types keep the configured
	/// value.
	/// </summary>
	private void ChooseWavesCount()
	{
		Difficulty.Type difficulty = Difficulty.Type.Easy;
		if ((Singleton.MissionManager != null) && Singleton.MissionManager.ActiveMission != null)
		{
			difficulty = Singleton.MissionManager.ActiveMission.DifficultyValue;
		}

		switch (_parameters.Type)
		{
			case ObjectiveType.Survival:
				_parameters.WavesNum = 0;
			break;
			case ObjectiveType.KillAll:
					_parameters.WavesNum = Singleton.Difficulty.GetKillAllWaveCount(difficulty);
			break;
			case ObjectiveType.Assassinate:
				_parameters.WavesNum = Singleton.Difficulty.GetAssasinateWaveCount(difficulty);
			break;
			case ObjectiveType.EndLess:
				_parameters.WavesNum = 3;
			break;
			default:
			break;
		}
	}
	
	private void ChooseFirstWaveType()
	{
		if (_parameters.Type == ObjectiveType.Survival)
		{
			_isFirstWaveStealth = false;
		}
	}
	
	/// <summary>
	/// Null or empty text is skipped, so subclasses may leave a message unset.
	/// </summary>
	protected static void ShowTextMessage(string text)
	{
		if (text == null || text.Length < 1)
		{
			return;
		}
		
		World.HUD.ShowInGameMessage(text);
	}
	
	/// <summary>
	/// While the intro is active nothing here advances, not even the timers. The start message
	/// shows on the first frame after the intro, and a reminder timer starts once a subclass sets
	/// _reminderMessage.
	/// </summary>
	public void UpdateMessages()
	{
		if (World.MissionIntro.IsActive())
		{
			return;
		}
		
		if (!_wasStartMessageShown) //показывается без задержки
		{
			_wasStartMessageShown = true;
			ShowTextMessage(_startMessage);
		}
		
		if (_reminderTimer != null)
		{
			_reminderTimer.Update(Time.deltaTime);
		}
		else if (_reminderMessage != null)
		{
			StartReminder();
		}
		
		UpdateEnemiesCountMessage();
	}
	
	private void StartReminder()
	{
		_reminderTimer = new ManualTimer();
		_reminderTimer.OnTimerFinished = OnReminderTimerFinished;
		_reminderTimer.Start(REMINDER_TIME);
	}
	
	/// <summary>
	/// A null message drops the timer, so a new one starts if a message is set again; otherwise the
	/// timer restarts for the next reminder.
	/// </summary>
	private void OnReminderTimerFinished()
	{
		if (_reminderMessage == null) //может произойти, если последний анонс был отображен на экране в одном кадре с формированием этого таймера
		{
			_reminderTimer = null;
			return;
		}
		
		ShowTextMessage(_reminderMessage);
		_reminderTimer.Start(90f); //вторая и последующие - 1.5 минуты
	}
	
	public virtual bool IsTimeToStartBulletCamera(Unit deadEnemy)
	{
		return false;
	}
	
	public virtual void OnEnemyAlerted(Unit enemy)
	{
	}
	
	/// <summary>
	/// Sets itself as the timer callback, so the message repeats every 30 s for as long as
	/// UpdateEnemiesCountMessage keeps updating the timer.
	/// </summary>
	private void ShowEnemyCountMessage()
	{
		if (_enemiesCountMessageTimer == null)
		{
			_enemiesCountMessageTimer = new ManualTimer();
		}
		
		_enemiesCountMessageTimer.OnTimerFinished = ShowEnemyCountMessage;
		_enemiesCountMessageTimer.Start(ENEMIES_COUNT_REMINDER_TIME);
		
		ShowTextMessage(_enemiesCountMessage);
	}
	
	/// <summary>
	/// Runs only for KillAll and Assassinate, and only on the last wave or, for KillAll, in peace
	/// time. The count adds units still to spawn to live units. For example, going from 3 to 2
	/// shows the two-enemies message and repeats it every 30 s; any count other than 1 or 2 clears
	/// the message and timer.
	/// </summary>
	public void UpdateEnemiesCountMessage()
	{
		if (Type != ObjectiveType.KillAll && Type != ObjectiveType.Assassinate)
		{
			return;
		}
		
		if (!World.EnemiesManager.IsLastWave() && (!World.PeaceTime || Type == ObjectiveType.Assassinate))
		{
			_enemiesCountMessage = null;
			_enemiesCountMessageTimer = null;
			return;
		}
		
		if (_enemiesCountMessageTimer != null)
		{
			_enemiesCountMessageTimer.Update(Time.deltaTime);
		}
		
		int current = World.EnemiesManager.GetRemainingUnitCount() + World.EnemiesManager.LiveUnits.Count;
		if (current != _enemiesCountCachedValue)
		{
			_enemiesCountCachedValue = current;
			switch (current)
			{
			case 1:
				_enemiesCountMessage = Strings.GetString("1 Enemy Remaining!");
				ShowEnemyCountMessage();
				break;
			case 2:
				_enemiesCountMessage = Strings.GetStringFormat("{0} Enemies Remaining!", new object[] { current });
				ShowEnemyCountMessage();
				break;
			default:
				_enemiesCountMessage = null;
				_enemiesCountMessageTimer = null;
				break;
			}
		}
	}
	
	public virtual void OnPeaceTimeEnded()
	{
		if (_spottedMessage != null)
		{
			World.HUD.ShowInGameMessage(_spottedMessage);
			_spottedMessage = null;
		}
	}
	
	public virtual string GetWinString()
	{
		return string.Empty;
	}

	public void OnReviveDecline()
	{
		SetObjectiveResultWithDelay(_reviveObjectiveResult);
	}
	
	public void OnReviveAccepted()
	{
		_wasReviveAccepted = true;
	}
	
	protected virtual void GiveReviveBonus()
	{
	}
	
	/// <summary>
	/// Inside a mission this returns the live active mission; after it, the mission captured when
	/// the result was set.
	/// </summary>
	public Mission GetMission()
	{
		return Singleton.Stats.IsInMission ? Singleton.MissionManager.ActiveMission : ActiveMissionForResult;
	}

	/// <summary>
	/// The shown flag lives in each copy of the struct, so it must be stored in a field and called
	/// in place to show only once.
	/// </summary>
	protected struct ObjectiveSingleMessage
	{
		public string text;
		private bool wasShown;
		
		public ObjectiveSingleMessage(string message)
		{
			text = message;
			wasShown = false;
		}
		
		public void Show()
		{
			if (wasShown)
			{
				return;
			}
			
			ShowTextMessage(text);
			wasShown = true;
		}

		public bool WasShown()
		{
			return wasShown;
		}
	}
}
