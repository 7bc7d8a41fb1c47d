/*
 * Loads per-melee-weapon kill reward tables from the "MeleeKillRewards" XML config during Awake,
 * keyed first by weapon id and then by reward type. After a kill, GetRandomRewardType makes a
 * cumulative-probability draw over the current weapon's table, GetRewardItemCount picks a
 * quantity, and ImplementReward credits the player. Every lookup uses the player's current melee
 * kill weapon id, and _rewards only exists once Awake has run.
 */
using System.Xml;
using System.Globalization;
using UnityEngine;
using System.Collections.Generic;

public class MeleeKillRewardManager : MonoBehaviour
{
	/// <summary>
	/// One entry of a weapon's table: the fixed amount (or the lower bound of a range), the upper
	/// bound, and this type's share of the cumulative draw.
	/// </summary>
	private class Reward
	{
		public int amount;
		public int amountMax;		//If this variable is bigger than 1, it's a range to generate the reward amount.
		public float probability;
	}
	
	/// <summary>
	/// Order matters: GetRandomRewardType walks indices 1 up to DK516 exclusive, so SoftCurrency
	/// and DK516 onward are never drawn, and inserting a value shifts which types are drawn.
	/// </summary>
	public enum Type
	{
		SoftCurrency,
		MedKit,
		Reactix,
		FlashBang,
		FragGrenade,
		ThrowingKnife,
		Nothing,
		DK516,
		Count
	}
	
	/// <summary>
	/// Outer key is the meleeWeaponId attribute. Each inner table holds SoftCurrency through
	/// Nothing, never DK516 or Count.
	/// </summary>
	private Dictionary< string, Dictionary< Type, Reward > > _rewards;
	
	private void Awake ()
	{
		_rewards = new Dictionary< string, Dictionary< Type, Reward > >();
		XmlDocument xmlDoc = Utils.LoadXMLConfigFromAssetBundleAsXML( "MeleeKillRewards" );
		XmlNode nodeData = (XmlNode)xmlDoc["meleeKillRewards"];
		XmlNodeList termsXMLList = nodeData.SelectNodes("meleeKillReward");
		foreach(XmlNode node in termsXMLList)
		{
			LoadData(node);
		}
	}
	
	private void LoadData(XmlNode node)
	{
		string id = XmlHelper.GetStringAttribute(node, "meleeWeaponId");
		// Add throws if two nodes share a meleeWeaponId, which aborts loading in Awake.
		_rewards.Add( id, new Dictionary< Type, Reward >() );
		Dictionary< Type, Reward > rewards = _rewards[ id ];
		//Soft currency
		rewards.Add( Type.SoftCurrency, new Reward() );
		rewards[ Type.SoftCurrency ].amount = int.Parse( node.Attributes["scAmountMin"].Value );
		// Only soft currency reads a maximum. Other types keep amountMax at 0, so
		// GetRewardItemCount returns their fixed amount.
		rewards[ Type.SoftCurrency ].amountMax = int.Parse( node.Attributes["scAmountMax"].Value );
		rewards[ Type.SoftCurrency ].probability = float.Parse( node.Attributes["scProbability"].Value, CultureInfo.InvariantCulture );
		//Medkit
		rewards.Add( Type.MedKit, new Reward() );
		rewards[ Type.MedKit ].amount = int.Parse( node.Attributes["medKitAmount"].Value );
		rewards[ Type.MedKit ].probability = float.Parse( node.Attributes["medKitProbability"].Value, CultureInfo.InvariantCulture );
		//Reactix
		rewards.Add( Type.Reactix, new Reward() );
		rewards[ Type.Reactix ].amount = int.Parse( node.Attributes["reactixAmount"].Value );
		rewards[ Type.Reactix ].probability = float.Parse( node.Attributes["reactixProbability"].Value, CultureInfo.InvariantCulture );
		//FlashBang
		rewards.Add( Type.FlashBang, new Reward() );
		rewards[ Type.FlashBang ].amount = int.Parse( node.Attributes["flashBangAmount"].Value );
		rewards[ Type.FlashBang ].probability = float.Parse( node.Attributes["flashBangProbability"].Value, CultureInfo.InvariantCulture );
		//FragGrenade
		rewards.Add( Type.FragGrenade, new Reward() );
		rewards[ Type.FragGrenade ].amount = int.Parse( node.Attributes["fragGrenadeAmount"].Value );
		rewards[ Type.FragGrenade ].probability = float.Parse( node.Attributes["fragGrenadeProbability"].Value, CultureInfo.InvariantCulture );
		//ThrowingKnife
		rewards.Add( Type.ThrowingKnife, new Reward() );
		rewards[ Type.ThrowingKnife ].amount = int.Parse( node.Attributes["throwingKnifeAmount"].Value );
		rewards[ Type.ThrowingKnife ].probability = float.Parse( node.Attributes["throwingKnifeProbability"].Value, CultureInfo.InvariantCulture );
		//Nothing
		rewards.Add( Type.Nothing, new Reward() );
		rewards[ Type.Nothing ].amount = 0;
		rewards[ Type.Nothing ].probability = float.Parse( node.Attributes["nothingProbability"].Value, CultureInfo.InvariantCulture );
	}
	
	public string GetCurrentMeleeWeapon()
	{
		return Singleton.Player.CurrMeleeKillWeapon.Id;
	}
	
	public Type GetRandomRewardType()
	{
		// The integer overload excludes 100, so the roll is 0.00 to 0.99 in steps of 0.01.
		float randomizedValue = UnityEngine.Random.Range(0, 100)/100f;
		float prob = 0f;
		
		string weaponId = GetCurrentMeleeWeapon();
		
		if( !_rewards.ContainsKey( weaponId ) )
		{
			return Type.Nothing;
		}
		
		Dictionary< Type, Reward > rewards = _rewards[ weaponId ];
		
		// Probabilities add up in enum order. With MedKit 0.1 and Reactix 0.2, a roll of 0.25
		// misses at 0.1 and hits Reactix at 0.3.
		for ( int i = 1; i < (int)(Type.DK516); ++i )
		{
			prob += rewards[(Type)i].probability;
			if( randomizedValue < prob )
			{
				return (Type)i;
			}
		}
		// Reached when the probabilities sum to no more than the roll.
		return Type.Nothing;
	}
	
	public int GetRewardItemCount( Type type )
	{
		string weaponId = GetCurrentMeleeWeapon();
		if( !_rewards.ContainsKey( weaponId ) )
		{
			return 0;
		}
		Dictionary< Type, Reward > rewards = _rewards[ weaponId ];
		if( !rewards.ContainsKey( type ) )
		{
			return 0;
		}
		
		Reward reward = rewards[ type ];
		if( reward.amountMax > 1 )
		{
			// The integer Range excludes its max, so the +1 makes amountMax reachable. For
			// example, min 5 and max 10 gives 5 to 10.
			int amount = UnityEngine.Random.Range( reward.amount, reward.amountMax + 1 );
			return amount;
		}
		else
		{
			return rewards[ type ].amount;
		}
	}
	
	public int ImplementReward( Type type, int softCurrencyAmount )
	{
		string weaponId = GetCurrentMeleeWeapon();
		if( !_rewards.ContainsKey( weaponId ) )
		{
			return 0;
		}
		Dictionary< Type, Reward > rewards = _rewards[ weaponId ];
		// The credit comes before the type check, so the passed soft currency is added for any
		// type once the weapon is known.
		Singleton.Player.AddSoftCurrency( softCurrencyAmount, Player.CurrencySource.MeleeKill, "MeleeKill Reward", "CREDIT_SC", null );
		if( !rewards.ContainsKey( type ) )
		{
			return 0;
		}
		
		// Uses the stored fixed amount, not a value from GetRewardItemCount. Soft currency arrives
		// only through the parameter above.
		int amount = rewards[ type ].amount;
		
		switch( type )
		{
		case Type.SoftCurrency:
			break;
		case Type.MedKit:
			Singleton.Player.AddMedkits( amount );
			break;
		case Type.Reactix:
			Singleton.Player.ChangeReactixCount( amount );
			break;
		case Type.FlashBang:
			Singleton.Player.AddGrenades( "0", amount );
			break;
		case Type.FragGrenade:
			Singleton.Player.AddGrenades( "1", amount );
			break;
		case Type.ThrowingKnife:
			Singleton.Player.ThrowingKnivesAmount = Singleton.Player.ThrowingKnivesAmount + amount;
			break;
		case Type.Nothing:
		default:
			break;
		}
		
		// Every path returns 0.
		return 0;
	}
}
