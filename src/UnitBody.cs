/*
 * Abstract base for a unit's visual body. It holds the owning Unit and the layer indices for hits
 * and near misses, and it gives default null, zero or no-op answers that concrete bodies such as
 * UnitBodyHuman and UnitBodyHeli override. Unit calls Init first and then forwards its update,
 * visibility, death and removal events to the body. The angle helpers compare a direction with the
 * unit's forward vector.
 */
using System;
using UnityEngine;

public abstract class UnitBody
{
    /// <summary>
    /// Resolved once, when the class is first used; NameToLayer returns -1 if no layer has that
    /// name.
    /// </summary>
    public static int BodyLayer = LayerMask.NameToLayer("Enemy");
    public static int MissLayer = LayerMask.NameToLayer("NearMiss");

    /// <summary>
    /// Subclasses set this in Init. GetAngleToPlayer and the angle helpers use it, so they must not
    /// run before Init.
    /// </summary>
    protected Unit _unit = null;

    /// <summary>
    /// Defaults to null. Unit.HealthPivotPresent checks it for null, but HealthBarPosition and
    /// DistToPlayerSqr use it directly.
    /// </summary>
    public virtual Transform HeadTransform { get { return null; } }
    public virtual Transform BodyTransform { get { return null; } }
    public virtual Vector3 ChestPosition { get { return Vector3.zero; } }

    public virtual Transform GetMuzzleDummyTransform()
    {
        return null;
    }
    public HitTarget AutoAimHitTarget { get; protected set; }

    public float GetAngleToPlayer()
    {
        // Returns the horizontal angle between the unit's facing and the direction from the unit
        // to the player.
        Vector3 dir = Vector3.Normalize(World.PlayerControllerTransform.position - _unit.transform.position);
        return GetAngleBetweenLineSightAndVectorH(dir);
    }

    protected float GetAngleBetweenLineSightAndVectorH(Vector3 forwardDir)
    {
        Vector3 lineSightDir = _unit.transform.forward;
        return Utils.GetAngleH(forwardDir, lineSightDir);
    }

    protected float GetAngleBetweenLineSightAndVectorV(Vector3 forwardDir)
    {
        return Utils.GetAngleV(forwardDir);
    }

    public virtual bool DrawTagsOnGround
    {
        get { return true; }
    }

    public abstract void Init(Unit host, bool initWeapon);
    public virtual void CacheTextures()
    {
    }

    public virtual void OnRemove(bool removeModel)
    {
    }

    public virtual void Update(float deltaTime)
    {
    }

    public virtual void FixedUpdate()
    {
    }

    public virtual void LateUpdate()
    {
    }

    public virtual void SetVisible(bool isVisible)
    {
    }

    public virtual void OnDeath(HitParams hitParams)
    {
    }

    public virtual string PlayShotAnimation()
    {
        return null;
    }

    public virtual void PlayWeaponShotAnimation()
    {
    }

    public virtual void OnDied()
    {
    }

    public abstract Vector3 GetHeadPositionForTag();

    public abstract Vector3 GetChestPositionForTag();

    public abstract Vector3 GetPositionForAutoAimTag();
}
