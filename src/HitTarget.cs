/*
 * Forwards hit, miss, stun and blow notifications from this component to the IHitTarget in Base;
 * each call does nothing when Base is null, and subclasses override to add data first.
 */
using UnityEngine;

public class HitTarget : MonoBehaviour
{
    public IHitTarget Base;

    public virtual void OnHit(HitParams hitParams)
    {
        if (Base != null)
            Base.OnHit(hitParams);
    }

    public virtual void OnHitMissed()
    {
        if (Base != null)
            Base.OnHitMissed();
    }

    public virtual void OnStun(int sourceGUID)
    {
        if (Base != null)
            Base.OnStun(sourceGUID);
    }

    public virtual void OnBlow(HitParams hitParams)
    {
        if (Base != null)
            Base.OnBlow(hitParams);
    }
}
