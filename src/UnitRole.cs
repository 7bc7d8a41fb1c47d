/*
 * Tracks one unit's gameplay hit points and vision range. Init must run first: it scales the
 * prop's HP by the objective's coefficient, records that value as the maximum, and computes the
 * cone range from mission difficulty and player level. ReceiveDamage subtracts damage and then
 * kills the unit, hands it to the bullet camera, or plays a hit sound and notifies its mind.
 */
using UnityEngine;

// класс, контролирующий состояние юнита со стороны геймлогики: треубется ли юнита анимировать, нанесен ли дамаг юниту, жив ли
public class UnitRole
{
    private string _screenName = "John Doe";

    private Unit _unit;
    private float _hp;
    private float _hpMax;
    float _visualConeRange;

    public UnitRole(){}

    public string ScreenName
    {
        get { return _screenName; }
        set { _screenName = value; }
    }

    public void Init(Unit host)
    {
        _unit = host;
        if (!_unit) return;

        float hpBonus = 1.0f;
        if (Singleton.Objective != null)
            hpBonus = Singleton.Objective.GetUnitHitPointCoef();

        // With prop HP 100 and a coefficient of 1.5, both current and maximum HP become 150.
        // Without an objective the coefficient stays 1.
        _hp = _unit.GetProp().HP * hpBonus;
        _hpMax = _hp;

        InitVisualConeRange();
    }

    /// <summary>
    /// Continuing that example, after 60 damage this returns 90 / 150 = 0.6. It reaches 0 on death
    /// because ReceiveDamage clamps HP there.
    /// </summary>
    public float GetRelativeHP() { return _hp / _hpMax; }
    public float GetVisualConeRange() { return _visualConeRange; }

    public void ReceiveDamage(HitParams hitParams, float damage)
    {
        if (!_unit)
            return;

        _hp -= damage;
        if (_hp <= 0.0f)
        {
            _hp = 0.0f;
            // A lethal default-type hit may be routed to the bullet camera instead, and in that
            // branch Die is not called here.
            if (hitParams.HitType == HitParams.Type.Default && Singleton.ObjectiveManager.Objective.IsTimeToStartBulletCamera(_unit))
            {
                World.StartBulletCamera(_unit, hitParams);
            }
            else
            {
                _unit.Die(hitParams);
                if (Singleton.Objective.Type != ObjectiveType.EndLess)
                    World.HUD.UnitTags.AddFreeTag(_unit, HUD_UnitTags.TagType.XpForKill);
            }
        }
        else
        {
            _unit.GetSound().Play((_unit.GetSound()).GetHitAudioChannel(hitParams));
            _unit.GetMind().OnReceiveDamage(hitParams);
        }
    }

    private void InitVisualConeRange()
    {
        Difficulty.Type type = Difficulty.Type.Easy;
        if(Singleton.MissionManager.ActiveMission != null)
            type = Singleton.MissionManager.ActiveMission.DifficultyValue;

        float baseVisualConeRange = Singleton.Difficulty.GetBaseVisualConeRange(type);

        float visualConeCoef = Singleton.Progress.GetVisualConeCoef(Singleton.Player.Level);

        // Base range for the difficulty, which is Easy when no mission is active, times a
        // player-level coefficient: base 20 with coefficient 1.2 gives 24.
        _visualConeRange = baseVisualConeRange * visualConeCoef;
    }
}
