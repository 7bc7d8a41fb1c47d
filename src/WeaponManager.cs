/*
 * Loads firearm and melee-kill weapon definitions from the Weapons dynamic-content config in
 * Awake, or again whenever LoadConfig is called. It serves lookups and the player's owned-weapon
 * lists. A reload updates existing Weapon and MeleeKillWeapon objects in place, matched by string
 * id, so references held elsewhere stay valid. Firearm loading also recomputes the Max properties,
 * which hold the largest damage, range, fire rate and GUI accuracy among the configured firearms.
 */
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using UnityEngine;
using System;

public class WeaponManager : MonoBehaviour
{
	private List<Weapon> _weapons;
	public List<Weapon> Weapons
	{
		get { return _weapons; }
		private set { _weapons = value; }
	}
	
	private List<MeleeKillWeapon> _meleeWeapons;
	
	public int Count
	{
		get { return _weapons.Count; }
	}
	
	public void Awake()
	{
		LoadConfig();
	}
	
	public List<Weapon> GetObtainedWeaponsList()
	{
		// Purchased, unequipped weapons come first; then secondary and primary are inserted at the
		// front, so the primary ends up at index 0 and the secondary at index 1.
		List<Weapon> res = _weapons.FindAll(w => w.Purchased && !w.Equiped).ToList();
		res.Insert(0, Singleton.Player.SecondaryWeapon);
		res.Insert(0, Singleton.Player.PrimaryWeapon);
		return res;
	}
	
	public List<MeleeKillWeapon> GetObtainedMeleeKillWeaponsList()
	{
		// A MaxUsesCount of -1 counts as unlimited. The current weapon is removed and reinserted
		// at index 0, so it appears once and first, even if it has no uses left.
		List<MeleeKillWeapon> res = _meleeWeapons.FindAll(w => w.MaxUsesCount == -1 || w.UsesCount > 0).ToList();
		res.Remove(Singleton.Player.CurrMeleeKillWeapon);
		res.Insert( 0, Singleton.Player.CurrMeleeKillWeapon );
		return res;
	}
	
	public float MaxDamage { get; private set; }
	
	public float MaxRange { get; private set; }
	
	public float MaxFireRate { get; private set; }
	
	public float MaxAccuracy { get; private set; }

    private void LoadFirearmsFromConfig(XmlNode weaponsRoot)
    {
        if (null == _weapons)
        {
            _weapons = new List<Weapon>();
        }

        // The maxima reset on every load, so they reflect only the weapons listed in this config.
        MaxDamage = 0f;
        MaxRange = 0f;
        MaxFireRate = 0f;
        MaxAccuracy = 0f;

        XmlNode weaponsClipsRoot = weaponsRoot["firearms"];
        XmlNodeList weaponsList = weaponsClipsRoot.SelectNodes("weapon");
        foreach (XmlNode wepNode in weaponsList)
        {
            string id = GetIdFromNode(wepNode);
            // Matching by StringId reuses the existing object across reloads; a weapon missing
            // from a later config stays in the list.
            Weapon weapon = _weapons.Find(w => w.StringId == id);
            if (weapon == null)
            {
                weapon = new Weapon();
                _weapons.Add(weapon);
            }
            weapon.Init(wepNode);

            if (weapon.Damage > MaxDamage)
            {
                MaxDamage = weapon.Damage;
            }
            if (weapon.Range > MaxRange)
            {
                MaxRange = weapon.Range;
            }
            if (weapon.FireRate > MaxFireRate)
            {
                MaxFireRate = weapon.FireRate;
            }
            if (weapon.GUIAccuracy > MaxAccuracy)
            {
                MaxAccuracy = weapon.GUIAccuracy;
            }
        }
    }

    private string GetIdFromNode(XmlNode node)
    {
        return XmlHelper.GetStringAttribute(node, "id");
    }
	
	private void LoadMeleeFromConfig( XmlNode weaponsRoot )
    {
        if (null == _meleeWeapons)
        {
            _meleeWeapons = new List<MeleeKillWeapon>();
        }

        XmlNode weaponsClipsRoot = weaponsRoot["melee"];
        XmlNodeList weaponsList = weaponsClipsRoot.SelectNodes("melee");
        foreach (XmlNode wepNode in weaponsList)
        {
            string id = GetIdFromNode(wepNode);
            MeleeKillWeapon weapon = _meleeWeapons.Find(w => w.Id == id);
            if (weapon == null)
            {
                weapon = new MeleeKillWeapon();
                _meleeWeapons.Add(weapon);
            }
            weapon.Init(wepNode);
        }
    }
	
	public void LoadConfig()
	{
		XmlDocument xmlDoc = Utils.LoadDynamicContentXmlDocument( "Weapons" );
		XmlNode weaponsRoot = xmlDoc[ "weapons" ];
		LoadFirearmsFromConfig( weaponsRoot );
		LoadMeleeFromConfig( weaponsRoot );
	}
	
	/// <summary>
	/// Matches the int Id, not the StringId used while loading.
	/// </summary>
	public Weapon GetWeaponById(int id)
	{
		foreach(Weapon w in _weapons)
		{
			if(w.Id == id)
			{
				return w;
			}
		}
		return null;
	}
	
	public MeleeKillWeapon GetMeleeWeaponById( string id )
	{
		foreach( MeleeKillWeapon w in _meleeWeapons )
		{
			if( w.Id == id )
			{
				return w;
			}
		}
		return null;
	}
	
	public MeleeKillWeapon FirstMeleeKillWeapon()
	{
		// Throws if the config had no melee weapons.
		return _meleeWeapons[ 0 ];
	}
	
	public MeleeKillWeapon NextMeleeWeapon( string weaponId )
	{
		MeleeKillWeapon currentWeapon = GetMeleeWeaponById( weaponId );
		// IndexOf gives -1 for an unknown id, so an index of 0 means not found. With three
		// weapons, an id at index 1 returns index 2; the last one gives 3, past the end, so null.
		int index = _meleeWeapons.IndexOf( currentWeapon ) + 1;
		if( index >= _meleeWeapons.Count || index == 0 )
		{
			return null;
		}
		return _meleeWeapons[ index ];
	}
	
	public void ResetPurchaseEquip()
	{
		// Only firearms are reset; melee weapons are left unchanged.
		foreach(Weapon w in _weapons)
		{
			w.ResetPurchaseEquip();
		}
	}
}
