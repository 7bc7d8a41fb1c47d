/*
 * Runs an escape mission in which the player must reach an extraction point while enemy hit points
 * grow with each spawned wave. On world load it resolves the escape point by name or picks a
 * random final objective point, shifts the unit front and alerts all enemies. Each update tags
 * that point on the HUD the first time and shows the last-front message when the player's front
 * matches the point's. It sets a delayed win once the player's final point is the escape point and
 * they stand close to it.
 */
using Zenmetor.Localization;
using UnityEngine;
using System;
using System.Collections.Generic;

class ObjectiveSurvival : Objective
{
    private const float LAST_MESSAGE_LEAVE_TIME = 30.0f;

    private int _waveNum;
    private PlayerPoint _escapePoint;
    private bool _wasFadeOut;
    private HUD_MissionObjects.MissionTag _tag;
    private Objective.ObjectiveSingleMessage _lastFrontMessage;
    /// <summary>
    /// Multiplier applied to unit hit points; it stays 1 until the first wave spawns.
    /// </summary>
    private float _waveHpCoef = 1.0f;

	public ObjectiveSurvival(ObjectiveParameters parameters) : base(parameters)
    {
        _startMessage = Strings.GetString("Get to the Extraction Point - Kill anyone in your way!");
        _reminderMessage = Strings.GetString("Move forward before the timer expires");
        
        _lastFrontMessage.text = Strings.GetString("Get to the Extraction Point!");
	}

    public override void OnWaveSpawned()
    {
        _waveNum++;

        float coef = Singleton.Difficulty.GetWaveCoef(Singleton.MissionManager.ActiveMission.DifficultyValue);
        // Compounds per wave: with a coefficient of 1.1, the third wave gives 1.1^3 ≈ 1.331.
        _waveHpCoef = (float)Math.Pow(coef, _waveNum);
    }

    bool _isFirstUpdate = true;
    public override void OnWorldLoaded()
    {
        if (_parameters.EscapePoint != string.Empty)
        {
            _escapePoint = World.PlayerPointsController.GetPointWithName(_parameters.EscapePoint);
        }

        // A missing name, or a name with no matching point, falls back to a random final point;
        // with no final points, the escape point stays null.
        if (_escapePoint == null)
        {
            List<PlayerPoint> points = World.PlayerPointsController.GetFinalObjectivePoints();
            if (points.Count > 0)
            {
                _escapePoint = points[UnityEngine.Random.Range(0, points.Count)];
            }
        }

        World.UnitScheduler.ShiftFrontOffset();

        World.Instance.AlertAllEnemies();
    }

    public override void DisableFinalPoint()
    {
        World.PlayerPointsController.DisableGhostFinalPoint();
        World.PlayerPointsController.DisableCoverPoint();
    }

	public override void UpdateImpl()
    {
        if (_isFirstUpdate)
        {
            // The HUD tag is created once and kept so OnReachLastFront can make it pulse.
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
    }

	public override float GetUnitHitPointCoef()
    {
        return _waveHpCoef;
    }

    public override PlayerPoint GetTargetPoint()
    {
        return _escapePoint;
    }

    public override bool NeedToShowIntro()
    {
        return true;
    }

    public override Vector3 GetCameraIntroPosition()
    {
        return _escapePoint.transform.position;
    }

    public override int GetUnitCountToSpawnNewWave()
    {
        return 0;
    }

	private void OnReachLastFront()
    {
        // Under 31 seconds of mission time, the last-front message is re-shown as not time-limited
        // on every update and the reminder is dropped, even after the one-time show below.
        if (MissionTime < 31f)
        {
            World.HUD.SetInGameMessageTimeLimited(false);
            World.HUD.ShowInGameMessage(_lastFrontMessage.text);
            _reminderMessage = null;
        }

        if (_lastFrontMessage.WasShown())
        {
            return;
        }

        _lastFrontMessage.Show();
        _reminderMessage = null;
        if (_tag != null)
        {
            _tag.SetPulse(true);
        }
    }

	private void FadeBeforeExit()
    {
        // The flag stops the win from being set again on later updates.
        if (_wasFadeOut)
        {
            return;
        }

        float distantion = (World.PlayerController.MyTransform.position - _escapePoint.transform.position).magnitude;
        if (distantion > 9.2f)
        {
            return;
        }
                
        SetObjectiveResultWithDelay(ObjectiveResult.WIN);
        
        _wasFadeOut = true;
    }

    public override string GetWinString()
    {
        return Strings.GetString("You reached the Extraction Point and escaped!");
    }
}
