/*
 * Hand grenade that, on detonation, stuns the player through the player controller and then stuns
 * every unit in the enemies manager's live-unit list, no matter how far away. It spawns its own
 * particle effect turned toward the main camera in place of the shared explosion.
 */
using System.Collections.Generic;
using UnityEngine;

public class Flashbang : HandGrenade
{
    public override GrenadePoolItem LoadGrenade()
    {
        return World.Grenades.GetGrenade(GrenadesPool.GrenadeType.Flashbang);
    }

    public override AudioClip LoadBlowUpSound()
    {
        return Zenmetor.AssetBundles.AssetBundles.Load("Assets/Sounds/Weapons/flashbang_explosion_rev1_4.wav") as AudioClip;
    }

    public override void OnBlowUp()
    {
        World.PlayerController.StartStun();
        StunAllLiveUnits();
    }

	protected override void CreateExplosion(Vector3 position)
	{
		GameObject asset = (GameObject)Object.Instantiate(Resources.Load("Particles/particle_explosion_flashbang"));
		asset.transform.position = position;
		asset.transform.LookAt(Camera.main.transform.position);
	}
    
    private void StunAllLiveUnits()
	{
		List<Unit> list = World.EnemiesManager.LiveUnits;
		foreach (Unit target in list)
		{
			// Every live unit gets the same argument 0, with no distance or line-of-sight check.
			target.OnStun(0);
		}
	}
}
