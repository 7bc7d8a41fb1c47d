/*
 * Describes two weapon attachments, a scope and a silencer, each read once from the attributes of
 * an XmlNode into read-only properties. Models are created separately: LoadResources instantiates
 * them from asset bundles, BindTo hangs them under weapon transforms at zero local offset with the
 * parent's active state, and ReleaseResources destroys them. A silencer bound before loading keeps
 * the parent and attaches on load, and a scope's sight does the same on ShowSight; a scope itself
 * must be loaded before BindTo.
 */
using System.Xml;
using UnityEngine;
using System.Xml.Schema;

/// <summary>
/// A scope owns its model, the pivot inside it that BindTo actually moves, an optional second pivot
/// for a second parent, a laser dot when IsLaserPointer is set, and an optional sight on the
/// WeaponSight layer.
/// </summary>
public class Scope
{
    private int _id;
    private string _modelPath;
    private string _sightPath;
    private int _fov;

    private GameObject _model;
    private GameObject _sight;
    private Transform _scopeTransform;
    private Transform _pillarTransform;
    private Transform _sightParent;
    private GameObject _laserPointerObj;
    private Transform _lasertPointerTransform;

    public Scope (XmlNode node)
    {
        _id = XmlHelper.GetIntAttribute(node, "id");
        _modelPath = XmlHelper.GetStringAttribute(node, "model");
        _sightPath = XmlHelper.GetStringAttribute(node, "sight");
        AccuracyCoef = XmlHelper.GetFloatAttribute(node, "accuracyCoef");
        DistanceCoef = XmlHelper.GetFloatAttribute(node, "rangeCoef");
        Power = XmlHelper.GetIntAttribute(node, "power");
        _fov = XmlHelper.GetIntAttribute(node, "fov");
        IsAutoAim = XmlHelper.GetBoolAttribute(node, "autoAim");
        IsLaserPointer = XmlHelper.GetBoolAttribute(node, "laserPointer");
        ZoomSoundPath = XmlHelper.GetStringAttribute(node, "weaponZoomSound");
        EyeCameraName = XmlHelper.GetStringAttribute(node, "camera");
        ParentDummyName = XmlHelper.GetStringAttribute(node, "dummy");
        FullPrefab = XmlHelper.GetStringAttribute(node, "fullPrefab");
        StorePrefab = XmlHelper.GetStringAttribute(node, "storePrefab");
        SmallPrefab = XmlHelper.GetStringAttribute(node, "smallPrefab");
        NameId = XmlHelper.GetStringAttribute(node, "nameId");
        ShortNameId = XmlHelper.GetStringAttribute(node, "shortNameId");
        AccuracyParam = XmlHelper.GetStringAttribute(node, "accuracy");
        RangeParam = XmlHelper.GetStringAttribute(node, "range");
        ZoomParam = XmlHelper.GetStringAttribute(node, "zoom");
        TouchMovementDevider = XmlHelper.GetFloatAttribute(node, "touchMovementDevider");
        RecoilCoef = XmlHelper.GetFloatAttribute(node, "recoilCoef");
        WanderCoef = XmlHelper.GetFloatAttribute(node, "wanderCoef");
        // Stored in the XML as an integer; any non-zero value counts as true.
        AcogSpecialZoom = XmlHelper.GetIntAttribute(node, "AcogSpecialZoom") !=0;
        
    }
    
    public int Power { get; private set; }
    public float DistanceCoef { get; private set; }
    public string ParentDummyName { get; private set; }
    public string EyeCameraName { get; private set; }
    public bool IsAutoAim { get; private set; }
    public bool IsLaserPointer { get; private set; }
    public float AccuracyCoef { get; private set; }
    public int Id { get { return _id; } }
    public int Fov { get { return _fov; } }
    public string ZoomSoundPath { get; private set; }
    public string AccuracyParam { get; private set; }
    public string RangeParam { get; private set; }
    public string ZoomParam { get; private set; }

    public bool AcogSpecialZoom { get; private set; }
    public float RecoilCoef { get; private set; }
    public float WanderCoef { get; private set; }
    public float TouchMovementDevider { get; private set; }

    public string NameId { get; private set; }
    public string ShortNameId { get; private set; }
    public string FullPrefab { get; private set; }
    public string StorePrefab { get; private set; }
    public string SmallPrefab { get; private set; }
    
    public bool HasSight
    {
        get
        {
            // True only after LoadResources has created a sight, which needs a non-empty sight
            // path.
            return _sight != null;
        }
    }

    public Transform LaserPointerDotTransform
    {
        // Null unless IsLaserPointer is set and resources are loaded.
        get { return _lasertPointerTransform; }
    }

    public void LoadResources()
    {
        // The model and laser dot are created only on the first call or after ReleaseResources,
        // but the pivots below are looked up again on every call.
        if (_model == null)
        {
            _model = Utils.LoadAndInstantiateFromAssetBundles(_modelPath);
            Utils.SetLayerToRenderers(_model, "PlayerWeapon");
            Utils.UseLightProbes(_model);

            if (IsLaserPointer)
            {
                _laserPointerObj = Utils.LoadAndInstantiateFromAssetBundles("Assets/Weapons/Scopes/Laser_pointer/Laser_sphere.fbx");
                _lasertPointerTransform = _laserPointerObj.transform;
                Utils.SetLayerToRenderers(_laserPointerObj, "PlayerWeapon");
                Utils.UseLightProbes(_laserPointerObj);
            }
        }
            
        // Without a pivotDummy child the whole model becomes the part BindTo moves; pivotDummy2
        // may be absent, which leaves the pillar null.
        _scopeTransform = Utils.FindTransform(_model.transform, "pivotDummy", true);
        if (_scopeTransform == null)
        {
            _scopeTransform = _model.transform;
        }

        _pillarTransform = Utils.FindTransform(_model.transform, "pivotDummy2", true);

        // An empty sight path means the scope has no sight.
        if (_sightPath.Length > 0 && _sight == null)
        {
            _sight = Utils.LoadAndInstantiateFromAssetBundles(_sightPath);
            _sight.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            Utils.SetLayerToRenderers(_sight, "WeaponSight");
        }
    }

    public GameObject Sight
    {
        get
        {
            return _sight;
        }
    }

    public void ReleaseResources()
    {
        GameObject.Destroy(_model);
        _model = null;

        // BindTo may have moved the pivots out of the model, so destroying the model alone would
        // leave them behind; each is destroyed on its own.
        if (_scopeTransform != null)
        {
            GameObject.Destroy(_scopeTransform.gameObject);
            _scopeTransform = null;
        }

        if (_pillarTransform != null)
        {
            GameObject.Destroy(_pillarTransform.gameObject);
            _pillarTransform = null;
        }

        if (_laserPointerObj != null)
        {
            GameObject.Destroy(_laserPointerObj);
            _laserPointerObj = null;
            _lasertPointerTransform = null;
        }

        if (_sight != null)
        {
            GameObject.Destroy(_sight);
        }

    }

    public void BindTo(Transform parent, Transform secondParent)
    {
        // Unlike the sight, the scope keeps no parent while unloaded; the call is simply ignored.
        if (_scopeTransform == null)
            return;

        _scopeTransform.parent = parent;
        _scopeTransform.localRotation = Quaternion.identity;
        _scopeTransform.localPosition = Vector3.zero;
        // The pivot takes the parent's active state, so an attachment bound to a hidden weapon
        // stays hidden.
        _scopeTransform.gameObject.SetActiveRecursively(parent.gameObject.active);

        if (secondParent != null && _pillarTransform != null)
        {
            _pillarTransform.parent = secondParent;
            _pillarTransform.localRotation = Quaternion.identity;
            _pillarTransform.localPosition = Vector3.zero;
            _pillarTransform.gameObject.SetActiveRecursively(secondParent.gameObject.active);
        }
    }

    public void ShowSight(bool show)
    {
        if (_sight == null)
            return;

        // A sight loaded after BindSightTo has no parent yet, so the parent saved at that time is
        // applied here.
        if (_sight.transform.parent == null)
        {
            BindSightTo(_sightParent);
        }

        _sight.SetActiveRecursively(show);
    }

    public void BindSightTo(Transform transform)
    {
        if (_sight == null)
        {
            // Remembered for ShowSight, which binds the sight the first time it is shown.
            _sightParent = transform;
            return;
        }
        Transform sightTransform = _sight.transform;
        sightTransform.parent = transform;
        // Fixed pose of the sight relative to its parent: rotated (270, 180, 0), 4 units along
        // local z and 0.1 down.
        sightTransform.localRotation = Quaternion.Euler(270, 180, 0);
        sightTransform.localPosition = new Vector3(0.0f, -0.1f, 4);
    }

    public Vector3 Position
    {
        get
        {
            // Needs LoadResources first, since _scopeTransform is only set there.
            return _scopeTransform.position;
        }
    }
}

/// <summary>
/// A silencer has one model. Loading it also builds a muzzle flash at its dummyBarrel01 child from
/// the muzzleFlash prefab and scale, exposed as MuzzleFlashObj.
/// </summary>
public class Silencer
{
    private int _id;
    private string _modelPath;

    private GameObject _model;
    private Transform _parent;
    private string _muzzleFlashPrefab;
    private float _muzzleFlashScale;

    public Silencer(XmlNode node)
    {
        _id = XmlHelper.GetIntAttribute(node, "id");
        _modelPath = XmlHelper.GetStringAttribute(node, "model");
        CritChanceBonus = XmlHelper.GetFloatAttribute(node, "critChanceBonus");
        NameId = XmlHelper.GetStringAttribute(node, "nameId");
        ShortNameId = XmlHelper.GetStringAttribute(node, "shortNameId");
        FullPrefab = XmlHelper.GetStringAttribute(node, "fullPrefab");
        StorePrefab = XmlHelper.GetStringAttribute(node, "storePrefab");
        SmallPrefab = XmlHelper.GetStringAttribute(node, "smallPrefab");
        Power = XmlHelper.GetIntAttribute(node, "power");
        CriticalChanceParam = XmlHelper.GetStringAttribute(node, "criticalChance");
        _muzzleFlashPrefab = XmlHelper.GetStringAttribute(node, "muzzleFlash");
        _muzzleFlashScale = XmlHelper.GetFloatAttribute(node, "muzzleFlashScale");
        RecoilCoef = XmlHelper.GetFloatAttribute(node, "recoilCoef");
    }

    public int Id { get { return _id; } }
    public float CritChanceBonus { get; private set;}
    public int Power { get; private set;}
    public string CriticalChanceParam { get; private set;}
    public float RecoilCoef { get; private set;}
    public MuzzleFlash MuzzleFlashObj { get; private set; }
    public string NameId { get; private set; }
    public string ShortNameId { get; private set; }
    public string FullPrefab { get; private set; }
    public string StorePrefab { get; private set; }
    public string SmallPrefab { get; private set; }

    public void LoadResources()
    {
        if (_model != null)
            return;

        _model = Utils.LoadAndInstantiateFromAssetBundles(_modelPath);
        // If instantiation yields nothing, no binding or muzzle flash is made.
        if (_model == null)
            return;
        
        Utils.SetLayerToRenderers(_model, "PlayerWeapon");
        // Applies a parent given to BindTo before the model existed.
        if (_parent != null)
        {
            BindTo(_parent);
        }
        Utils.UseLightProbes(_model);
        Transform barrelTransform = Utils.FindTransform(_model.transform, "dummyBarrel01");
        // Without a dummyBarrel01 child, MuzzleFlashObj stays null.
        if (barrelTransform != null)
        {
            MuzzleFlashObj = MuzzleFlash.Create(barrelTransform, _muzzleFlashPrefab, _muzzleFlashScale);
        }
    }

    public void ReleaseResources()
    {
        // The muzzle flash sits under the model's barrel, so destroying the model takes it too.
        // _parent is kept, so the next LoadResources rebinds to it.
        GameObject.Destroy(_model);
        MuzzleFlashObj = null;
        _model = null;
    }

    public void BindTo(Transform parent)
    {
        if (_model == null)
        {
            // The stored parent changes only while the model is unloaded; BindTo on a loaded
            // silencer moves it without recording the parent.
            _parent = parent;
            return;
        }
        _model.transform.parent = parent;
        _model.transform.localRotation = Quaternion.identity;
        _model.transform.localPosition = Vector3.zero;
        _model.SetActiveRecursively(parent.gameObject.active);
    }
}
