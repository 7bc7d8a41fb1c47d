/*
 * Holds a unit's component objects and status flags, and runs its combat lifecycle from taking
 * hits to leaving the scene. Damage comes in through OnHit (OnBlow scales it first) and is applied
 * by the role. Die then notifies sound, navigation, body, mind, wave group and enemy manager, and
 * removes the unit at once for a melee kill or after the ragdoll time otherwise. Shot sends damage
 * or miss feedback to the player controller, and NearMissImpl draws a bullet trail beside the
 * player's head. RemoveImpl drops the components, after which the getters return null.
 */
using UnityEngine;
using System;

public partial class Unit : MonoBehaviour, IHitTarget, IHitTargetHuman
{
    /// <summary>
    /// The delay before Remove is invoked after a non-melee death, which keeps the ragdoll in the
    /// scene that long.
    /// </summary>
    private const float RAGDOLL_LIFE_TIME = 5.0f; // in seconds

    private UnitProp _prop = null;
    private UnitRole _role = null;
    private UnitBody _body = null;
    private UnitMind _mind = null;
    private UnitNavi _navi = null;
    private UnitSound _sound = null;
    private EnemiesWaves.WaveGroup _group = null;

    /// <summary>
    /// Both are update counters, not seconds. UpdateImpl adds to _timeLife on every update and to
    /// _timeDeath only while the unit is neutralized.
    /// </summary>
    private UInt64 _timeLife = 0;
    private UInt64 _timeDeath = 0;
    private bool _wasBornInStealthWave = false;
    private bool _isDead = false;
    private bool _isDuringNeutralization = false;
    private bool _isHideAfterDeath = false;
    private bool _wasAlerted = false;
    private bool _wasMeleeFailed = false;
    private bool _wasSupressed = false;
    private bool _isInWar = false;
    private bool _didShot = false;
    private bool _isInCover = false;
    private bool _isNearCover = false;
    private bool _isRunAway = false; // trying run away from the player
    private bool _isDoubleSpeed = false;
    private bool _isAttack = false;
    private bool _isSit = false;
    private bool _isReceiveCriticalDamage = false;
    private bool _wasTagged = false;
    private bool _isTarget = false;
    private bool _isPatrol = false;
    private bool _isStunned = false;
    private bool _useFireOnly = false;

    private ScriptSequence _sequence = null;
    /// <summary>
    /// TinyGUID assigns this in Init; it is -1 until then.
    /// </summary>
    private int _guid = -1;
    private int _groupID = -1;
    /// <summary>
    /// UpdateImpl clears this as soon as health is no longer approximately full and never sets it
    /// again. OnHit uses it to spot a kill from full health and to limit the injured sound.
    /// </summary>
    private bool _wasFullHPAtPreviousFrame = true;

    public enum EDetectionShape
    {
        // Ничего не знаем
        NONE,
        //  Видит впереди себя за сектор
        SECTOR,
        // Видит вокруг себя в круге
        CIRCLE,
        // Видит в половинном круге и плюс за спину в течении 5-6 метров.
        SEMICIRCLE
    }

    /// <summary>
    /// With NONE, DoesSeePlayer returns false before any other check.
    /// </summary>
    private EDetectionShape _playerDetectAbilityShape = EDetectionShape.SECTOR;

    public ulong GetTimeLife() { return _timeLife; }
    public ulong GetTimeDeath() { return _timeDeath; }
    public int GetGUID() { return _guid; }
    public int GroupID
    {
        get { return _groupID; }
        set { _groupID = value; }
    }

    public EDetectionShape PlayerDetectAbilityShape
    {
        get { return _playerDetectAbilityShape; }
        set { _playerDetectAbilityShape = value; }
    }

    public bool WasBornInStealthWave { get { return _wasBornInStealthWave; } }
    public bool IsDuringNeutralization { get { return _isDuringNeutralization; } }
    public bool IsHideAfterDeath { get { return _isHideAfterDeath; } }
    public bool WasAlerted { get { return _wasAlerted; } }
    public bool WasMeleeFailed { get { return _wasMeleeFailed; } }
    public bool IsInWar { get { return _isInWar; } }
    public bool DidShot { get { return _didShot; } }
    public bool IsRunAway { get { return _isRunAway; } }
    public bool IsTarget { get { return _isTarget; } }
    public bool IsPatrolling { get { return !IsInWar && _isPatrol; } }

    public bool IsStunned
    {
        get { return _isStunned; }
        set { _isStunned = value; }
    }

    public bool UseFireOnly
    {
        get { return _useFireOnly; }
        set { _useFireOnly = value; }
    }

    public bool IsInCover // during wait
    {
        get { return _isInCover; }
        set { _isInCover = value; }
    }
    public bool IsNearCover // when run back too
    {
        get { return _isNearCover; }
        set { _isNearCover = value; }
    }
    public bool IsDoubleSpeed
    {
        get { return _isDoubleSpeed; }
        set { _isDoubleSpeed = value; }
    }
    public bool IsAttack
    {
        get { return _isAttack; }
        set { _isAttack = value; }
    }
    public bool IsSit
    {
        get { return _isSit; }
        set { _isSit = value; }
    }

    /// <summary>
    /// Needs _navi and both of its nodes to be set. Example: current Front 2 and target Front 3
    /// gives true while the unit is at war.
    /// </summary>
    public bool IsRunBack { get { return IsInWar && _navi.CurrentNode.Front < _navi.TargetNode.Front; } }

    /// <summary>
    /// Without a sequence the unit is never brave.
    /// </summary>
    public bool Brave { get { return _sequence != null && _sequence.Brave; } }

    /// <summary>
    /// Neutralized means dead; _isDuringNeutralization is a separate flag and is not checked here.
    /// </summary>
    public bool IsNeutralized()
    {
        return _isDead;
    }

    public void MarkInWar()
    {
        _isInWar = true;
    }

    public void MarkAsDidShot()
    {
        _didShot = true;
    }

    public void MarkAsRunAway()
    {
        _isRunAway = true;
    }

    public void MarkDuringNeutralization()
    {
        _isDuringNeutralization = true;
    }

    public void MarkAsAlerted()
    {
        _wasAlerted = true;
    }

    public void MarkAsMeleeFailed()
    {
        _wasMeleeFailed = true;
    }

    public void MarkAsSupressed()
    {
        _wasSupressed = true;
    }

    /// <summary>
    /// ImplementMarkingAsTarget ignores repeat calls, but MarkAsNonTarget clears the flag, so
    /// marking the unit again later plays the boss sound again.
    /// </summary>
    public void MarkAsTarget()
    {
        ImplementMarkingAsTarget();
    }

    public void MarkAsNonTarget()
    {
        _isTarget = false;
    }

    public void MarkAsPatrol()
    {
        _isPatrol = true;
    }

    public void OnTagged()
    {
        // The symbol is added at most once per unit. While the HUD is not fully visible nothing is
        // recorded, so a later call can still add it.
        if (!_wasTagged && World.HUD.IsTotallyVisible())
        {
            World.HUD.UnitTags.AddUnitSymbol(this);
            _wasTagged = true;
        }
    }

    //----------------------------------------------------
    public void OnBlow(HitParams hitParams)
    {
        // Scales the damage by the frag grenade coefficient and then takes the common hit path.
        hitParams.Damage *= _prop.FragGrenadeDamageCoef;
        OnHit(hitParams);
    }

    //----------------------------------------------------
    public void OnStun(int sourceGUID)
    {
        _mind.OnStunned(sourceGUID);
    }

    public void OnHit(HitParams hitParams)
    {
        // invulnerable during sequence
        if (_sequence != null && _sequence.Invulnerable)
        {
            return;
        }


        if (IsNeutralized())
        {
            return;
        }

        // resDamage is copied before the crit step, so only the headshot coefficient changes it.
        // Example: damage 10 with HeadShotCoef 3 gives resDamage 30; a crit raises
        // hitParams.Damage to 40 but resDamage stays 30. ReceiveDamage gets both values.
        float resDamage = hitParams.Damage;

        switch (hitParams.HitZone)
        {
            case HitTargetHuman.HitZone.Regular: break;
            case HitTargetHuman.HitZone.Vital: break;
            case HitTargetHuman.HitZone.Killed: resDamage *= Singleton.CommonConfig.HeadShotCoef; break;
        }

        // A unit takes one crit at most: after the first, IsCrit is cleared on later hits, so
        // Stats never sees them as crits.
        if (_isReceiveCriticalDamage)
        {
            hitParams.IsCrit = false;
        }


        if (hitParams.IsCrit && !_isReceiveCriticalDamage)
        {
            hitParams.Damage *= 4.0f;
            hitParams.Force *= 2.0f;
            _isReceiveCriticalDamage = true;
            World.HUD.UnitTags.AddFreeTag(this, HUD_UnitTags.TagType.Critical);
        }

        _role.ReceiveDamage(hitParams, resDamage);

        // True only when this hit left the unit dead and it had full health on the previous
        // update, meaning a kill from full health. _isDead is read after ReceiveDamage, so a death
        // it causes counts here.
        bool unitWasDieded = _wasFullHPAtPreviousFrame && _isDead;
        bool headShot = hitParams.HitZone == HitTargetHuman.HitZone.Killed;
        // Compares the Type object, so a null or non-frag grenade type gives false.
        bool grenadeKill = (hitParams.GrenadeType == typeof(FragGrenade));

        Singleton.Stats.RegisterHit(this, hitParams, unitWasDieded, grenadeKill);

        if (_isDead && headShot)
        {
            World.HUD.UnitTags.AddFreeTag(this, HUD_UnitTags.TagType.HeadShot);
        }

        // Runs on every hit that gets this far, whether or not it kills.
        World.UnitScore.ShowEndlessScore(this, false, headShot);


        // Only hits that do not kill and land while the flag is still set play the injured sound.
        // Several such hits before the next update can each play it.
        if (!unitWasDieded && _wasFullHPAtPreviousFrame && _sound != null)
        {
            _sound.Play(UnitAudioChannel.Injured);
        }
    }

    //----------------------------------------------------
    public void OnHitMissed()
    {
        _mind.OnHitMissed();
    }


    //----------------------------------------------------

    public UnitRole GetRole()
    {
        return _role;
    }

    public UnitMind GetMind()
    {
        return _mind;
    }

    public UnitBody GetBody()
    {
        return _body;
    }

    public UnitBodyHuman GetBodyHuman()
    {
        // A direct cast, which throws InvalidCastException if the body is another type;
        // GetBodyHeli behaves the same way.
        return (UnitBodyHuman)_body;
    }

    public UnitBodyHeli GetBodyHeli()
    {
        return (UnitBodyHeli)_body;
    }

    public UnitNavi GetNavi()
    {
        return _navi;
    }

    public UnitProp GetProp()
    {
        return _prop;
    }

    public UnitSound GetSound()
    {
        return _sound;
    }

    /// <summary>
    /// Horizontal angle between the movement direction from navigation and the unit's facing.
    /// </summary>
    public float GetAngleToNavi()
    {
        return Utils.GetAngleH(_navi.GetSpeedDirection(), transform.forward);
    }

    //----------------------------------------------------
    // Role Logic
    public void RegisterWaveGroup(EnemiesWaves.WaveGroup gr)
    {
        // The group counts a birth only when it is non-null. Die counts a death under the same
        // condition, so births and deaths stay paired.
        _group = gr;
        if (_group != null)
        {
            _group.RegisterUnitBorn();
        }
    }

    //----------------------------------------------------
    // Tags Logic
    public float HealthNormalized()
    {
        // Returns 0 once RemoveImpl has cleared the role.
        if (_role != null)
            return _role.GetRelativeHP();
        return 0.0f;
    }

    public bool HealthPivotPresent()
    {
        // HealthBarPosition and DistToPlayerSqr assume this returned true.
        return _body.HeadTransform != null;
    }

    public Vector3 HealthBarPosition()
    {
        return _body.HeadTransform.position;
    }

    public float DistToPlayerSqr()
    {
        return (_body.HeadTransform.position - World.PlayerController.GetHeadTransform().position).sqrMagnitude;
    }

    //----------------------------------------------------
    public void Die(HitParams hitParams)
    {
        _sound.Play(_sound.GetHitAudioChannel(hitParams));
        _sound.Play(UnitAudioChannel.Death);

        // Frees the navigation front slot while navigation still has its nodes, before
        // _navi.OnDeath runs.
        RemoveOccupation();
        _isDead = true;

        World.HUD.UnitTags.RemoveAll(this);

        if (_navi != null)
            _navi.OnDeath();

        _body.OnDeath(hitParams);
        _mind.OnDeath(hitParams);

        if (_group != null)
            _group.RegisterUnitDeath();

        // A melee kill is removed at once with its model hidden. Other kills wait
        // RAGDOLL_LIFE_TIME through Invoke, which looks up the method by the name "Remove".
        switch (hitParams.HitType)
        {
            case HitParams.Type.Melee:
                {
                    RemoveImmediate(true);
                    Singleton.Stats.RegisterMeleeKill(this, Singleton.Player.CurrMeleeKillWeapon);

                    World.UnitScore.ShowEndlessScore(this, false, false);
                }
                break;

            default:
                {
                    Invoke("Remove", RAGDOLL_LIFE_TIME);
                }
                break;
        }

        bool grenadeKill = (hitParams.GrenadeType == typeof(FragGrenade));
        World.EnemiesManager.OnUnitDied(this, grenadeKill);
        // After a melee kill RemoveImpl has already cleared _body, so OnDied runs only for deaths
        // that leave a ragdoll.
        if (_body != null)
        {
            _body.OnDied();
        }
    }

    //----------------------------------------------------
    public void ThrowGrenade()
    {
        // Assumes a human body. The grenade starts from the body's position and flies toward the
        // player's head position taken at this moment.
        Transform handTransform = GetBodyHuman().LeftHandTransform;

        Vector3 headPos = World.PlayerController.GetHeadTransform().position;
        EnemyFragGrenade grenade = new EnemyFragGrenade();
        grenade.Load();
        grenade.BindTo(handTransform);
        grenade.Throw(_body.BodyTransform.position, headPos);
    }

    //----------------------------------------------------
    public string Shot(int shotsInSeries, bool isLeftShot, bool isFakeShot = false)
    {
        // Every shot, fake ones included, alerts all enemies.
        World.Instance.AlertAllEnemies();

        string animName = string.Empty;
        // A real shot plays the body's shot animation and returns its name. A fake shot animates
        // only the weapon and returns an empty string.
        if (!isFakeShot)
        {
            animName = _body.PlayShotAnimation();
        }
        else
        {
            _body.PlayWeaponShotAnimation();
        }

        _sound.Play(UnitAudioChannel.Shot);

        // Always false here, so TryToShotPlayer is never allowed multiple hits from this path.
        bool allowMultiple = false;

        // posRandom lies in [0.5, 1] and becomes the sideways step of the trail; the sign set
        // below picks the side.
        float posRandom = UnityEngine.Random.Range(0.5f, 1.0f);
        // Only a series of 1 tries to damage the player, using weapon damage if there is a weapon
        // and DirectDamage otherwise. A series of 2 plays the miss sound with true, and any other
        // count plays it with false.
        if (shotsInSeries == 1)
        {
            float damage = _prop.Weapon != null ? _prop.Weapon.Damage : _prop.DirectDamage;
            World.PlayerController.TryToShotPlayer(damage, transform.position, allowMultiple);
        }
        else if (shotsInSeries == 2)
        {
            World.PlayerController.Sound.PlayMissSound(true);
        }
        else
        {
            World.PlayerController.Sound.PlayMissSound(false);
        }

        if (isLeftShot)
        {
            posRandom = -posRandom;
        }
        NearMissImpl(posRandom, shotsInSeries);

        return animName;
    }

    public string LaunchRocket(Vector3 targetPos)
    {
        string animName = GetBodyHuman().PlayShotAnimation();
        _sound.Play(UnitAudioChannel.Shot);

        GameObject go = Utils.LoadAndInstantiateFromAssetBundles("Assets/Characters/Weapons/Rocket/Rocket.prefab");
        go.name = "Rocket";
        Transform muzzleTM = _body.GetMuzzleDummyTransform();
        go.transform.position = muzzleTM.position;
        go.transform.rotation = muzzleTM.rotation;
        Missile ms = go.GetComponent<Missile>();
        ms.Init(targetPos, GetProp().Weapon.Damage, this.transform.position);
        return animName;
    }
    private void NearMissImpl(float step, int shotsInSeries)
    {
        bool inFirstPerson = World.PlayerController.InFirstPersonView;
        Transform headTransform = null;
        if (inFirstPerson)
        {
            headTransform = Camera.main.transform;
        }
        else
        {
            headTransform = World.PlayerController.GetHeadTransform();
        }

        Vector3 muzzlePos = _body.GetMuzzleDummyTransform().position;
        Vector3 headPos = headTransform.position;
        Vector3 dir = Vector3.Normalize(headPos - muzzlePos);
        Vector3 perpendicular = Vector3.Cross(Vector3.up, dir);

        // Cross(up, dir) is horizontal and points to the right of the shot, so a negative step
        // shifts the aim left. Example: step -0.7 with a series of 2 moves the end point 0.7 units
        // left; a series of 1 gives no shift.
        headPos += perpendicular * step * (shotsInSeries - 1);

        if (inFirstPerson)
        {
            headPos -= Vector3.up * 1.0f;
        }
        else
        {
            headPos -= Vector3.up * 1.4f;
        }

        // After the aim is lowered by 1.0 for the camera or 1.4 for the player's head, it is
        // pushed 0.5 units past the head along the shot direction.
        headPos += dir * 0.5f;

        // A coin flip chooses between the two trail types.
        if (Utils.TossUp())
        {
            World.BulletTrailManager.Shoot(BulletTrailManager.TrailType.Assault, muzzlePos, headPos);
        }
        else
        {
            World.BulletTrailManager.Shoot(BulletTrailManager.TrailType.Pink, muzzlePos, headPos);
        }
    }


    /// <summary>
    /// The body and navigation are told first, then all components are dropped. Methods that use
    /// them without a null check, such as Shot or DoesSeePlayer, must not run after this.
    /// </summary>
    private void RemoveImpl(bool isModelRemoved)
    {
        if (_body != null)
            _body.OnRemove(isModelRemoved);

        if (_navi != null)
            _navi.OnRemove();

        _role = null;
        _body = null;
        _mind = null;
        _navi = null;

        if (_sound != null)
            _sound.Destroy();
        _sound = null;

        // Only hides the model when asked; the delayed ragdoll path leaves it active.
        if (isModelRemoved)
            gameObject.SetActiveRecursively(false);
    }

    /// <summary>
    /// Invoked by name from Die, so its name must stay "Remove".
    /// </summary>
    void Remove()
    {
        RemoveImmediate(false);
    }

    /// <summary>
    /// A unit leaving while still alive is reported to the objective as escaped. Its GameObject is
    /// then destroyed, which triggers OnDestroy.
    /// </summary>
    public void RemoveFromScene()
    {
        if (!IsNeutralized())
        {
            RemoveOccupation();

            Singleton.Objective.OnUnitEscaped(this);
        }

        World.HUD.UnitTags.RemoveAll(this);


        RemoveImpl(true);

        World.EnemiesManager.RemoveUnit(this);

        UnityEngine.Object.Destroy(gameObject);
    }

    /// <summary>
    /// Setting _isDead first makes UpdateImpl and LateUpdate return early once the components are
    /// gone. Each call reports a kill to the player controller.
    /// </summary>
    void RemoveImmediate(bool isModelRemoved)
    {
        _isDead = true;
        _isHideAfterDeath = isModelRemoved;

        RemoveImpl(isModelRemoved);

        World.PlayerController.OnKillEnemy();
    }
    //----------------------------------------------------
    private void RemoveOccupation()
    {
        // Releases the slot on the target node if one is set, otherwise on the current node; never
        // both. A unit with no navigation, such as a heli, has nothing to release.
        if (GetNavi() == null)
            return;

        if (GetNavi().TargetNode != null)
        {
            World.NavNodeManager.RemoveFromFront(this, _navi.TargetNode);
        }
        else if (GetNavi().CurrentNode != null)
        {
            World.NavNodeManager.RemoveFromFront(this, _navi.CurrentNode);
        }
    }

    //----------------------------------------------------
    public void PathWasChanged()
    {
        // Any path change makes the player controller recompute its reachable points.
        World.PlayerController.RecalcReachablePoints();
    }
}
