/*
 * Rocket grenade built on Grenade. Fire places it, aims it along direction, launches it at
 * DEFAULT_VELOCITY times that vector and arms a 5 s self-destruct. Any collision calls Blow, and
 * the blow-up calls World.Shaker.Shake and applies the radius and damage stored by Fire.
 */
using UnityEngine;

public class RocketGrenade : Grenade
{
    public const float DEFAULT_VELOCITY = 25.0f;
    private const float SELF_DESTRUCTION_TIME = 5f;
    private float _explosionRadius;
    private float _damage;

    public override GrenadePoolItem LoadGrenade()
    {
        return World.Grenades.GetGrenade(GrenadesPool.GrenadeType.Rocket);
    }

    public override AudioClip LoadBlowUpSound()
    {
        return Zenmetor.AssetBundles.AssetBundles.Load("Assets/Sounds/Weapons/player_frag_grenade_explosion.wav") as AudioClip;
    }

    public void Fire(Vector3 posFrom, Vector3 direction, float explosionRadius, float damage)
    {
        _explosionRadius = explosionRadius;
        _damage = damage;
        transform.position = posFrom;
        transform.rotation = Quaternion.LookRotation(direction);
        // direction is not normalised here, so its length scales the speed; a unit vector gives
        // exactly 25.
        StartFlying(DEFAULT_VELOCITY * direction);
        SetupAutoDestroyAfterTime(SELF_DESTRUCTION_TIME);
    }

    protected override void OnCollision()
    {
        Blow();
    }

    public override void OnBlowUp()
    {
        World.Shaker.Shake();

        bool affected = AffectUnitsInSphere(_explosionRadius, _damage);
        // A blow-up that affects no unit is counted as a miss.
        if (!affected)
        {
            Singleton.Stats.RegisterMiss();
        }
    }
}
