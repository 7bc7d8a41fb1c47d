/*
 * Builds and drives a helicopter enemy body. Init loads the model from an asset bundle and parents
 * it under the host unit. It then finds two gun transforms, gives each a muzzle flash, and adds
 * one collider that serves as both the hit target and the auto-aim target. Each frame, Update
 * advances positional and rotational noise and LateUpdate applies it to the body transform, so
 * Init must run before either. Firing alternates guns through a shared flag that
 * GetMuzzleDummyTransform flips and ShowMuzzleFlash reads to pick a flash.
 */
using System.IO;
using UnityEngine;
using Zenmetor.AssetBundles;

public sealed class UnitBodyHeli : UnitBody
{
    private const string HELI_MODEL_PATH = "Assets/Helicopter/Model/Heli_Small.FBX";

    private HelicopterModel _model;
    private Transform _bodyTransform;
    private Transform _gun01, _gun02;
    private bool _firstGunActive;
    private NoiseRotation _noiseRot;
    private NoisePosition _noisePos;
    private MuzzleFlash _muzzleFlash01, _muzzleFlash02;
    
    public void LookAtPlayer()
    {
        _model.transform.LookAt(World.PlayerControllerTransform.position);
    }

    public override Transform HeadTransform
    {
        get
        {
            return _bodyTransform;
        }
    }

    public override Vector3 GetHeadPositionForTag()
    {
        // The tag point sits 4 units above the body origin; a body at (0,10,0) gives (0,14,0).
        return _bodyTransform.position + 4.0f * Vector3.up;
    }

    public override Vector3 GetChestPositionForTag()
    {
        return ChestPosition;
    }

    public override Vector3 GetPositionForAutoAimTag()
    {
        return GetChestPositionForTag();
    }

    public override Vector3 ChestPosition
    {
        get
        {
            return _bodyTransform.position;
        }
    }

    public override bool DrawTagsOnGround
    {
        get
        {
            return false;
        }
    }

    public override Transform GetMuzzleDummyTransform()
    {
        // The flag flips before it is read, so starting from false the first call returns _gun01,
        // the second _gun02, and so on.
        _firstGunActive = !_firstGunActive;

        return _firstGunActive ? _gun01 : _gun02;
    }

    public override string PlayShotAnimation()
    {
        ShowMuzzleFlash();

        // No animation name is returned; the muzzle flash is the only effect.
        return null;
    }

    public override void PlayWeaponShotAnimation()
    {
        ShowMuzzleFlash();
    }

    private void ShowMuzzleFlash()
    {
        // A false flag flashes the first flash and a true flag the second.
        if (!_firstGunActive)
        {
            _muzzleFlash01.Flash();
        }
        else
        {
            _muzzleFlash02.Flash();
        }
    }

    public override void Init(Unit host, bool initWeapon)
    {       
        _unit = host;
        
        PrepareModel();

        PrepareGuns();

        CreateColliders();

        Utils.SetLayerToRenderers(_model.gameObject, "Enemy");

        _noiseRot = new NoiseRotation(3.0f, 1.0f, 3.0f, 0.3f);
        _noisePos = new NoisePosition(0.3f, 1.0f);
    }

    public override void SetVisible(bool isVisible)
    {
        _model.gameObject.SetActiveRecursively(isVisible);
    }

    private void PrepareModel()
    {
        GameObject heliGo = (GameObject)AssetBundles.Load(HELI_MODEL_PATH);

        _model = HelicopterModel.Create(heliGo);
        _model.transform.parent = _unit.transform;
        _bodyTransform = _model.transform.GetChild(0);
        // This rotation is applied once at setup, and LateUpdate later multiplies noise onto it.
        _bodyTransform.Rotate(270.0f, 180.0f, 0);
        
        
    }

    private void PrepareGuns()
    {
        _gun01 = Utils.FindTransform(_bodyTransform, "Minigun01");
        _muzzleFlash01 = MuzzleFlash.Create(_gun01, "Assets/Weapons/MuzzleFlash/MuzzleFlash.fbx", 7.0f);

        _gun02 = Utils.FindTransform(_bodyTransform, "Minigun02");
        _muzzleFlash02 = MuzzleFlash.Create(_gun02, "Assets/Weapons/MuzzleFlash/MuzzleFlash.fbx", 7.0f);
    }

    private void CreateColliders()
    {
        SphereCollider headCollider = _bodyTransform.gameObject.AddComponent<SphereCollider>();
        HitTargetHuman headHit = headCollider.gameObject.AddComponent<HitTargetHuman>();
        headHit.Base = _unit;
        headHit.Zone = HitTargetHuman.HitZone.Regular;
        headHit.HitAnimation = HitTargetHuman.HitAnimationType.None;
        // The single sphere on the body is registered as the auto-aim target. The kinematic
        // rigidbody keeps it from being moved by physics forces.
        AutoAimHitTarget = headHit;
        World.HitEffects.AttachHitEffect(headCollider.gameObject, HitEffectsManager.EHitEffects.SPARK);
        headCollider.gameObject.layer = UnitBody.BodyLayer;
        headCollider.gameObject.AddComponent<Rigidbody>().isKinematic = true;
    }

    public override void OnDeath(HitParams hitParams)
    {
        World.Explosions.Explode(_bodyTransform.position, Camera.main.transform.position);
    }

    public override void OnDied()
    {
        // Destroy only drops references; it does not destroy any GameObject itself.
        Destroy();
        _unit.RemoveFromScene();
    }

    private void Destroy()
    {
        _model = null;
        _bodyTransform = null;
        _gun01 = null;
        _gun02 = null;
        _noiseRot = null;
        _noisePos = null;
        _muzzleFlash01 = null;
        _muzzleFlash02 = null;
    }

    public override void Update(float deltaTime)
    {
        _noisePos.Update(deltaTime);
        _noiseRot.Update(deltaTime);
    }

    public override void LateUpdate()
    {
        // Position is overwritten each frame with the noise value as a local offset from the model
        // root.
        _bodyTransform.localPosition = _noisePos.Value;
        // Rotation is multiplied rather than assigned, so each frame's noise compounds onto the
        // previous orientation.
        _bodyTransform.rotation *= _noiseRot.Value;
    }
}
