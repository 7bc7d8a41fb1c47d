/*
 * Runs a unit's per-frame behaviour and answers rule checks asked by other code. UpdateImpl counts
 * updates and tracks full health. While the unit is alive and the game is not paused, it ticks the
 * mind and feeds it sightings of the player and other units, then updates navigation and body. The
 * Can methods decide grenade use, node use, suppression and retreat, mostly by mind type.
 * InitAnimationEvents adds events to clips once per clip, recorded in the unit models cache, and
 * these call the OnAnimationEvent handler in UnitAnimListener.
 */
using System;
using UnityEngine;

public partial class Unit
{
    //----------------------------------------------------
    public void UpdateImpl(float deltaTime)
    {
        _timeLife++;

        // The check stops once the flag is false, so full health has to hold without a break since
        // spawn.
        if (_wasFullHPAtPreviousFrame)
        {
            _wasFullHPAtPreviousFrame = Mathf.Approximately(HealthNormalized(), 1.0f);
        }

        // A dead unit still counts _timeDeath but skips mind, navigation and body updates.
        if (IsNeutralized())
        {
            _timeDeath++;
            return;
        }

        if (!World.IsPaused)
        {
            if (_mind != null)
            {
                _mind.Tick(deltaTime);
                // Heli minds skip the sight checks, which need a human body's vision cone.
                if (_prop.MindType != UnitMindType.Heli)
                {
                    if (DoesSeePlayer())
                    {
                        _mind.OnSeePlayer();
                    }
                    ScanUnits();
                }
            }
        }

        // Navigation and body keep updating while paused; only the mind is frozen.
        if (_navi != null)
            _navi.Update(deltaTime);

        if (_body != null)
            _body.Update(deltaTime);
    }

    //----------------------------------------------------
    void FixedUpdate()
    {
        if (_body != null)
            _body.FixedUpdate();
    }

    //----------------------------------------------------
    public void LateUpdate()
    {
        // Neutralized units return here, so _body, which RemoveImpl may have cleared, is not used
        // after removal.
        if (World.IsPaused)
            return;

        if (IsNeutralized() || _isDuringNeutralization)
            return;

        _body.LateUpdate();
    }

    //----------------------------------------------------
    private bool DoesSeeUnit(Unit unit)
    {
        if (null == unit)
            return false;

        Vector3 unitPos = unit.transform.position;
        float distSqr = (transform.position - unitPos).sqrMagnitude;
        // Compares squared values to avoid a square root. Example: with range 10, a unit at
        // squared distance 101 is rejected before the cone test.
        if (distSqr > _role.GetVisualConeRange() * _role.GetVisualConeRange())
        {
            return false;
        }

        VisionCone vc = GetBodyHuman().VisionCone;
        return vc.PointInVisionCone(unitPos);
    }


    //----------------------------------------------------
    private void ScanUnits()
    {
        if (IsNeutralized() || IsDuringNeutralization)
            return;

        // Every unit checks every other unit, so the work per frame grows with the square of the
        // unit count.
        foreach (Unit u in World.EnemiesManager.Units)
        {
            if (this != u && DoesSeeUnit(u))
            {
                _mind.OnSeeUnit(u);
            }
        }
    }

    //----------------------------------------------------
    public bool DoesSeePlayer(Transform unitHeadTransform)
    {
        // The cheap rejections run first: no detection shape, neutralized, no player controller,
        // stealth, player in cover, sniper mission. Unlike DoesSeeUnit, only the vision cone test
        // decides the result, with no separate range check.
        if (PlayerDetectAbilityShape == EDetectionShape.NONE) return false;


        if (IsNeutralized() || _isDuringNeutralization)
            return false;

        PlayerController pc = World.PlayerController;
        if (null == pc)
            return false;

        if (pc.IsInStealthState())
            return false;

        if (pc.IsInCover())
            return false;

        if (Singleton.MissionManager.ActiveMission.IsSniper())
            return false;

        VisionCone vc = GetBodyHuman().VisionCone;
        if (vc.PointInVisionCone(pc.GetHeadTransform().position))
            return true;

        return false;
    }

    public bool DoesSeePlayer()
    {
        return DoesSeePlayer(_body.HeadTransform);
    }

    //----------------------------------------------------
    public bool CanUseGrenade()
    {
        // уже бросает гранату
        if (!GetBodyHuman().CanPlayThrowGrenadeAnimation() || !World.PlayerController.HasReachablePoints)
            return false;


        // Grenades are allowed only when there is no objective or the objective is EndLess.
        if (Singleton.Objective != null && Singleton.Objective.Type != ObjectiveType.EndLess)
            return false;

        if (_prop.MindType != UnitMindType.Sergeant && _prop.MindType != UnitMindType.Grunt)
            return false;

        // The player must have stayed in cover for at least the configured time, and enough time
        // must have passed since the last grenade thrown by any unit.
        if (World.PlayerController.GetInCoverTimeSec() < Singleton.CommonConfig.InCoverTimerGrenadeSec)
            return false;

        if (World.Instance.GetTimeSinceLastUnitGrenadeThrowing() < Singleton.CommonConfig.ThrowGrenadeDelaySec)
            return false;

        // Example: unit Front 5 and player Front 2 give 3, which is allowed when the configured
        // range is 2 to 4.
        int deltaFront = this.GetNavi().CurrentNode.Front - World.PlayerController.Front;

        if (deltaFront >= Singleton.CommonConfig.ThrowGrenadeDeltaFrontMin
                && deltaFront <= Singleton.CommonConfig.ThrowGrenadeDeltaFrontMax)
            return true;

        return false;
    }

    //----------------------------------------------------
    public bool CanUseNode(NavigationNode node, bool isStrictRule)
    {
        // BonusTarget and fire-only units are decided before the floor check, so floors do not
        // limit them.
        if (GetProp().MindType == UnitMindType.BonusTarget)
        {
            return NavigationNode.NodeCoverType.None != node.CoverType;
        }


        if (_useFireOnly)
        {
            return NavigationNode.NodeCoverType.None == node.CoverType;
        }

        // Every later rule applies only to nodes on the unit's birth floor.
        if (GetNavi().GetBornFloor() != node.Floor) return false;

        if (GetProp().MindType == UnitMindType.Commando)
            return true;

        // Grunt and Special units never use cover nodes.
        if (node.CoverType != NavigationNode.NodeCoverType.None)
        {
            if (GetProp().MindType == UnitMindType.Grunt ||
                GetProp().MindType == UnitMindType.Special)
                return false;
        }

        // A Boss uses only cover nodes.
        if (GetProp().MindType == UnitMindType.Boss)
            return NavigationNode.NodeCoverType.None != node.CoverType;


        // Sergeants and sergeant snipers may use a node without cover only under the loose rule.
        // Any other case that reaches the end is allowed.
        bool isSpinNode = NavigationNode.NodeCoverType.None == node.CoverType &&
            (GetProp().MindType == UnitMindType.Sergeant ||
            UnitMindType.SergeantSniper == GetProp().MindType);

        if (isSpinNode)
        {
            return !isStrictRule;
        }

        return true;
    }

    //----------------------------------------------------
    public bool CanBeSupressed()
    {
        // At most one suppression per unit, and only at half health or below (0.5 passes, 0.51
        // does not). The unit must also have reached its target node, and that node must be a spin
        // node or have linked nodes.
        if (_wasSupressed)
            return false;

        if (_role.GetRelativeHP() > 0.5f)
            return false;

        if (_prop.MindType == UnitMindType.Commando ||
            _prop.MindType == UnitMindType.Special)
            return false;

        if (GetNavi().TargetNode == GetNavi().CurrentNode)
        {
            if (GetNavi().CurrentNode.Spin || GetNavi().CurrentNode.LinkedNodes.Count > 0)
                return true;
        }

        return false;
    }

    //----------------------------------------------------
    public bool CanRetreat()
    {
        if (_prop.MindType == UnitMindType.Special)
            return false;
        return true;
    }

    //----------------------------------------------------
    private void InitAnimationEvents()
    {
        {
            // Events are added to the shared clip asset. The cache key stops a second unit with
            // the same clip from adding a duplicate event.
            AnimationClip clip = GetBodyHuman().GetClip("move_back");
            AnimationEvent eventName = new AnimationEvent();
            eventName.functionName = "OnAnimationEvent";
            eventName.time = 0.1f;
            eventName.intParameter = (int)UnitAnimEvent.MoveBackShot;
            if (!World.UnitModelsCache.IsAnimationEventInCache(clip, "move_back_event"))
            {
                clip.AddEvent(eventName);
                World.UnitModelsCache.CacheAnimationEvent(clip, "move_back_event");
            }
        }


        // Matched by the exact visual name.
        if (_prop.Visual.Name.Equals("VisualCharacterSpecial"))
        {
            SpecialInitForMinigunner();
        }

        if (_prop.Visual.Name.Equals("VisualCharacterSpecial2"))
        {
            SpecialinitForRocketer();
        }

        if (GetBodyHuman().CanPlayThrowGrenadeAnimation())
        {
            {
                AnimationClip clipName = GetBodyHuman().GetClip("grenade_stand");
                if (!World.UnitModelsCache.IsAnimationEventInCache(clipName, "grenade_stand_event"))
                {
                    AnimationEvent eventName = new AnimationEvent();
                    eventName.functionName = "OnAnimationEvent";
                    eventName.time = 2.2f;
                    eventName.intParameter = (int)UnitAnimEvent.ThrowingGrenade;
                    clipName.AddEvent(eventName);
                    World.UnitModelsCache.CacheAnimationEvent(clipName, "grenade_stand_event");
                }
            }
            {
                AnimationClip clipName = GetBodyHuman().GetClip("grenade_sit");
                if (!World.UnitModelsCache.IsAnimationEventInCache(clipName, "grenade_sit_event"))
                {
                    AnimationEvent eventName = new AnimationEvent();
                    eventName.functionName = "OnAnimationEvent";
                    eventName.time = 2.2f;
                    eventName.intParameter = (int)UnitAnimEvent.ThrowingGrenade;
                    clipName.AddEvent(eventName);
                    World.UnitModelsCache.CacheAnimationEvent(clipName, "grenade_sit_event");
                }
            }
        }
    }

    private void SpecialInitForMinigunner()
    {
        AnimationClip clip = GetBodyHuman().GetClip("stand_shot");
        // The clip is recorded in the cache before its events are added.
        if (World.UnitModelsCache.IsAnimationEventInCache(clip, "stand_shot_event"))
            return;
        World.UnitModelsCache.CacheAnimationEvent(clip, "stand_shot_event");
        // Twenty events 0.0666666 s apart starting at 0.1 s; the last one falls at about 1.367 s.
        AnimationEvent[] shotEvents = new AnimationEvent[20];
        for (int i = 0; i < 20; ++i)
        {
            float timeStart = 0.1f + 0.0666666f * i;
            shotEvents[i] = new AnimationEvent();
            shotEvents[i].functionName = "OnAnimationEvent";
            shotEvents[i].time = timeStart;
            shotEvents[i].intParameter = (int)UnitAnimEvent.ShootMuzzle;
            clip.AddEvent(shotEvents[i]);
        }
    }

    private void SpecialinitForRocketer()
    {
        AnimationClip clip = GetBodyHuman().GetClip("walk0");
        if (World.UnitModelsCache.IsAnimationEventInCache(clip, "walk0_event"))
            return;
        World.UnitModelsCache.CacheAnimationEvent(clip, "walk0_event");
        AnimationEvent rocketEvent0 = new AnimationEvent();
        AnimationEvent rocketEvent1 = new AnimationEvent();
        rocketEvent0.functionName = "OnAnimationEvent";
        // Two rocket events per walk0 cycle, at 0.266 s and 0.833 s.
        rocketEvent0.time = 0.266f;
        rocketEvent0.intParameter = (int)UnitAnimEvent.LaunchRocket;

        rocketEvent1.functionName = "OnAnimationEvent";
        rocketEvent1.time = 0.833f;
        rocketEvent1.intParameter = (int)UnitAnimEvent.LaunchRocket;
        clip.AddEvent(rocketEvent0);
        clip.AddEvent(rocketEvent1);
    }

    public void OnKnifeHit(HitParams hitParams)
    {
        _sound.Play(UnitAudioChannel.KnifeHit);
        // Holds whether health was full before the stab. Combined with _isDead after the damage,
        // grenadeKill is true only when one stab killed a unit at full health.
        bool unitWasDieded = Mathf.Approximately(HealthNormalized(), 1.0f);

        // The hit point is moved to half a unit below the head.
        Vector3 tagPos = _body.HeadTransform.position;
        tagPos.y -= 0.5f;
        hitParams.HitInfo.point = tagPos;
        _role.ReceiveDamage(hitParams, hitParams.Damage);


        bool grenadeKill = unitWasDieded && _isDead;

        World.UnitScore.ShowEndlessScore(this, true, false);
        Singleton.Stats.RegisterKnifeKill(this, hitParams, grenadeKill);
    }

    public void ImplementMarkingAsTarget()
    {
        if (_isTarget)
        {
            return;
        }
        _isTarget = true;

        // Plays only on the first mark, because repeat calls return early above.
        AudioClip bossAppearSound = Singleton.Objective.BossAppearSound;
        if (null != bossAppearSound)
        {
            Singleton.Sound.Play(bossAppearSound);
        }
    }

    /// <summary>
    /// RemoveImpl clears _sound after destroying it, so the sound is never destroyed twice.
    /// </summary>
    void OnDestroy()
    {
        if (_sound != null)
        {
            _sound.Destroy();
            _sound = null;
        }
    }
}
