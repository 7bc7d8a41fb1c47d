/*
 * Grenade whose fuse delay comes from common config and whose object is a pooled fragmentation
 * grenade with gravity off. On blow-up it turns gravity back on, calls World.Shaker.Shake and
 * damages the player only if the player's head lies within ThrowGrenadeRadius.
 */
using UnityEngine;

public class EnemyFragGrenade : HandGrenade
{
    public EnemyFragGrenade()
    {
    }

    public override float GetExplosionDelay()
    {
        return Singleton.CommonConfig.EnemyGrenadeDelay;
    }

    public override GrenadePoolItem LoadGrenade()
    {
        GrenadePoolItem grenade = World.Grenades.GetGrenade(GrenadesPool.GrenadeType.Fragmentation);
        grenade.GrenadeObject.rigidbody.useGravity = false;
        return grenade;
    }

    public override AudioClip LoadBlowUpSound()
    {
        return Zenmetor.AssetBundles.AssetBundles.Load("Assets/Sounds/Weapons/player_frag_grenade_explosion.wav") as AudioClip;
    }

    public override void OnBlowUp()
    {
        transform.rigidbody.useGravity = true;
        World.Shaker.Shake();

        PlayerController player = World.PlayerController;
        if (player == null)
            return;

        float radius = Singleton.CommonConfig.ThrowGrenadeRadius;
        Vector3 playerPos = player.GetHeadTransform().position;
        // Compares squared distances to skip a square root: radius 5 hits up to a squared distance
        // of 25.
        if ((playerPos - transform.position).sqrMagnitude <= radius * radius)
        {
            player.ReceiveDamage(Singleton.CommonConfig.ThrowGrenadeDamage);
        }
    }
}
