/*
 * Carries the data of one hit to its targets: ray, raycast hit info, damage, force, crit flag,
 * bullet number, grenade type, and the zone and animation type that HitTargetHuman writes in.
 */
using System;
using UnityEngine;

public class HitParams
{
    /// <summary>
    /// One shared instance of type Fake; its fields are public and writable, so any change to Empty
    /// is seen by every caller.
    /// </summary>
    private static HitParams _empty = new HitParams(Type.Fake);

    public static HitParams Empty
    {
        get
        {
            return _empty;
        }
    }

    public HitParams() { }
    public HitParams(Type type) { HitType = type; }

    /// <summary>
    /// Stays Default when the parameterless constructor is used.
    /// </summary>
    public Type HitType = Type.Default;

    public enum Type
    {
        Fake,
        Default, 					// Default
        Melee, 						// Melee attack
        Knifes, 					// Knife
        Explosion,					// Explosion
    }

    public Ray  HitRay;
    public bool IsCrit;
    public RaycastHit HitInfo;
    
    public HitTargetHuman.HitZone HitZone;
    public HitTargetHuman.HitAnimationType animType;
    
    public float  Damage;
    public Vector3 DamageSourcePoint;
    public float  Force;
    public int    BulletNumber;
    public System.Type GrenadeType;
    public Vector3 HitForceAddition = Vector3.zero;
}
