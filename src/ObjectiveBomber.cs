/*
 * Drives a plant-and-escape mission in which the player walks to a bomb point, plants a bomb, runs
 * to a cover point before a second timer runs out, and then triggers the detonation and explosion
 * scene. A single BombState field carries the mission through these stages. UpdateImpl advances
 * the state each frame by comparing the player's current point and front with the two chosen
 * points. OnPlantBombButtonPressed and OnPlayerCutSceneCompleted advance it after player actions
 * and cut scenes. OnWorldLoaded must run before the first update, because later steps read
 * _bombPoint and _detonatePoint.
 */
using UnityEngine;
using System.Collections.Generic;

class ObjectiveBomber : Objective
{
	const float WARNING_MESSAGE_TIME = 30.0f;
	const float WARNING_COUNTDOWN_TIME = 10.0f;
	const float ALERT_TIME_SECONDS = 10.0f;

	/// <summary>
	/// Stages in the order the mission passes through them: None, then CanPlantBomb while standing
	/// on the bomb point (it falls back to None if the player leaves), then PlantingBomb during the
	/// plant cut scene, GoToCover while the cover timer runs, DetonatingBomb during the detonate
	/// cut scene, and ShowExplosion until the final cut scene completes.
	/// </summary>
	enum BombState
	{
		None,
		CanPlantBomb,
		PlantingBomb,
		GoToCover,
		DetonatingBomb,
		ShowExplosion
	}

	PlayerPoint _bombPoint;
	PlayerPoint _detonatePoint;
	BombState _bombState = BombState.None;
	bool _wasObjectiveSoundPlayed = false;
	bool _wasObjectiveSoundStopped = false;
	AudioClip _nearObjectiveSound;
	/// <summary>
	/// Created only when planting finishes, in StartBombCoverTimer, and set back to null by
	/// OnCoverTimerEnded.
	/// </summary>
	ManualTimer _coverTimer;
	HUD_MissionObjects.MissionTag _tag;
	/// <summary>
	/// Last whole second shown by ShowCountdownMessage, so each countdown number is pushed to the
	/// HUD only once.
	/// </summary>
	int _cashedWarningTime;
	bool _isFirstTagAdded = true;

	ObjectiveSingleMessage _plantFrontMessage;
	ObjectiveSingleMessage _plantIconMessage;
	ObjectiveSingleMessage _plantedMessage;
	ObjectiveSingleMessage _lastFrontMessage;
	ObjectiveSingleMessage _warningTimeMessage;

	public ObjectiveBomber(ObjectiveParameters parameters)
		: base(parameters)
	{
		_reminderMessage = Zenmetor.Localization.Strings.GetString("Plant the the bomb before the timer expires");
		_plantFrontMessage.text = Zenmetor.Localization.Strings.GetString("Move to the Bomb Point!");
		_plantIconMessage.text = Zenmetor.Localization.Strings.GetString("Tap icon to plant the bomb!");
		_plantedMessage.text = Zenmetor.Localization.Strings.GetString("You planted the bomb - Get out of there!");
		_lastFrontMessage.text = Zenmetor.Localization.Strings.GetString("Get to the Extraction Point!");
		_warningTimeMessage.text = string.Format(Zenmetor.Localization.Strings.GetString("You have {0} seconds to plant the bomb!"), WARNING_MESSAGE_TIME);
	}

	public override PlayerPoint GetTargetPoint()
	{
		// The detonate point is the target only while heading for cover; in every other state,
		// including after detonation, the bomb point is returned.
		return (_bombState == BombState.GoToCover) ? _detonatePoint : _bombPoint;
	}

	public override void OnWorldLoaded()
	{
		// A named point from the parameters wins; if the name is empty or not found, a random
		// bomber objective point is used.
		if (_parameters.BombPoint != string.Empty)
		{
			_bombPoint = World.PlayerPointsController.GetPointWithName(_parameters.BombPoint);
		}

		if (_bombPoint == null)
		{
			List<PlayerPoint> points = World.PlayerPointsController.GetBomberObjectivePoints();
			if (points.Count > 0)
				_bombPoint = points[Random.Range(0, points.Count)];
		}

		if (_parameters.DetonatePoint != string.Empty)
		{
			_detonatePoint = World.PlayerPointsController.GetPointWithName(_parameters.DetonatePoint);
		}

		if (_detonatePoint == null)
		{
			List<PlayerPoint> points = World.PlayerPointsController.GetCoverObjectivePoints();
			if (points.Count > 0)
			{
				// Only cover points on a later front than the bomb point qualify, so the escape
				// leads onward; if none qualify, _detonatePoint stays null.
				List<PlayerPoint> filteredPoints = points.FindAll(p => p.Front > _bombPoint.Front);
				if (filteredPoints.Count > 0)
					_detonatePoint = filteredPoints[Random.Range(0, filteredPoints.Count)];
			}
		}

		// Point tags are limited to the bomb point's front until SetTagToCoverPoint raises the
		// limit to the cover point's front.
		World.PlayerController.PointTagsController.SetMaxFrontToShow(_bombPoint.Front);
	}

	public override void DisableFinalPoint()
	{
		World.PlayerPointsController.DisableGhostFinalPoint();
		World.PlayerPointsController.DisableFinalPoint();
	}

	public override void UpdateImpl()
	{
		UpdateObjectiveSound();
		if (_coverTimer != null)
		{
			_coverTimer.Update(Time.deltaTime);
			Singleton.Stats.UpdateInMissionTimer(Time.deltaTime);

			// Checked again because _coverTimer.Update can fire OnCoverTimerEnded, which nulls the
			// timer during this same frame.
			if (_bombState == BombState.GoToCover && _coverTimer != null)
			{
				World.HUD.SpecialTimer.SetTime(_coverTimer.RemainTime);
			}

			float extentionTime = ALERT_TIME_SECONDS;
			if (!World.IsPaused && _coverTimer != null)
			{
				// Starts the alarm once the cover time falls to 10 seconds or less (for example,
				// 9.7 remaining), unless it is already playing or the bomb is already detonating.
				if (extentionTime >= _coverTimer.RemainTime && !World.HUD.MissionTime.IsTimerSoundPlayed() && 
					(BombState.DetonatingBomb != _bombState) && (BombState.ShowExplosion != _bombState))
				{
					World.HUD.MissionTime.StartTimerSound();
				}
			}
		}

		if (_isFirstTagAdded)
		{
			SetTagToBombPoint();
			_isFirstTagAdded = false;
		}

		// One front before the bomb point, the tag's arrow is hidden.
		if (BombState.None == _bombState 
			&& World.PlayerController.CurrentPlayerPoint.Front + 1 == _bombPoint.Front)
		{
			_tag.HideArrow();
		}

		if (_bombState == BombState.CanPlantBomb)
		{
			World.PlayerController.PointTagsController.HideAllTags();
		}

		if (BombState.None == _bombState 
			&& World.PlayerController.CurrentPlayerPoint == _bombPoint)
		{
			_bombState = BombState.CanPlantBomb;

			World.HUD.MissionObjects.Remove(_bombPoint.transform);
			_plantIconMessage.Show();
		}

		// Runs after the block above, so a state set to CanPlantBomb this frame is not reverted;
		// it falls back to None only once the player has stepped off the point.
		if (_bombState == BombState.CanPlantBomb
			 && World.PlayerController.CurrentPlayerPoint != _bombPoint)
		{
			_bombState = BombState.None;
		}

		// Can run again after stepping off the point, but OnReachPlantFront returns early once its
		// message has been shown.
		if (BombState.None == _bombState 
			&& World.PlayerController.CurrentPlayerPoint.Front == _bombPoint.Front)
		{
			OnReachPlantFront();
		}

		if ((BombState.GoToCover == _bombState)
			&& (_detonatePoint == World.PlayerController.CurrentPlayerPoint))
		{
			World.HUD.MissionObjects.Remove(_detonatePoint.transform);
			World.HUD.MissionTime.StopTimerSound();
			World.PlayerController.DetonateBomb();
			_bombState = BombState.DetonatingBomb;
			// Returning skips the plant button, the result check and the warning updates for this
			// frame.
			return;
		}

		if (World.PlayerController.CurrentPlayerPoint.Front == _detonatePoint.Front 
			&& _bombState == BombState.GoToCover)
		{
			OnReachLastFront();
		}

		var isFullScreenView = !World.PlayerController.InFirstPersonView;
		var isMonitoringState = BombState.CanPlantBomb == _bombState;
		var isReloading = World.PlayerController.Reloading;
		// The button shows only outside first-person view, in the CanPlantBomb state, and while
		// not reloading.
		World.HUD.SetPlantBombButtonVisible(isFullScreenView && isMonitoringState && !isReloading);

		if (BombState.GoToCover == _bombState)
		{
			// If the explosion cut scene started by OnCoverTimerEnded is nearly over, the result
			// is set to COVER_TIME_UP.
			SetObjectiveResultIfCutSceneNearFinish(PlayerModel.CutSceneType.PlayerWasExploded, ObjectiveResult.COVER_TIME_UP);
		}

		UpdateWarningMessages();
	}

	void OnReachPlantFront()
	{
		if (_plantFrontMessage.WasShown())
			return;

		_plantFrontMessage.Show();
		if (_tag != null)
			_tag.SetPulse(true);
	}

	void OnReachLastFront()
	{
		if (_lastFrontMessage.WasShown())
			return;

		_lastFrontMessage.Show();
		if (_tag != null)
			_tag.SetPulse(true);
	}

	void UpdateWarningMessages()
	{
		// The mission timer runs until planting; StartBombCoverTimer turns it off, and from then
		// on the countdown follows the cover timer.
		if (IsMissionTimerActive)
		{
			// The +1 lets the countdown begin at 10, because 10.9 floors to 10; below 31 seconds
			// the plain warning is shown instead.
			if (MissionTime < WARNING_COUNTDOWN_TIME + 1)
				ShowCountdownMessage(MissionTime);
			else if (MissionTime < WARNING_MESSAGE_TIME + 1)
				_warningTimeMessage.Show();
		}
		else
		{
			if (_coverTimer != null && _coverTimer.RemainTime < WARNING_COUNTDOWN_TIME + 1)
				ShowCountdownMessage(_coverTimer.RemainTime);
		}
	}

	void ShowCountdownMessage(float floatTime)
	{
		// No countdown is shown once the player stands on the cover point.
		if (World.PlayerController.CurrentPlayerPoint == _detonatePoint) return;

		int time = Mathf.FloorToInt(floatTime);
		if (time == _cashedWarningTime) return;

		_cashedWarningTime = time;

		World.HUD.ClearInGameMessageQueue();
		World.HUD.SetInGameMessageTimeLimited(false);
		// Negative values are still cached and still clear the queue, but no number is displayed
		// for them.
		if (time >= 0)
			World.HUD.ShowInGameMessage(_cashedWarningTime.ToString());
	}

    public override void OnPlayerCutSceneCompleted(PlayerModel.CutSceneType type)
    {
		if (BombState.PlantingBomb == _bombState)
		{
			// Restores time-limited messages, which the countdown switches off.
			World.HUD.SetInGameMessageTimeLimited(true);
			_plantedMessage.Show();
			// Moves from planting to escaping: the tag is moved to the cover point and the cover
			// timer starts, which also hides the mission timer.
			_bombState = BombState.GoToCover;
			SetTagToCoverPoint();
			StartBombCoverTimer();    
			return;
		}

		if (BombState.DetonatingBomb == _bombState)
		{
			// The detonate cut scene is over, so the screen fades and the explosion is spawned;
			// ShowTarget switches to ShowExplosion, and the next completed cut scene gives the
			// win.
			World.HUD.Fader.FadeOut();
			ShowTarget();
			return;
		}

		if (BombState.ShowExplosion == _bombState)
		{
			SetObjectiveResultWithDelay(ObjectiveResult.WIN);
			return;
		}
    
        base.OnPlayerCutSceneCompleted(type);
    }

	public override bool NeedToShowIntro()
	{
		return true;
	}

	public override Vector3 GetCameraIntroPosition()
	{
		return _bombPoint.transform.position;
	}

	public void OnPlantBombButtonPressed()
	{
		if (!World.PlayerController.CanPlantBomb())
			return;

		// Clearing the reminder and entering PlantingBomb lets OnPlayerCutSceneCompleted recognise
		// the end of the plant cut scene.
		_reminderMessage = null;
		_bombState = BombState.PlantingBomb;
		World.PlayerController.PlantBomb();
		World.HUD.MissionTime.StopTimerSound();
	}

	void SetTagToBombPoint()
	{
		_tag = World.HUD.MissionObjects.Add(_bombPoint.transform);
	}

	void SetTagToCoverPoint()
	{
		World.HUD.MissionObjects.Remove(_bombPoint.transform);
		_tag = World.HUD.MissionObjects.Add(_detonatePoint.transform);
		World.PlayerController.PointTagsController.SetMaxFrontToShow(_detonatePoint.Front);
	}

	void RemoveAllTags()
	{
		World.HUD.MissionObjects.Remove(_bombPoint.transform);
		World.HUD.MissionObjects.Remove(_detonatePoint.transform);
	}

	void UpdateObjectiveSound()
	{
		// The beacon loop plays once the player is 0 to 2 fronts before the bomb point (for
		// example, bomb front 5 and player front 3 give 2). It is stopped once when a mission
		// result is set or when planting begins.
		if ((BombState.None == _bombState) || (BombState.CanPlantBomb == _bombState))
		{
			if (!Singleton.Objective.WasMissionResultSetted)
			{
				if (!_wasObjectiveSoundPlayed)
				{
					int dist = _bombPoint.Front - World.PlayerController.CurrentPlayerPoint.Front;
					if (dist >= 0 && dist <= 2)
					{
						_nearObjectiveSound = Zenmetor.AssetBundles.AssetBundles.Load("Assets/Sounds/Objective/primary_objective_beacon_loop.wav") as AudioClip;
						if (null != _nearObjectiveSound)
						{
							Singleton.Sound.Play(_nearObjectiveSound, true);
						}
						_wasObjectiveSoundPlayed = true;
					}
				}
			}
			else
			{
				if (!_wasObjectiveSoundStopped)
				{
					if (_nearObjectiveSound != null)
					{
						Singleton.Sound.Stop(_nearObjectiveSound);
					}
					_wasObjectiveSoundStopped = true;
				}
			}
		}
		else
		{
			if (!_wasObjectiveSoundStopped)
			{
				if (_nearObjectiveSound != null)
				{
					Singleton.Sound.Stop(_nearObjectiveSound);
				}
				_wasObjectiveSoundStopped = true;
			}
		}
	}

	void ShowTarget()
	{
		RemoveAllTags();

		// Loads the bomb point's explosion scene and drives it with that point's target object,
		// position, timing and replace flag; player input stays locked afterwards.
		GameObject explosionChain = Utils.LoadAndInstantiateFromAssetBundles(_bombPoint.ExplosionScenePath);
		BombExplosionComponent component = explosionChain.AddComponent<BombExplosionComponent>();
		component.Init(_bombPoint.DestroyingSceneObject, _bombPoint.ExplosionPosition, _bombPoint.ExplosionTime, _bombPoint.ReplaceTargetImmediately);
		World.PlayerInputLocked = true;

		_bombState = BombState.ShowExplosion;
	}

	void StartBombCoverTimer()
	{
		// The cover duration comes from the base class's TimerSpecial.
		float timer = TimerSpecial;
		_coverTimer = new ManualTimer();
		_coverTimer.OnTimerFinished = OnCoverTimerEnded;
		_coverTimer.Start(timer);

		World.HUD.MissionTime.Visible = false;
		World.HUD.SpecialTimer.Show(true);
		// Disabling the mission timer switches UpdateWarningMessages over to the cover timer.
		IsMissionTimerActive = false;
		World.PlayerController.PointTagsController.ShowReacheableTags();
	}

	void OnCoverTimerEnded()
	{
		// Only explodes the player if they are still heading for cover; nulling the timer stops
		// further updates and HUD countdown changes.
		if (_bombState == BombState.GoToCover)
		{
			World.PlayerController.PlayerWasExploded();
			World.HUD.MissionTime.StopTimerSound();
			_coverTimer = null;
		}
	}

	public override string GetWinString()
	{
		return Zenmetor.Localization.Strings.GetString("You placed the bomb and reached a safe distance!");
	}
}
