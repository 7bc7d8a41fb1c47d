/*
 * An immutable description of one mission, parsed from the attributes of one XML element. The
 * constructor handles two layouts. Regular templates read every attribute through the indexer, so
 * a missing attribute throws. Try-before-buy templates read their extra fields through XmlHelper
 * and set the mission type themselves. Any field that a branch does not assign keeps its
 * initializer, for example the empty strings and arrays or the 0.25 sale.
 */
using System;
using System.Xml;

public class MissionTemplate
{ 
	public readonly string id = string.Empty;
	public readonly string sceneID = string.Empty;
	public readonly string recommendedWeaponId = string.Empty;
	public readonly string loadingScreenPath = string.Empty;
	public readonly int zoneID;
	public readonly Difficulty.Type diffType;
	public readonly ObjectiveType objType;
	/// <summary>
	/// The constructor always overwrites this through IsRequired.
	/// </summary>
	public readonly bool isRequired = true;
	public readonly int chapterID;
	public readonly string missionName = string.Empty;
	public readonly string descriptionName = string.Empty;
	public readonly string goalName = string.Empty;
	public readonly MissionType missionType;
	public readonly int scRewardWin;
	public readonly int scRewardLose;
	public readonly int xpRewardWin;
	public readonly string targetNameFirst = string.Empty;
	public readonly string targetNameLast = string.Empty;
	public readonly string waveSet = string.Empty;
	public readonly string skype = string.Empty;
	public readonly string script = string.Empty;
	public readonly string[] soundIntro = new string[0];
	public readonly string[] soundOutro = new string[0];
	public readonly string textStart = string.Empty;
	
	public readonly string playHavenName = string.Empty;

	//try before buy
	public readonly string tryBeforeBuyPositionId = string.Empty;
	public readonly string[] tryBeforeBuyWeaponIds = new string[0];
	/// <summary>
	/// Only try-before-buy templates overwrite this, so regular templates keep 0.25.
	/// </summary>
	public readonly float tryBeforeBuySale = 0.25f;
	public readonly int tryBeforeBuyOldPrice;
	/// <summary>
	/// Stays at its default unless both a start and an end are given.
	/// </summary>
	public readonly ShopOverride.Override.Timing tryBeforeBuyTiming;
	
	public readonly string tryBeforeBuyBadgeType = string.Empty;
	public readonly string tryBeforeBuySaleText = string.Empty;

	public MissionTemplate(XmlNode node, bool isTryBeforeBuy)
	{
		// The indexer returns null for a missing attribute, so reading .Value throws. Int32.Parse
		// and Enum.Parse also throw on text they cannot convert.
		id = node.Attributes["id"].Value;
		sceneID = node.Attributes["sceneID"].Value;
		zoneID = Int32.Parse(node.Attributes["zoneID"].Value);
		waveSet = node.Attributes["waveSet"].Value;
		objType = (ObjectiveType)Enum.Parse(typeof(ObjectiveType), node.Attributes["objectiveType"].Value);
		diffType = (Difficulty.Type)Enum.Parse(typeof(Difficulty.Type), node.Attributes["difficultyType"].Value);
		loadingScreenPath = node.Attributes["loadingScreen"].Value;
		
		chapterID = Int32.Parse(node.Attributes["chapterID"].Value);
		missionName = node.Attributes["missionName"].Value;
		descriptionName = node.Attributes["descriptionName"].Value;
		goalName = node.Attributes["goalName"].Value;
		
		scRewardWin = Int32.Parse(node.Attributes["scRewardWin"].Value);
		scRewardLose = Int32.Parse(node.Attributes["scRewardLose"].Value);
		xpRewardWin = Int32.Parse(node.Attributes["xpRewardWin"].Value);

		if (!isTryBeforeBuy)
		{
			// The required attribute set differs between the branches. Regular templates also need
			// missionType, targetName, recommendedWeaponId, skype, script, textStart and
			// PlayHavenName.
			missionType = (MissionType)Enum.Parse(typeof(MissionType), node.Attributes["missionType"].Value);
			isRequired = IsRequired(missionType);

			string currentTargetName = node.Attributes["targetName"].Value;
			// "A B" gives first "A" and last "B". One word or three words leave both empty, so
			// GetRandomBossName falls back to the location's names.
			string[] tokens = currentTargetName.Split(' ');
			if (tokens.Length == 2)
			{
				targetNameFirst = tokens[0];
				targetNameLast = tokens[1];
			}

			recommendedWeaponId = node.Attributes["recommendedWeaponId"].Value;
			
			skype =  node.Attributes["skype"].Value;
			script = node.Attributes["script"].Value;
			// Sound lists are optional, unlike the other attributes in this branch.
			soundIntro = ReadStringArray(node, "soundIntro");
			soundOutro = ReadStringArray(node, "soundOutro");
			textStart =  node.Attributes["textStart"].Value;
			
			playHavenName = node.Attributes["PlayHavenName"].Value;
		}
		else
		{
			// The type is forced here, and IsRequired returns true for it.
			missionType = MissionType.TryBeforeBuy;
			isRequired = IsRequired(missionType);

			tryBeforeBuyPositionId = XmlHelper.GetStringAttribute(node, "idPositionAfter");
			// Commas split the IDs without trimming, so "a, b" gives "a" and " b".
			tryBeforeBuyWeaponIds = XmlHelper.GetStringAttribute(node, "weaponsID").Split(',');
			tryBeforeBuySale = XmlHelper.GetFloatAttribute(node, "sale");

			string strOldPrice = XmlHelper.GetStringAttribute(node, "oldPrice");
			// An empty or absent price becomes 0.
			tryBeforeBuyOldPrice = string.IsNullOrEmpty(strOldPrice) ? 0 : int.Parse(strOldPrice);

			tryBeforeBuyBadgeType = XmlHelper.GetStringAttribute(node, "badgeType");
			tryBeforeBuySaleText = XmlHelper.GetStringAttribute(node, "saleText");

			string strStart = XmlHelper.GetStringAttribute(node, "start");
			string strEnd = XmlHelper.GetStringAttribute(node, "end");
			
			// The timing is only created when both bounds are non-empty.
			if (strStart.Length > 0 && strEnd.Length > 0)
			{
				tryBeforeBuyTiming = new ShopOverride.Override.Timing();
				tryBeforeBuyTiming.strStart = strStart;
				tryBeforeBuyTiming.strEnd = strEnd;
			}
		}
	}

	private string[] ReadStringArray(XmlNode node, string attributeName)
	{
		XmlAttribute attribute = node.Attributes[attributeName];
		if (attribute == null)
		{
			return new string[0];
		}

		// "x,y" gives two entries, and an empty value gives one empty string.
		return attribute.Value.Split(',');
	}

	private bool IsRequired(MissionType type)
	{
		// Only Bonus and Optional missions count as not required.
		return type != MissionType.Bonus && type != MissionType.Optional;
	}
}
