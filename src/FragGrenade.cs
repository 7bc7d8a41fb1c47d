/*
 * Hand grenade that, on detonation, shakes the camera and applies explosion hits to units inside a
 * sphere. The radius and damage come from the grenade-type record that the grenades manager
 * returns for ID "1".
 */
using UnityEngine;

public class FragGrenade : HandGrenade
{
    private const float EXPLOSION_RADIUS = 5.0f;
    private const float EXPLOSION_DAMAGE = 1000.0f;

    public override GrenadePoolItem LoadGrenade()
    {
        return World.Grenades.GetGrenade(GrenadesPool.GrenadeType.Fragmentation);
    }

    public override AudioClip LoadBlowUpSound()
    {
        return Zenmetor.AssetBundles.AssetBundles.Load("Assets/Sounds/Weapons/player_frag_grenade_explosion.wav") as AudioClip;
    }

    public override void OnBlowUp()
    {
        World.Shaker.Shake();
        GrenadeType data = Singleton.GrenadesManager.GetGrenadeTypeByID("1");
        AffectUnitsInSphere(data.ExplosionRadius, data.Damage);
    }
}
