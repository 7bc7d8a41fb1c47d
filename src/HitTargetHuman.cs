/*
 * Hit target for a human body part that writes its configured Zone and HitAnimation into the
 * HitParams before passing the hit on to Base.
 */
using UnityEngine;

public class HitTargetHuman : HitTarget 
{
    public enum HitZone
	{
		Miss,			// it won't hit this zone
        Regular,        // regular
		Vital, 		    // vital
        Killed,
	}
    
    public enum HitAnimationType
    {
        None,
        Head,
        Body,
    }

	public HitZone Zone = HitZone.Regular;
	public HitAnimationType HitAnimation = HitAnimationType.Head;

	public override void OnHit(HitParams hitParams)
	{
		// The HitParams object is changed in place, so the caller's instance keeps this zone and
		// animation afterwards.
		hitParams.HitZone = Zone;
		hitParams.animType = HitAnimation;
        base.OnHit(hitParams);
	}

	public override void OnHitMissed()
	{
		base.OnHitMissed();
	}
}
