/*
 * Picks, times and applies killing-spree bonuses whose duration, odds, icon and text come from an
 * XML config, chosen in Init by whether the active mission is an endless special.
 * ApplyRandomBonus, ApplyBonus and ApplyOrbitalStrike all go through ImplementBonus, which sets
 * the current type, starts a ManualTimer, saves first-time collection, shows the HUD panel and
 * triggers the REACTIX or ORBITAL_STRIKE effect. Update must run each frame to advance the timer.
 * When the timer ends, OnTimerFinished clears the current type, so GetScoreMultiplier falls back
 * to 1. Init must run before any bonus is applied.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System;

public class KillingSpreeBonusesManager
{
	public enum Type
	{
		DOUBLE_DAMAGE,
		IMMUNE_TO_DAMAGE,
		REACTIX,
		UNLIMITED_AMMO,
		SCORE_x2,
		SCORE_x3,
		SCORE_x5,
		ORBITAL_STRIKE,
		NONE
	}
	
	private class Bonus
	{
		public float duration;
		public float probability;
		public string icon = string.Empty;
		public string localizationID = string.Empty;
	}
	
	private Dictionary<Type, Bonus> _bonuses = new Dictionary<Type, Bonus>();
	private ManualTimer _bonusTimer;
	/// <summary>
	/// Set of bonus types the player has ever received. It is saved under COLLECTED_BONUSES and
	/// restored in Init; only the keys matter.
	/// </summary>
	private XmlDictionary<Type, bool> _wasBonusCollected;
	private Type _currentBonusType = Type.NONE;

    private string COLLECTED_BONUSES = "KillingSpree.WasBonusCollected";
	
	public Type CurrentBonus
	{
		get {return _currentBonusType; }
	}
	
	public void Init()
	{
		XmlDocument xmlDoc = null;
		if( Singleton.MissionManager.ActiveMission.IsEndlessSpecial )
		{
			xmlDoc = Utils.LoadDynamicContentXmlDocument( "SpecialKillingSpreeBonuses" );
		}
		else
		{
			xmlDoc = Utils.LoadXMLConfigFromAssetBundleAsXML( "KillingSpreeBonuses" );
		}
		XmlNode nodeData = xmlDoc["KillingSpreeBonuses"];
		XmlNodeList bonusesList = nodeData.SelectNodes("bonus");
		foreach(XmlNode node in bonusesList)
		{
			LoadData(node);
		}				
		_wasBonusCollected = StorageHelper.ReadXml<XmlDictionary<Type, bool>>( COLLECTED_BONUSES, null );
		if( null == _wasBonusCollected )
		{
			_wasBonusCollected = new XmlDictionary<Type, bool>();
		}
	}
	
	private void LoadData(XmlNode node)
	{
		Bonus bonus = new Bonus();
		bonus.icon = XmlHelper.GetStringAttribute(node, "icon");
		bonus.duration = XmlHelper.GetFloatAttribute(node, "duration");
		bonus.probability = XmlHelper.GetFloatAttribute(node, "probability");
		bonus.localizationID = XmlHelper.GetStringAttribute(node, "localizationID");
		string status = XmlHelper.GetStringAttribute(node, "type");
		// Enum.Parse throws on a type name that is not in Type, and Add below throws if the config
		// lists the same type twice.
		Type type = (Type)Enum.Parse(typeof (Type), status);
		_bonuses.Add(type, bonus);
	}
	
	public void Update()
	{
		if( World.IsPaused )
		{
			return;	
		}
		
		if( null != _bonusTimer )
		{
			World.HUD.BonusPanel.SetTime( Time.deltaTime );
			// Time.deltaTime is scaled by Time.timeScale. Dividing it back out makes the bonus
			// last its configured duration in real seconds, even while the game runs slowed down.
			_bonusTimer.Update( Time.deltaTime / Time.timeScale );
		}
	}
	
	private Type GetRandomBonusType()
	{
		// Cumulative walk: with DOUBLE_DAMAGE 0.2 and IMMUNE_TO_DAMAGE 0.1, a roll of 0.25 passes
		// 0.2 and falls under 0.3, so it gives IMMUNE_TO_DAMAGE. Every type except NONE needs a
		// config entry or the lookup below throws. If the odds add up to less than the roll, NONE
		// is returned.
		float randomValue = UnityEngine.Random.Range(0.0f, 1.0f);
		float prob = 0.0f;
		foreach (Type type in Enum.GetValues(typeof(Type)))
		{
			if( Type.NONE == type )
			{
				continue;	
			}
			
			prob += _bonuses[ type ].probability;
			if( randomValue < prob )
			{			
				//Reduce orbital strike pobability on peace time.
				//If this random is unsuccessful, generate a bonus again.
				if( World.PeaceTime && Type.ORBITAL_STRIKE == type )
				{
					return GetRandomBonusType();
				}
				return type;
			}
		}
		
		return Type.NONE;
	}

    private void UpdateCollectedBonuses(Type type)
    {
        if (_wasBonusCollected.ContainsKey(type))
        {
            return;
        }
        _wasBonusCollected.Add(type, true);
        StorageManagerCached.WriteCached(COLLECTED_BONUSES, _wasBonusCollected);
        // Completion is reported only on the call that adds the last missing non-NONE type,
        // because types already collected return early above.
        foreach (Type t in Enum.GetValues(typeof(Type)))
        {
            if (t != Type.NONE && !_wasBonusCollected.ContainsKey(t))
            {
                return;
            }
        }
        SocialHelper_KillingSpree.CollectAllBonusTypes();
    }
	
	private void ImplementBonus(Type type, Unit unit)
	{
		// Types with no config entry are ignored: no timer, HUD or state change.
		if( !_bonuses.ContainsKey(type) )
		{
			return;	
		}
		
		//Start timer.
		Bonus bonus = _bonuses[type];
		_currentBonusType = type;
		// A new timer replaces any running one. The old timer is no longer updated, so its finish
		// callback never fires and the new bonus takes over.
		_bonusTimer = new ManualTimer();
		_bonusTimer.Start( bonus.duration );
		_bonusTimer.OnTimerFinished = OnTimerFinished;

        UpdateCollectedBonuses(type);

		//Hud position
		Vector2? position = null != unit ? (Vector2?)new Vector2(0, 0) : null;
		if( null != unit )
		{
			Vector3 posV3 = new Vector3();
			HUD_Utils.WorldToHUD( unit.transform.position, ref posV3 );
		}
		
		//Show Hud.
		World.HUD.BonusPanel.ShowWithIcon( bonus.icon, bonus.duration, position, bonus.localizationID);	
		
		World.PlayerController.Sound.PlayEndlessBonusCollected();
		
		//Implement bonus
		if( Type.REACTIX == type )
		{
			//Invoke usage of reactix.
			World.Instance.StartUsingReactix( (int)bonus.duration, true );
		}
		if( Type.ORBITAL_STRIKE == type )
		{
			DoOrbitalStrike();
		}
	}
	
	/// <summary>
	/// Only the three score bonuses change scoring; any other bonus, or none, gives 1.
	/// </summary>
	public int GetScoreMultiplier()
	{
		switch( _currentBonusType )
		{
		case Type.SCORE_x2:
			return 2;
		case Type.SCORE_x3:
			return 3;
		case Type.SCORE_x5:
			return 5;
		default:
			break;
		}
		return 1;
	}
	
	public void ApplyBonus(Type type, Unit unit)
	{
		ImplementBonus( type, unit );
	}
	
	/// <summary>
	/// A NONE roll is passed through as is; when NONE has no config entry, ImplementBonus does
	/// nothing with it.
	/// </summary>
	public Type ApplyRandomBonus(Unit unit)
	{
		Type type = GetRandomBonusType();
		ApplyBonus( type, unit );
		return type;
	}

    /// <summary>
    /// Forces an orbital strike, skipping both the random roll and the peace-time reroll.
    /// </summary>
    public Type ApplyOrbitalStrike(Unit unit)
    {
        Type type = Type.ORBITAL_STRIKE;
        ImplementBonus(type, unit);
        return type;
    }
	
	private void OnTimerFinished()
	{
		_bonusTimer = null;
		_currentBonusType = Type.NONE;
		World.HUD.BonusPanel.Hide();
	}
	
	private void DoOrbitalStrike()
	{
		SocialHelper_KillingSpree.CollectHelicopterCall();
		Helicopter.Spawn();	
	}
	
}
