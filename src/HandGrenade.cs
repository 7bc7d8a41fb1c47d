/*
 * Hand-thrown grenade with a fuse. Each Throw variant resets the countdown from GetExplosionDelay
 * and launches the grenade. OnUpdate, driven each frame through GrenadeBehaviour, counts the time
 * down and calls Blow once it reaches zero.
 */
using UnityEngine;


public abstract class HandGrenade : Grenade
{
	/// <summary>
	/// Local throw velocity 12.5 × (0, 0.3, 0.8) = (0, 3.75, 10), turned into world space by the
	/// throwing transform in Throw(Transform).
	/// </summary>
	private static Vector3 ThrowVelocity = 12.5f * new Vector3(0.0f, 0.3f, 0.8f);

    private float _timeToExplosionLeft;

    public virtual float GetExplosionDelay()
    {
		return Singleton.CommonConfig.PlayerGrenadeDelay;
    }

    public void BindTo(Transform parent)
    {
        transform.parent = parent;
        transform.localPosition = new Vector3(0.05f, 0.05f, 0.0f);
        transform.localRotation = new Quaternion(0.0f, 0.0f, 0.0f, 0.0f);
    }

    public void Throw(Vector3 from, Vector3 to)
    {
        _timeToExplosionLeft = GetExplosionDelay();

        // The offset itself becomes the velocity, so a target 10 units away is thrown at 10 units
        // per second.
        Vector3 velocity = to - from;
        StartFlying(velocity);
    }

    public void Throw(Transform from, Vector3 to)
    {
        _timeToExplosionLeft = GetExplosionDelay();

        Vector3 velocity = to - from.position;
        StartFlying(velocity);
    }

    public void Throw(Transform from)
    {
        _timeToExplosionLeft = GetExplosionDelay();

		Vector3 velocity = from.TransformDirection(HandGrenade.ThrowVelocity);
        StartFlying(velocity);
    }

    public void ThrowWithVelocity(Vector3 velocity)
    {
        _timeToExplosionLeft = GetExplosionDelay();

        StartFlying(velocity);
    }

    protected override void OnUpdate()
    {
        _timeToExplosionLeft -= Time.deltaTime;

        if (_timeToExplosionLeft <= 0.0f)
        {
            Blow();
        }
    }
}
