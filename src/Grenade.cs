/*
 * Base for thrown grenades built around a pooled grenade object. Load takes an item from the
 * subclass and keeps its rigidbody kinematic until StartFlying releases it with a velocity.
 * StartFlying also attaches a GrenadeBehaviour that forwards update, collision and destroy
 * callbacks back here. Blow runs at most once: it hides the object, spawns the explosion, plays
 * the sound, ends peace time, calls OnBlowUp and returns the object to the pool. Destroy clears
 * every reference, so Load must run again before the instance is reused.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Grenade
{
    private const float EXPLOSION_FORCE = 50000.0f;

    private Rigidbody _rigidBody;
    private AudioClip _blowUpSound;
    private GrenadePoolItem _grenade;
    private GameObject _grenadeObject;
    /// <summary>
    /// Set by the first Blow; any later call returns at once.
    /// </summary>
    private bool _blowUpOccured;

    /// <summary>
    /// Points at the grenade object's transform from Load until Destroy, after which it is null.
    /// </summary>
    public Transform transform { get; private set; }
    public abstract GrenadePoolItem LoadGrenade();
    public abstract AudioClip LoadBlowUpSound();
    public abstract void OnBlowUp();

    protected virtual void OnCollision() { }
    protected virtual void OnUpdate() { }

    public void Load()
    {
        _grenade = LoadGrenade();
        _blowUpSound = LoadBlowUpSound();
        _grenadeObject = _grenade.GrenadeObject;
        _rigidBody = _grenadeObject.rigidbody;
        _rigidBody.isKinematic = true;
        this.transform = this._grenadeObject.transform;

        Singleton.Instance.test += Show;
    }
    
    public void Hide()
    {
        _grenadeObject.SetActiveRecursively(false);
    }

    public void Show()
    {
        _grenadeObject.SetActiveRecursively(true);
    }


    protected void StartFlying(Vector3 velocity)
    {
        StartFlying(velocity, false);
    }

    /// <summary>
    /// With randomizeRotation the spin is 2π rad/s about a random axis, one full turn per second.
    /// </summary>
    protected void StartFlying(Vector3 velocity, bool randomizeRotation)
    {
        _rigidBody.isKinematic = false;
        _rigidBody.velocity = velocity;

        if (randomizeRotation)
        {
            _rigidBody.angularVelocity = 2.0f * Mathf.PI * Random.onUnitSphere;
        }

        // Detached from any hand or holder, so the physics body moves in world space.
        this.transform.parent = null;

        // add GrenadeBehaviour to grenade
        GrenadeBehaviour grenadeBehaviour = _grenadeObject.AddComponent<GrenadeBehaviour>();
        // Destroy removes this component again, so a pooled object thrown later gets a fresh one
        // instead of a second copy.
        grenadeBehaviour.OnUpdate = OnUpdate;
        grenadeBehaviour.OnCollision = OnCollision;
        grenadeBehaviour.OnDestroy = Destroy;
    }

    protected void SetupAutoDestroyAfterTime(float destructionTime)
    {
        _grenadeObject.GetComponent<GrenadeBehaviour>().SetupAutoDestroyAfterTime(destructionTime);
    }

    protected void Blow()
    {
        if (_blowUpOccured)
        {
            return;
        }

        _blowUpOccured = true;
        // The model is hidden before the explosion appears. OnBlowUp runs before Destroy because
        // subclasses read transform.position, which Destroy sets to null.
        Hide();
        CreateExplosion(transform.position);

        if (_blowUpSound != null)
        {
            Singleton.Sound.Play(_blowUpSound);
        }

        World.PeaceTime = false;
        
        OnBlowUp();
        Destroy();
    }

    protected virtual void CreateExplosion(Vector3 position)
    {
        World.Explosions.Explode(position, Camera.main.transform.position);
    }

    protected List<Unit> GetUnitsInSphere(float radius)
    {
        // Targets are keyed by their Base, so a unit with several colliders in the sphere is
        // counted once; head, chest and leg colliders of one unit yield one entry.
        HashSet<IHitTarget> parsedCollidersBase = new HashSet<IHitTarget>();
        
        Collider[] colliders = Physics.OverlapSphere(transform.position, radius);
        foreach (Collider collider in colliders)
        {
            HitTarget hitTarget = collider.GetComponent<HitTarget>();
            if(hitTarget != null)
                parsedCollidersBase.Add(hitTarget.Base);
        }

        List<Unit> units = new List<Unit>();
        foreach (IHitTarget parsedColliderBase in parsedCollidersBase)
        {
            Unit unit = parsedColliderBase as Unit;
            if (unit != null)
                units.Add(unit);
        }

        return units;
    }


    protected bool AffectUnitsInSphere(float radius, float damage)
    {
        HitParams hitParams = new HitParams();
        hitParams.HitZone = HitTargetHuman.HitZone.Regular;
        hitParams.HitType = HitParams.Type.Explosion;
        hitParams.Damage = damage;
        hitParams.DamageSourcePoint = transform.position;
        // Every unit in the sphere gets the same damage and force; no falloff with distance is
        // applied here.
        hitParams.Force = EXPLOSION_FORCE;
        hitParams.GrenadeType = this.GetType();
        
        List<Unit> units = GetUnitsInSphere(radius);
        foreach (Unit unit in units)
        {
            unit.OnBlow(hitParams);
        }

        return units.Count > 0;
    }

    private void Destroy()
    {
        World.Grenades.Release(_grenade);
        Object.Destroy(_grenadeObject.GetComponent<GrenadeBehaviour>());

        _grenade = null;
        _rigidBody = null;
        _blowUpSound = null;
        _grenadeObject = null;
		transform = null;
    }
}
