/*
 * Challenge progress counting kills with a weapon type, minus the baseline. Some types also count
 * related weapon types.
 */
using System;

public class GetXKillsUsingTypeOfWeapon : Challenge
{
	public Weapon.EType weaponType;

	public override int GetProgress()
	{
		return CalculateWeaponKills() - InitialValue;
	}

	private int CalculateWeaponKills()
	{
		// AUTOMATIC also counts MINIGUN, and SNIPER also counts CHAIN, CHAIN_RED and CROSSBOW.
		// Every other type counts only itself.
		switch (weaponType)
		{
		case Weapon.EType.AUTOMATIC:
			return Singleton.Stats.GetWeaponKills(Weapon.EType.AUTOMATIC) + Singleton.Stats.GetWeaponKills(Weapon.EType.MINIGUN);
		case Weapon.EType.SHOTGUN:
			return Singleton.Stats.GetWeaponKills(Weapon.EType.SHOTGUN);
		case Weapon.EType.SNIPER:
			return Singleton.Stats.GetWeaponKills(Weapon.EType.SNIPER) + Singleton.Stats.GetWeaponKills(Weapon.EType.CHAIN) + Singleton.Stats.GetWeaponKills(Weapon.EType.CHAIN_RED) + Singleton.Stats.GetWeaponKills(Weapon.EType.CROSSBOW);
		default:
			return Singleton.Stats.GetWeaponKills(weaponType);
		}
	}

	protected override void SetSpecificData(string data)
	{
		weaponType = (Weapon.EType)(int)Enum.Parse(typeof(Weapon.EType), data);
	}
}
