/*
 * Throwing knife that flies in a straight line at speed 20 to a unit's chest, spinning while
 * thrown. On arrival it reports a knife hit to the world if the target is still alive, then hides.
 * Load must run first, because every other member uses the knife object it creates.
 */
using UnityEngine;

public class Knife
{
    private GameObject _knifeObject;
    private LinearMoverBehaviour _linearMover;
    private Unit _target;
    private bool _throwed;

    public void Load()
    {
        _knifeObject = Utils.LoadAndInstantiateFromAssetBundles("Assets/Weapons/Throwing_knife/Throwing_knife.fbx");
        Utils.UseLightProbes(_knifeObject);
        _knifeObject.AddComponent<KnifeHandler>();

        TexturesPreloader.Preload(_knifeObject);
        
        Show();
        Hide();
    }

    public void ThrowTo(Unit target)
    {
        // A missing, neutralized or currently neutralizing target cancels the throw at once and
        // hides the knife.
        if (null == target || target.IsNeutralized() || target.IsDuringNeutralization)
        {
            Hide();
            return;
        }

        _target = target;

        // The destination is fixed at the chest position at throw time; the knife does not track
        // the unit afterwards.
        Vector3 dest = _target.GetBody().ChestPosition;
        _linearMover = _knifeObject.AddComponent<LinearMoverBehaviour>();
        _linearMover.Speed = 20.0f;
        _linearMover.Dest = dest;
        _linearMover.OnFinishMoving = OnKnifeMovingFinished;
        _knifeObject.transform.LookAt(dest);
        _throwed = true;
    }

    private void OnKnifeMovingFinished()
    {
        KillUnit();
        Hide();
    }

    private void KillUnit()
    {
        if (null == _target)
        {
            return;
        }

        // Checked again on arrival, since the target may have been neutralized during the flight.
        if (_target.IsNeutralized() || _target.IsDuringNeutralization)
        {
            return;
        }

        // The hit is passed to the world rather than applied here; its source point is 0.5 below
        // the player's head.
        HitParams hitParams = new HitParams();
        hitParams.Force = 15000;
        hitParams.Damage = 9999999.0f;
        hitParams.DamageSourcePoint = World.PlayerController.GetHeadTransform().position;
        hitParams.DamageSourcePoint.y -= 0.5f;
        hitParams.HitZone = HitTargetHuman.HitZone.Regular;
        hitParams.HitType = HitParams.Type.Knifes;

        World.Instance.PlayerWasHitSomethingWithKnife(_target, hitParams);
    }

    public void Hide()
    {
        if (null != _linearMover)
        {
            Object.Destroy(_linearMover);
            _linearMover.OnFinishMoving = null;
        }

        _knifeObject.SetActiveRecursively(false);
        _throwed = false;
    }

    public void Show()
    {
        _knifeObject.SetActiveRecursively(true);
    }

    public void BindTo(Transform parent)
    {
        _knifeObject.transform.parent = parent;
        _knifeObject.transform.localPosition = Vector3.zero;
        _knifeObject.transform.localRotation = Quaternion.Euler(275.0f, 300.0f, 110.0f);
    }

    public void Unbind()
    {
        _knifeObject.transform.parent = null;
    }

    public void Update()
    {
        if (!_knifeObject.active)
        {
            return;
        }

        if (_throwed)
        {
            // 3600 degrees per second about local X, ten turns per second, only while thrown and
            // active.
            _knifeObject.transform.Rotate(3600.0f * Time.deltaTime, 0.0f, 0.0f);
        }
    }
}
