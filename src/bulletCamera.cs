/*
 * Plays a slow-motion kill camera for a hit on a unit. The public Start locks player input, hides
 * the HUD, drops Time.timeScale to SCALE_FLY, spawns a bullet-trail prefab and plans the camera
 * path; Update must then be called each frame and does nothing until Start has run.
 * UpdateCameraStep moves through phases driven by a real-time progress value: phase 0 flies the
 * trail and camera toward the target with an FOV swing, phase 1 applies the hit through
 * OnMoveFinished and sweeps the camera along a cubic Bezier curve, and phase 2 restores the FOV.
 * OnMoveFinished kills the target and starts a death timer whose callback restores the earlier
 * time scale and FOV.
 */
using UnityEngine;

public class BulletCamera
{
    private const float DISTANCE_BEFORE_TARGET = 15f;
    private const float CAMERA_SPEED = 0.77f; 
    private const float BULLET_SPEED = 0.8008f;
    private const float SCALE_FLY = 0.01f;// How time runs slower.
    private const float SCALE_DIE = 0.35f;
    private const float DEATH_TIMER = 1;
    
    /// <summary>
    /// Control points of one cubic Bezier segment evaluated by GetSplinePoint: the curve starts at
    /// pntFrom, ends at pntTo and is pulled toward pnt_1 and pnt_2.
    /// </summary>
    private struct SplineSegment
    {
        public Vector3 pntFrom;
        public Vector3 pnt_1;
        public Vector3 pnt_2;
        public Vector3 pntTo;
    }

    /// <summary>
    /// _cameraStepF is the progress from 0 to 1 within the current phase and _cameraStepI is the
    /// phase index; _dTimeMuller scales how fast the progress grows.
    /// </summary>
    float _cameraStepF = 0;
    int _cameraStepI = 0;
    float _dTimeMuller = 0;

    Vector3 _cameraStartPosition = Vector3.zero;
    float _cameraPathLength = 0;

    Camera _bulletTrailCamera = null;
    Transform _bulletTrail = null;
    Transform _bullet = null;
    Vector3 _trailMoveVector = Vector3.zero;
    Vector3 _trailStartPosition = Vector3.zero;

    float _defFOV = 0;
    float _inertFOV = 0;
    float _maxFOV = 0;
    float _minFOV = 0;

    SplineSegment _spline = new SplineSegment();
    Unit _target = null;
    HitParams _info = null;
    Transform _tran = null;
    Vector3 _targetPos = Vector3.zero;
    LinearMover _mover = null;
    bool _isActive = false;
    bool _isBloodStoped = true;
    ManualTimer _deathTimer = new ManualTimer();
    /// <summary>
    /// Time scale from before the slowdown, put back by OnTimerFinished.
    /// </summary>
    float _timeScaleBefore = 1f;
    bool _needBulletEffects = true;

    public BulletCamera()
    {
    }

    public void Start(Unit target, HitParams info)
    {
        // Worked out before the early returns, so a null info yields false, and the weapon check
        // below can only clear it.
        _needBulletEffects = info != null && HitParams.Type.Default == info.HitType;

        if (_isActive)
            return;

        if (target == null || info == null)
            return;

        World.HUD.UnitTags.RemoveAll(target);

        _target = target;
        _info = info;
        Weapon activeWeapon = World.PlayerController.ActiveWeapon;
        bool useAutoAimToEnd = activeWeapon.CurrentScope != null && activeWeapon.CurrentScope.IsAutoAim;
        if(!activeWeapon.HasBulletCameraEffect)
            _needBulletEffects = false;
        // A scoped auto-aim weapon, or a weapon without the bullet camera effect, aims the camera
        // at the chest position; otherwise it aims at the actual raycast hit point.
        if(useAutoAimToEnd || !activeWeapon.HasBulletCameraEffect)
			Start(target.GetBody().ChestPosition); // Not Headshot. Hit to target body!
        else
			Start(info.HitInfo.point);

        _deathTimer.OnTimerFinished = OnTimerFinished;
        _isBloodStoped = true;
        // Set after the private Start has stored _timeScaleBefore, so the saved value is the scale
        // from before the kill cam; swapping these steps would save SCALE_FLY instead.
        Time.timeScale = SCALE_FLY;

        World.PlayerInputLocked = true;
    }

    void Start(Vector3 targetPos)
    {
        World.HUD.Show(false);
        World.PlayerController.ForcedThirdView();

        _targetPos = targetPos;
        _tran = Camera.main.transform;

        _defFOV = Camera.main.fov;
        _inertFOV = _defFOV;
        GameObject searchObj = GameObject.Find("Skybox/SkyboxCamera");
        if (searchObj != null)
            searchObj.GetComponent<SkyboxCamera>().OwnFOV = _defFOV;

        // The mover's goal lies on the line from the target to the camera, BulletCameraDistToEnemy
        // units from the target; OnMoveFinished is registered as its finish callback and is also
        // called directly from phase 1.
        Vector3 fromTarget = Vector3.Normalize(_tran.position - _targetPos);
        Vector3 movePos = _targetPos + fromTarget * Singleton.CommonConfig.BulletCameraDistToEnemy;
        _mover = new LinearMover(movePos, Singleton.CommonConfig.BulletCameraSpeed * 0.1f, _tran);
        _mover.SetFinishMovingDelegate(OnMoveFinished);

        _isActive = true;
        _timeScaleBefore = Time.timeScale;
        PrepareBulletTrail();
        World.BulletTrailManager.HideAllTrails();
		
		if(Singleton.Tutorial != null && Singleton.Tutorial.View != null)
			Singleton.Tutorial.View.HideArrows();
    }

    public bool IsActive()
    {
        return _isActive;
    }

    public void Update()
    {
        if (!_bulletTrail)
            Resources.Load("BulletTrail/BulletTrailPrefab");

        if (!_isActive)
            return;

        World.HUD.ClearInGameMessageQueue();

        // Time.deltaTime is scaled, so dividing by timeScale gives real seconds and the death
        // timer runs at wall-clock pace during slow motion; the guard avoids dividing by zero
        // while time is paused.
        if (0 < Time.timeScale)
        {
            _deathTimer.Update(Time.deltaTime / Time.timeScale);
        }
        UpdateCameraStep();

        Camera.main.transform.position = _tran.position;
        Camera.main.transform.rotation = _tran.rotation;
        Camera.main.transform.LookAt(_targetPos);
        // The trail camera copies the main camera's pose and aim so the trail is drawn from the
        // same viewpoint.
        if (null != _bulletTrailCamera)
        {
            _bulletTrailCamera.transform.position = _tran.position;
            _bulletTrailCamera.transform.rotation = _tran.rotation;
            _bulletTrailCamera.transform.LookAt(_targetPos);
        }
    }

    public bool IsBloodStoped()
    {
        return _isBloodStoped;
    }

    /// <summary>
    /// Applies the hit: the collider's HitEffect, if any, reacts; objective fade and win delays are
    /// set; the death timer starts for DEATH_TIMER; the target dies; the trail object is destroyed;
    /// and time goes to SCALE_DIE. Clearing _isBloodStoped stops phase 1 from calling this again.
    /// </summary>
    void OnMoveFinished()
    {
        _isBloodStoped = false;
        if (null != _info.HitInfo.collider)
        {
            HitEffect effect = _info.HitInfo.collider.GetComponent<HitEffect>();
            if (effect != null)
                effect.OnHit(_info);
        }

        Singleton.Objective.FadeTime = 4.5f;
        Singleton.Objective.WinDelayTime = 4.5f;
        _deathTimer.Start(DEATH_TIMER);
        _target.Die(_info);
        Object.Destroy(_bulletTrail.gameObject);
        _bulletTrail = null;
        Time.timeScale = SCALE_DIE;
    }

    void OnTimerFinished()
    {
        Time.timeScale = _timeScaleBefore;
        Camera.main.fov = _defFOV;
    }

    /// <summary>
    /// Aim point half a unit below the head position of the target's body.
    /// </summary>
    Vector3 GetTargetPos()
    {
        Vector3 pos = _target.GetBody().HeadTransform.position;
        pos.y -= 0.5f;
        return pos;
    }

    /// <summary>
    /// Cubic Bezier in Bernstein form: u³·from + 3u²t·p1 + 3ut²·p2 + t³·to. At step 0.5 the weights
    /// are 0.125, 0.375, 0.375 and 0.125.
    /// </summary>
    Vector3 GetSplinePoint(SplineSegment splineSeg, float step)
    {
        float t = step;
        float tt = t * t;
        float ttt = tt * t;
        float u = 1.0f - t;
        float uu = u * u;
        float uuu = uu * u;

        Vector3 point = uuu * splineSeg.pntFrom;
        point += 3 * t * u * (u * splineSeg.pnt_1 + t * splineSeg.pnt_2);
        point += ttt * splineSeg.pntTo;
        return point;
    }

    void UpdateCameraStep()
    {
        // Same real-time conversion as the death timer. With timeScale 0.01, a real frame of 0.016
        // s and a multiplier of 1.65, progress grows by 0.77·1.65·0.016 ≈ 0.0203, so phase 0 lasts
        // about 49 frames.
        if(0 < Time.timeScale)
            _cameraStepF += (CAMERA_SPEED * _dTimeMuller * Time.deltaTime) / Time.timeScale;

        // Overflow carries into the next phase; at most one phase is advanced per call.
        if(1 <= _cameraStepF)
        {
            _cameraStepF -= 1;
            _cameraStepI += 1;
        }
        
        switch(_cameraStepI)
        {
        case 0:
            // The trail slides linearly from its start point to the target while the camera moves
            // linearly from its start to the spline entry point.
            _bulletTrail.position = _trailStartPosition + _trailMoveVector * _cameraStepF;
            _bulletTrail.rotation = _tran.rotation;
            _bulletTrail.LookAt(_targetPos);
            _bullet.Rotate(new Vector3(0,0,3));
            _tran.position = _cameraStartPosition + _cameraStepF * (_spline.pntFrom - _cameraStartPosition);

            // The FOV target goes from the default to _maxFOV over the first 40% of the phase,
            // then from _maxFOV to _minFOV over the rest; at step 0.7, t is 0.5, halfway between
            // them.
            const float minFovStep = 0.4f;
            float fovInterpolation = 0;
            if (_cameraStepF < minFovStep)
            {
                float t = (_cameraStepF / minFovStep);
                fovInterpolation = _defFOV * (1 - t) + _maxFOV * t;
            }
            else
            {
                float t = ((_cameraStepF - minFovStep) / (1.0f - minFovStep));
                fovInterpolation = _maxFOV * (1 - t) + _minFOV * t;
            }

            // Inertia: each frame moves a quarter of the way toward the target, so the FOV lags
            // behind the target curve.
            _inertFOV = 0.25f * (3 * _inertFOV + fovInterpolation);
            Camera.main.fov = _inertFOV;
            break;
        case 1:
            // Eases time back toward 1 by 2% of the remaining gap per call: 0.35 becomes
            // 0.02·(17.15 + 1) = 0.363.
            Time.timeScale = 0.02f * (49 * Time.timeScale + 1);
            Camera.main.fov = 0.05f * (19 * Camera.main.fov + _defFOV);

            // The first frame of phase 1 applies the hit if it has not happened yet, and the
            // multiplier restarts at 1.6.
            if (_isBloodStoped)
            {
                _dTimeMuller = 1.6f;
                OnMoveFinished();
            }
            
            // The multiplier decays as m = 0.006 + 0.9m, from 1.6 to 1.446 in the same call and
            // toward a floor of 0.06, so the sweep slows down along the curve.
            _dTimeMuller = 0.006f + _dTimeMuller * 0.9f;
            _tran.position = GetSplinePoint(_spline, _cameraStepF);
            break;
        case 2:
            Camera.main.fov = _defFOV;
            break;
        default:
            break;
        }
    }

    void PrepareBulletTrail()
    {
        _cameraStartPosition = _tran.position;
        _cameraPathLength = Vector3.Distance(_tran.position, _targetPos);

        // interDist maps path lengths 4..20 onto 0..1. For a length of 12 it is 0.5: _maxFOV is
        // the default + 35, _minFOV is the default − 15, and the multiplier is 1 + 0.65·0.5 =
        // 1.325, so longer shots get a wider FOV swing and slower progress.
        float interDist = Mathf.Clamp01((_cameraPathLength - 4) / 16);
        _maxFOV = _defFOV + interDist * 70;
        _minFOV = _defFOV - interDist * 30;
        
        Vector3 fromTarget = Vector3.Normalize(_tran.position - _targetPos);
        Vector2 fromTargetXZ = new Vector2(fromTarget.x, fromTarget.z).normalized;
        
        // The curve enters at 70% of BulletCameraDistToEnemy on the camera side and exits 4 units
        // out horizontally and 14 units above the target; the first control point is the
        // target–entry midpoint raised by 1, and the second is the target–exit midpoint.
        Vector3 entryPoint = _targetPos + fromTarget * Singleton.CommonConfig.BulletCameraDistToEnemy * 0.7f;
        Vector3 exitPoint = _targetPos + new Vector3(fromTargetXZ.x, 3.5f, fromTargetXZ.y) * 4.0f; 
        _spline.pntFrom = entryPoint;
        _spline.pntTo = exitPoint;
        _spline.pnt_1 = (_targetPos + entryPoint) / 2.0f + new Vector3(0, 1, 0); 
        _spline.pnt_2 = (_targetPos + exitPoint) / 2.0f;
        _cameraStepF = 0;
        _cameraStepI = 0;
        _dTimeMuller = 1f + 0.65f * (1 - interDist);

        GameObject prefabFromResources = Resources.Load("BulletTrail/BulletTrailPrefab") as GameObject;
        
        _bulletTrail = (Object.Instantiate(prefabFromResources) as GameObject).transform;
        _bullet = _bulletTrail.transform.FindChild("BulletTrail/Bullet");
        _bulletTrailCamera = _bulletTrail.FindChild("BulletTrailCamera").gameObject.GetComponent<Camera>();
        // Without effects the whole trail is deactivated but is still placed and moved. With
        // effects, a crossbow hides the Bullet child, keeps Wraith_arrow and slows progress by
        // 0.8; other weapons hide Wraith_arrow instead.
        if (!_needBulletEffects)
        {
            _bulletTrail.gameObject.SetActiveRecursively(false);
        }
        else
        {
            bool wraith = Weapon.EType.CROSSBOW == World.PlayerController.ActiveWeapon.Type;
            if (wraith)
            {
                _dTimeMuller *= 0.8f;
                _bullet.gameObject.SetActiveRecursively(false);
            }
            else
            {
                _bulletTrail.FindChild("BulletTrail/Wraith_arrow").gameObject.SetActiveRecursively(false);
            }
        }

        // The trail's start distance is stretched beyond DISTANCE_BEFORE_TARGET by BULLET_SPEED /
        // CAMERA_SPEED: a path of 40 gives 15 + 25·1.04 = 41, and a path of 10 gives 15 − 5·1.04 =
        // 9.8. _trailMoveVector spans from there to the target, so phase 0 ends with the trail at
        // the target.
        float startDistance = DISTANCE_BEFORE_TARGET + (_cameraPathLength - DISTANCE_BEFORE_TARGET) * BULLET_SPEED / CAMERA_SPEED; 
        _trailStartPosition = _targetPos + fromTarget * startDistance;
        _bulletTrail.position = _trailStartPosition;
        _trailMoveVector = _targetPos - _bulletTrail.position;
    }
}
