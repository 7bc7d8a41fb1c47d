/*
 * Runs a silent assassination: a difficulty-based number of random enemies are marked as targets
 * and renamed, and killing all of them wins. Targets are chosen on the first working update and
 * again whenever the spawn queue is empty, until enough are marked. When peace time ends, the
 * screen fades for two seconds, after which the player's mission time is treated as over. A
 * timer-expired cut scene that is near its finish sets the detected result.
 */
using Zenmetor.Localization;
using System.Collections.Generic;
using UnityEngine;

public sealed class ObjectiveTerrorize : Objective
{
    private const float TIME_BEFORE_FADE = 2f;
    private List<Unit> _targets = new List<Unit>();
    private bool _allTargetsWasMarked;
    private ManualTimer _fadeTimer;

    public ObjectiveTerrorize(ObjectiveParameters parameters) : base(parameters)
    {
        _startMessage = Strings.GetString("Kill All Marked Enemies Using Silencers - You Must Remain Undetected!");
    }

    public override void UpdateImpl()
    {
        if(_fadeTimer != null)
        {
            // The fade timer advances only here, so its callback fires from within this update.
            _fadeTimer.Update(Time.deltaTime);
        }

        if(false == _allTargetsWasMarked)
        {
            if(World.EnemiesManager.IsSpawnQueueEmpty())
            {
                TryToChooseTarget();
            }
        }
        if (AreAllTargersDied())
        {
            SetObjectiveResultWithDelay(ObjectiveResult.WIN);
        }
        SetObjectiveResultIfCutSceneNearFinish(PlayerModel.CutSceneType.TimerExpired, ObjectiveResult.PLAYER_DETECTED);
    }

    public override void OnFirstWorkingUpdate()
    {
        TryToChooseTarget();
    }
    
    public void TryToChooseTarget()
    {
        // Only the shortfall is picked, so targets already chosen are kept across calls.
        int needMoreTargets = GetTargetCount() - _targets.Count;
        List<Unit> possibleTargets = new List<Unit>();
        LangUtils.AddCollection(possibleTargets, World.EnemiesManager.Units);

        while(needMoreTargets > 0 && possibleTargets.Count > 0)
        {
            Unit target = possibleTargets[Random.Range(0, possibleTargets.Count)];

            // Enemies already flagged as targets are skipped and dropped from the candidate pool.
            if (target.IsTarget)
            {
                possibleTargets.Remove(target);
                continue;
            }

            _targets.Add(target);
            possibleTargets.Remove(target);
            needMoreTargets--;
        }

        // On each call, every chosen target is marked and given a random target name from the
        // active location, not just the new ones.
        foreach(Unit unit in _targets)
        {
            unit.MarkAsTarget();
            string targetName = Singleton.MissionManager.GetActiveMissionLocationInfo().GetRandomTarget().FullName;
            unit.GetRole().ScreenName = targetName;
        }

        // With too few enemies, the flag stays false and choosing retries on later updates while
        // the spawn queue is empty.
        if(_targets.Count == GetTargetCount())
        {
            _allTargetsWasMarked = true;
        }
    }

    public override Vector3 GetCameraIntroPosition()
    {
        return _targets[UnityEngine.Random.Range(0,_targets.Count)].transform.position;
    }

    private int GetTargetCount()
    {
        // Easy gives 2, Veteran 3, Expert 4, and any other difficulty 1.
        switch(Singleton.MissionManager.ActiveMission.DifficultyValue)
        {
            case Difficulty.Type.Easy:
                return 2;
            
            case Difficulty.Type.Veteran:
                return 3;

            case Difficulty.Type.Expert:
                return 4;
        }

        return 1;
    }

    private bool AreAllTargersDied()
    {
        foreach(Unit unit in _targets)
        {
            // A destroyed unit reference, or one being neutralized, already counts as dead.
            if ((null != unit) && (false == unit.IsNeutralized()) && (false == unit.IsDuringNeutralization))
            {
                return false;
            }
        }
        return true;
    }
    
    public override bool IsTimeToStartBulletCamera(Unit deadEnemy)
    {
        foreach(Unit unit in _targets)
        {
            // True when the dying enemy is the only target still alive, so the bullet camera plays
            // on the final target kill.
            if ((null != unit) && (false == unit.IsNeutralized()) && (false == unit.IsDuringNeutralization) && (unit != deadEnemy))
            {
                return false;
            }
        }
        return true;
    }

    public override void OnPeaceTimeEnded()
    {
        base.OnPeaceTimeEnded();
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
        World.PlayerController.OnMissionTimeIsOver();
    }

    public override string GetWinString()
    {
        return Strings.GetString("You killed the marked targets without detection!");
    }
    
    public override void OnAllUnitKilledSilent()
    {
        SetObjectiveResultWithDelay(ObjectiveResult.WIN);
    }
}
