/*
 * Runs a defuse mission in which the player must reach a single defuse point and press the defuse
 * button before the mission timer runs out. UpdateImpl adds the point's tag on the first frame and
 * tracks whether the player stands on the point or only on its front. It also shows the defuse
 * button and messages, and turns the explosion or defuse cut scenes into the mission result.
 * OnDefuseButtonPressed starts defusing, and OnMissionTimeIsOver blows the player up instead.
 */
using UnityEngine;
using System.Collections.Generic;

class ObjectiveDefuse : Objective
{
	const float WARNING_MESSAGE_TIME = 30.0f;
	const float WARNING_COUNTDOWN_TIME = 10.0f;

	PlayerPoint _defusePoint;
	/// <summary>
	/// Set once defusing starts; it hides the defuse button and stops the beacon sound.
	/// </summary>
	bool _wasObjectiveDefused;
	bool _wasObjectiveSoundPlayed = false;
	AudioClip _nearObjectiveSound;
	HUD_MissionObjects.MissionTag _tag;
	int _cashedWarningTime;
	bool _isFirstTagAdded = true;

	ObjectiveSingleMessage _defuseFrontMessage;
	ObjectiveSingleMessage _defuseIconMessage;
	ObjectiveSingleMessage _defusedMessage;
	ObjectiveSingleMessage _warningTimeMessage;

	public ObjectiveDefuse(ObjectiveParameters parameters)
		: base(parameters)
	{
		_reminderMessage = Zenmetor.Localization.Strings.GetString("Get to the bomb before the timer expires");
		_defuseFrontMessage.text = Zenmetor.Localization.Strings.GetString("Move to the Defuse Point!");
		_defuseIconMessage.text = Zenmetor.Localization.Strings.GetString("Tap icon to defuse the bomb!");
		_defusedMessage.text = Zenmetor.Localization.Strings.GetString("You defused the bomb!");
		_warningTimeMessage.text = string.Format(Zenmetor.Localization.Strings.GetString("Bomb explodes in {0} seconds!"), WARNING_MESSAGE_TIME);
	}

	public override PlayerPoint GetTargetPoint()
	{
		return _defusePoint;
	}

	public override void OnWorldLoaded()
	{
		// The defuse point is named by the BombPoint parameter; if it is empty or not found, a
		// random defuse objective point is used.
		if (_parameters.BombPoint != string.Empty)
		{
			_defusePoint = World.PlayerPointsController.GetPointWithName(_parameters.BombPoint);
		}

		if (_defusePoint == null)
		{
			List<PlayerPoint> points = World.PlayerPointsController.GetDefuseObjectivePoints();
			if (points.Count > 0)
				_defusePoint = points[Random.Range(0, points.Count)];
		}
	}

	public override void UpdateImpl()
	{
		UpdateObjectiveSound();
		if (_isFirstTagAdded)
		{
			SetTag();
			_isFirstTagAdded = false;
		}

		var isFullScreenView = !World.PlayerController.InFirstPersonView;
		// True only while the player stands on the defuse point itself.
		var isMonitoringState = (World.PlayerController.CurrentPlayerPoint == _defusePoint);
		var isReloading = World.PlayerController.Reloading;
        World.HUD.SetDefuseButtonVisible(isFullScreenView && isMonitoringState && !_wasObjectiveDefused && !isReloading);

		if (isMonitoringState)
		{
			// Runs on every frame the player is on the point, hiding all point tags and removing
			// the HUD tag.
			OnReachDefusePoint();
		}

		// On the right front but not on the point, the tag pulses and the front message is shown.
		if (World.PlayerController.CurrentPlayerPoint.Front == _defusePoint.Front 
			&& !isMonitoringState)
		{
			OnReachDefuseFront();
		}

        // Both checks run every frame; whichever cut scene is near its end decides the result,
        // with a loss on explosion and a win on defuse.
        SetObjectiveResultIfCutSceneNearFinish(PlayerModel.CutSceneType.PlayerWasExploded, ObjectiveResult.UNABLE_TO_DEFUSE);
        SetObjectiveResultIfCutSceneNearFinish(PlayerModel.CutSceneType.DefuseBomb, ObjectiveResult.WIN);
		UpdateWarningMessages();
	}

	void OnReachDefuseFront()
	{
		if (_tag != null)
			_tag.SetPulse(true);

		_defuseFrontMessage.Show();
	}

	void OnReachDefusePoint()
	{
		World.PlayerController.PointTagsController.HideAllTags();
		RemoveTag();

		_defuseIconMessage.Show();
	}

	void UpdateWarningMessages()
	{
		// The +1 makes the countdown start at 10, because 10.9 floors to 10; between 11 and 31
		// seconds the warning message is shown, for example at 25.4.
		if (MissionTime < WARNING_COUNTDOWN_TIME + 1)
			ShowCountdownMessage(MissionTime);
		else if (MissionTime < WARNING_MESSAGE_TIME + 1)
			_warningTimeMessage.Show();
	}

	void ShowCountdownMessage(float floatTime)
	{
		int time = Mathf.FloorToInt(floatTime);
		// Only a change of whole second updates the HUD; negative seconds clear the queue but
		// display nothing.
		if (time == _cashedWarningTime) return;

		_cashedWarningTime = time;

		World.HUD.ClearInGameMessageQueue();
		World.HUD.SetInGameMessageTimeLimited(false);
		if (time >= 0)
			World.HUD.ShowInGameMessage(_cashedWarningTime.ToString());
	}

	public override void OnMissionTimeIsOver()
	{
		// Restores time-limited messages that the countdown turned off before exploding the
		// player.
		World.HUD.SetInGameMessageTimeLimited(true);
		ShowExplosion();
	}

	public override bool NeedToShowIntro()
	{
		return true;
	}

	public override Vector3 GetCameraIntroPosition()
	{
		return _defusePoint.transform.position;
	}

	public void OnDefuseButtonPressed()
	{
		// The same readiness check as planting gates defusing.
		if (!World.PlayerController.CanPlantBomb())
			return;

		_defusedMessage.Show();
		_reminderMessage = null;
		_wasObjectiveDefused = true;
		World.PlayerController.DefuseBomb();
	}

	void SetTag()
	{
		_tag = World.HUD.MissionObjects.Add(_defusePoint.transform);
	}

	void RemoveTag()
	{
		World.HUD.MissionObjects.Remove(_defusePoint.transform);
	}

	void UpdateObjectiveSound()
	{
		// The beacon starts once the player is 0 to 2 fronts before the defuse point. It stops
		// after defusing or once a result is set, and clearing the clip keeps Stop from being
		// repeated.
		if (!_wasObjectiveSoundPlayed)
		{
			int dist = _defusePoint.Front - World.PlayerController.CurrentPlayerPoint.Front;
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
		else
		{
			if (_wasObjectiveDefused || Singleton.Objective.WasMissionResultSetted)
			{
				if (_nearObjectiveSound != null)
				{
					Singleton.Sound.Stop(_nearObjectiveSound);
				}
				_nearObjectiveSound = null;
			}
		}
	}

	void ShowExplosion()
	{
		RemoveTag();
		World.PlayerController.PlayerWasExploded();
		World.PlayerInputLocked = true;
	}

	public override string GetWinString()
	{
		return Zenmetor.Localization.Strings.GetString("You defused the bomb before it could detonate!");
	}
}
