/*
 * Runs a stealth mission in which the player must reach an escape point before the timer runs out.
 * UpdateImpl adds the escape point's tag on the first frame and shows the extraction message on
 * that point's front. It declares a win once the player's final point is the escape point and they
 * are within 9.2 units of it. When peace time ends, tags are hidden, the screen fades over two
 * seconds and the mission-time-over path is triggered. The timer-expired cut scene maps to
 * PLAYER_DETECTED.
 */
using UnityEngine;
using System.Collections.Generic;

class ObjectiveGhost : Objective
{
    /// <summary>
    /// Length of both the fade and the delay before OnAlertedDelayFinished runs.
    /// </summary>
    const float TIME_BEFORE_FADE = 2.0f;
	/// <summary>
	/// Under 31 seconds left on the last front, the extraction message is pushed every frame
	/// without a time limit.
	/// </summary>
	const float LAST_MESSAGE_LEAVE_TIME = 30.0f;

    PlayerPoint _escapePoint;
    bool _wasFadeOut;
    HUD_MissionObjects.MissionTag _tag;
	ObjectiveSingleMessage _lastFrontMessage;

    ManualTimer _fadeTimer;
    bool _isFirstUpdate = true;

    public ObjectiveGhost(ObjectiveParameters parameters)
        : base(parameters)
    {
		_startMessage = Zenmetor.Localization.Strings.GetString("Kill enemies using silencers, throwing knives, and Melee attacks!");
		_reminderMessage = Zenmetor.Localization.Strings.GetString("Move forward before the timer expires!");
		_lastFrontMessage.text = Zenmetor.Localization.Strings.GetString("Get to the Extraction Point!");
    }

    public override PlayerPoint GetTargetPoint()
    {
        return _escapePoint;
    }

    public override void OnWorldLoaded()
    {
        if (_parameters.EscapePoint != string.Empty)
        {
            _escapePoint = World.PlayerPointsController.GetPointWithName(_parameters.EscapePoint);
        }

        if (_escapePoint == null)
        {
            List<PlayerPoint> points = World.PlayerPointsController.GetFinalGhostObjectivePoints();
            if (points.Count > 0)
                _escapePoint = points[Random.Range(0, points.Count)];
        }
    }

	public override void DisableFinalPoint()
	{
		World.PlayerPointsController.DisableFinalPoint();
		World.PlayerPointsController.DisableCoverPoint();
	}

    public override void UpdateImpl()
    {
        // The fade timer exists only after peace time has ended.
        if (_fadeTimer != null)
            _fadeTimer.Update(Time.deltaTime);

        if (_isFirstUpdate)
        {
            _tag = World.HUD.MissionObjects.Add(_escapePoint.transform);
            _isFirstUpdate = false;
        }

        if (World.PlayerController.CurrentPlayerPoint.Front == _escapePoint.Front)
        {
            OnReachLastFront();
        }

        if (World.PlayerController.FinalPoint == _escapePoint)
        {
            FadeBeforeExit();
        }

        SetObjectiveResultIfCutSceneNearFinish(PlayerModel.CutSceneType.TimerExpired, ObjectiveResult.PLAYER_DETECTED);
    }

    public override bool NeedToShowIntro()
    {
        return true;
    }

    public override Vector3 GetCameraIntroPosition()
    {
        return _escapePoint.transform.position;
    }

    void OnReachLastFront()
    {
		if (MissionTime < LAST_MESSAGE_LEAVE_TIME + 1)
		{
			World.HUD.SetInGameMessageTimeLimited(false);
			World.HUD.ShowInGameMessage(_lastFrontMessage.text);
			_reminderMessage = null;
		}

		// The first-time message and the tag pulse happen once, whatever the remaining time.
		if (_lastFrontMessage.WasShown())
			return;

        _lastFrontMessage.Show();
		_reminderMessage = null;

        if (_tag != null)
            _tag.SetPulse(true);
    }

    void FadeBeforeExit()
    {
		// Guards against setting the win result more than once.
		if (_wasFadeOut)
			return;

        float dist = (World.PlayerController.MyTransform.position - _escapePoint.transform.position).magnitude;
        // Beyond 9.2 world units from the escape point, the player has not yet arrived.
        if (dist > 9.2f)
            return;

        SetObjectiveResultWithDelay(ObjectiveResult.WIN);
		_wasFadeOut = true;
    }

    public override void OnPeaceTimeEnded()
    {
        base.OnPeaceTimeEnded();
        // Requests a dummy unit spawn, and hides the point tags, before the fade begins.
        World.EnemiesManager.NeedToSpawnDummyUnit = true;
        World.PlayerController.PointTagsController.HideAllTags();

        _fadeTimer = new ManualTimer();
        _fadeTimer.OnTimerFinished = OnAlertedDelayFinished;
        _fadeTimer.Start(TIME_BEFORE_FADE);

        World.HUD.Fader.FadeIn(TIME_BEFORE_FADE);
    }

    public void OnAlertedDelayFinished()
    {
        World.HUD.Fader.FadeOut();
        // After the fade delay, the screen is cleared and the player controller runs its
        // mission-time-over handling.
        World.PlayerController.OnMissionTimeIsOver();
    }

    public override string GetWinString()
    {
        return Zenmetor.Localization.Strings.GetString("You reached the Extraction Point without detection!");
    }
}
