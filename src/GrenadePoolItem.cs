/*
 * One preinstantiated grenade model with a sphere collider and a kinematic, gravity-using
 * rigidbody. It is free for reuse when its object is inactive and its type matches the one
 * requested.
 */
using UnityEngine;

public class GrenadePoolItem
{
    /// <summary>
    /// Set on extra grenades made when the pool had no free item of the type; Release destroys
    /// these instead of keeping them.
    /// </summary>
    public bool NotInPool;

    public GrenadePoolItem(GrenadesPool.GrenadeType grenadeType, GameObject grenadeObject)
    {
        Type = grenadeType;
        GrenadeObject = grenadeObject;

        Utils.UseLightProbes(grenadeObject);
        InitCollider();
        InitRigidBody();
    }

    public GrenadesPool.GrenadeType Type { get; private set; }
    public GameObject GrenadeObject { get; private set; }

    public void SetVisible(bool visible)
    {
        GrenadeObject.active = visible;
    }

    public bool IsAvailable(GrenadesPool.GrenadeType grenadeType)
    {
        return grenadeType == Type && !GrenadeObject.active;
    }

    private void InitCollider()
    {
        GrenadeObject.AddComponent<SphereCollider>();
    }

    private void InitRigidBody()
    {
        Rigidbody rb = GrenadeObject.AddComponent<Rigidbody>();
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
        rb.isKinematic = true;
        rb.useGravity = true;
        rb.mass = 1.0f;
        rb.angularDrag = 0.0f;
    }
}
