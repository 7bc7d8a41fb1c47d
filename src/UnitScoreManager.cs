/*
 * Accumulates the endless-mode score. CalculateEndlessScore builds each kill's score from a base
 * value and config multipliers, then adds it to the running total and to a per-frame sum that
 * ApplyMultiKillScore uses and resets. While a killing spree manager exists, a modifier starts at
 * 1, rises by one per scored kill up to a configured maximum, and falls back to 1 when its timer,
 * reset on each kill, runs out in Update. RegsterNewWave tracks waves for the wave multiplier and
 * for the reward summed by GetKilledWavesSC. The special config values are used whenever the
 * active mission is an endless special.
 */
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Contains params for calculating player score
/// </summary>
public class UnitScoreManager
{
    float _totalScore = 0f;
    float _scoreOnLastFrame = 0f;
    int _waveNum = -1;
    float _waveCoef = 1f;
    EndlessSpecial.Reward _currentReward = null;
    float _modifierTimer = 0f;
    List<EnemiesWaves.Wave> _waves = new List<EnemiesWaves.Wave>();

    public int Modifier { get; private set; }

    public float ModifierProgress
    {
        get 
        {
            float modifierTime = Singleton.CommonConfig.BonusScoreModifierTime;
            if (Singleton.MissionManager.ActiveMission.IsEndlessSpecial)
            {
                modifierTime = Singleton.CommonConfig.SpecialBonusScoreModifierTime;
            }
            // This is 0 right after a kill resets the timer and rises to 1 as the timer runs out.
            return 1f - _modifierTimer / modifierTime; 
        }
    }

    public UnitScoreManager()
    {
        Modifier = 1;
    }

    public void Update()
    {
        if (World.KillingSpreeManager == null)
        {
            return;
        }

        // At modifier 1 the timer is left alone; it counts down only while a bonus is active, and
        // it pauses during a melee kill.
        if (Modifier == 1)
        {
            return;
        }

        if (!World.PlayerController.MeleeKillInProgress)
        {
            _modifierTimer -= Time.deltaTime;
            if (_modifierTimer <= 0f)
            {
                _modifierTimer = 0f;
                Modifier = 1;
            }
        }
    }

    public void ApplyMultiKillScore(int deathCountOnLastFrame)
    {
        if (deathCountOnLastFrame > 1
            && Singleton.MissionManager.ActiveMission.IsEndlessSpecial)
        {
            // Adds (multiplier - 1) times this frame's score, so a multi-kill frame pays the full
            // multiplier: 200 points with a multiplier of 1.5 add 100 more.
            _totalScore += _scoreOnLastFrame * (Singleton.CommonConfig.SpecialScoreMultiKillMultiplier - 1f); 
        }
        // The per-frame sum is reset on every call, whether or not a bonus was paid.
        _scoreOnLastFrame = 0f;
    }

    public int GetTotalScore()
    {
        return Mathf.FloorToInt(_totalScore);
    }
    public int GetKilledWavesSC()
    {
        int reward = 0;
        foreach(EnemiesWaves.Wave wave in _waves)
        {
            // A wave with no groups counts as killed.
            bool waveKilled = true;
            foreach(EnemiesWaves.WaveGroup waveGroup in wave.WaveGroups)
            {
                waveKilled &= waveGroup.IsWaveGroupTotallyKilled();
            }
            if(waveKilled)
            {
                reward += wave.SCReward;
            }
        }
        return reward;
    }
    public void RegsterNewWave(EnemiesWaves.Wave wave)
    {
        // _waveNum starts at -1, so the first wave has coefficient 1 and wave n gets
        // multiplier^(n-1); with 1.1, the third wave scores 1.21 times the base.
        _waveNum++;
        _waves.Add(wave);
        _waveCoef = 1;
        for (int i = 0; i < _waveNum; i++)
        {
            if (Singleton.MissionManager.ActiveMission.IsEndlessSpecial)
            {
                _waveCoef *= Singleton.CommonConfig.SpecialScoreWaveMultiplier;
            }
            else
            {
                _waveCoef *= Singleton.CommonConfig.ScoreWaveMultiplier;
            }
        }
    }

    float CalculateEndlessScore(Unit unit, bool isThrowingKnife, bool isHeadshot)
    {
        // Scores only neutralized units, or any unit while the bullet camera is active, and only
        // when the objective is endless.
        if (!unit.IsNeutralized() && !World.IsBulletCameraActive())
        {
            return 0;
        }

        if (Singleton.Objective == null || Singleton.Objective.Type != ObjectiveType.EndLess)
        {
            return 0f;
        }

        float score = unit.GetProp().EndlessKillScore;
        if (Singleton.MissionManager.ActiveMission.IsEndlessSpecial)
        {
            score = Random.Range(unit.GetProp().EndlessSpecialKillScoreMin, unit.GetProp().EndlessSpecialKillScoreMax);
        }

        if (isThrowingKnife)
        {
            if (Singleton.MissionManager.ActiveMission.IsEndlessSpecial)
            {
                score *= Singleton.CommonConfig.SpecialScoreThrowKnifeKill;
            }
            else
            {
                score *= Singleton.CommonConfig.ScoreThrowKnifeKill;
            }
        }

        if (Singleton.Player.IsReactixMode)
        {
            if (Singleton.MissionManager.ActiveMission.IsEndlessSpecial)
            {
                score *= Singleton.CommonConfig.SpecialScoreReactixKill;
            }
            else
            {
                score *= Singleton.CommonConfig.ScoreReactixKill;
            }
        }

        if (unit.IsStunned)
        {
            if (Singleton.MissionManager.ActiveMission.IsEndlessSpecial)
            {
                score *= Singleton.CommonConfig.SpecialScoreFlashbangKill;
            }
            else
            {
                score *= Singleton.CommonConfig.ScoreFlashbangKill;
            }
        }

        if (isHeadshot)
        {
            if (Singleton.MissionManager.ActiveMission.IsEndlessSpecial)
            {
                score *= Singleton.CommonConfig.SpecialScoreHeadshotKill;
            }
            else
            {
                score *= Singleton.CommonConfig.ScoreHeadshotKill;
            }
        }

        if (World.PeaceTime)
        {
            if (Singleton.MissionManager.ActiveMission.IsEndlessSpecial)
            {
                score *= Singleton.CommonConfig.SpecialScoreStealthKill;
            }
            else
            {
                score *= Singleton.CommonConfig.ScoreStealthKill;
            }
        }

        // The multipliers compound: a base of 100 with headshot 2, wave coefficient 1.21, spree 1
        // and modifier 3 gives 726.
        score *= _waveCoef;

        if (World.KillingSpreeManager != null)
        {
            score *= World.KillingSpreeManager.GetScoreMultiplier();
            // The kill uses the modifier earned by earlier kills; the increment below takes effect
            // from the next kill.
            score *= Modifier;

            float maxModifier = Singleton.CommonConfig.BonusScoreModifierMax;
            if (Singleton.MissionManager.ActiveMission.IsEndlessSpecial)
            {
                maxModifier = Singleton.CommonConfig.SpecialBonusScoreModifierMax;
            }

            float modifierTime = Singleton.CommonConfig.BonusScoreModifierTime;
            if (Singleton.MissionManager.ActiveMission.IsEndlessSpecial)
            {
                modifierTime = Singleton.CommonConfig.SpecialBonusScoreModifierTime;
            }

            if (Modifier < maxModifier)
            {
                Modifier++;

                // The stat is registered only on the kill that reaches the maximum.
                if (Modifier == maxModifier)
                {
                    Singleton.Stats.RegisterMaxScoreModifier();
                }
            }

            // Each scored kill restarts the full modifier timer.
            _modifierTimer = modifierTime;
        }

        score = Mathf.Round(score);

        float killScore = score;
        _totalScore += killScore;
        _scoreOnLastFrame += killScore;

        return score;
    }

    public void ShowEndlessScore(Unit unit, bool isThrowingKnife, bool isHeadshot)
    {
        float score = CalculateEndlessScore(unit, isThrowingKnife, isHeadshot);
        // A score of zero, which includes every rejected kill, shows no tag.
        if (score > 0)
        {
            World.HUD.UnitTags.AddFreeTagLabel(unit, Utils.SplitWithCommas(Mathf.FloorToInt(score)));
            if (Singleton.MissionManager.ActiveMission.IsEndlessSpecial)
            {
                UpdateEndlessSpecialRewardInfo();
            }
        }
    }

    void UpdateEndlessSpecialRewardInfo()
    {
        EndlessSpecial.Reward reward = null;
        // Picks the highest-threshold reward not yet obtained whose score the total has reached.
        // With thresholds 1000, 5000 and 10000 and a total of 6000, it picks 5000, shown as step 2
        // and not the last.
        foreach (EndlessSpecial.Reward current in Singleton.MissionManager.EndLessManager.SpecialEvent.StepsRewards)
        {
            if (current.Obtained)
            {
                continue;
            }
            if (current.Score > _totalScore)
            {
                continue;
            }
            if (reward == null || reward.Score < current.Score)
            {
                reward = current;
            }
        }
        if (reward == null)
        {
            return;
        }
        // The popup appears only when the picked reward changes.
        if (reward == _currentReward)
        {
            return;
        }

        _currentReward = reward;
        InventoryShopItem item = reward.FindItem();

        int stepNumber = Singleton.MissionManager.EndLessManager.SpecialEvent.StepsRewards.IndexOf(reward) + 1;
        bool lastStep = Singleton.MissionManager.EndLessManager.SpecialEvent.StepsRewards.Count == stepNumber;
        EndlessSpecialPrizePopup.Create(item, stepNumber, lastStep);
    }
}
