/*
 * Holds game tuning values read from a downloadable, A/B-tested XML config. Register makes the
 * file known to the config download system, and BootDevice calls it during Awake. Load later
 * parses the document named by LOCAL_FILENAME and fills the static properties and lists. Until
 * Load runs, these keep their defaults (0, or null). The expected layout is a dynamicConfig root
 * with a vars element of settings, plus a freeGiftRewards element of item entries.
 */
using System.Xml;

using Zenmetor.DynamicContentPipeline;
using Zenmetor.Localization;

public static class DynamicConfig
{
	/// <summary>
	/// The A/B key names the URL entry. LOCAL_FILENAME is both the cache name and what Load reads
	/// back, and DEFAULT_FILENAME is the bundled fallback.
	/// </summary>
	private const string AB_TESTING_KEY = "DynamicConfigUrl";
	public const string LOCAL_FILENAME = "DynamicConfig";
	private const string DEFAULT_FILENAME = "Assets/Configs/XML/DynamicConfig.xml";

	public static Utils.StoredList<int> ReviveCostHC;
	public static Utils.StoredList<int> SpecialReviveCostHC;
	public static Utils.StoredList<FreeGiftOffer.RewardedItem> FreeGiftRewardedItems;
	public static Utils.StoredList<string> FreeGiftIAPTriggers;

	public static void Register()
	{
		CustomConfigs.RegisterABTestedDownloadableFile(AB_TESTING_KEY, Utils.GetConfigsCachePath(LOCAL_FILENAME), DEFAULT_FILENAME);
	}

	public static int FacebookHCBonus { get; private set; }
	public static string FacebookAppLink { get; private set; }
	public static string FacebookAppIconLink { get; private set; }
	public static string FacebookChatLink { get; private set; }

	public static string ZenmetorChatLink { get; private set; }

	public static float ReviveAddTimeSec { get; private set; }
	public static float SpecialReviveAddTimeSec { get; private set; }
	public static float ReviveTimerSec { get; private set; }

	public static int EndlessGroundLevelLock { get; private set; }
	public static int EndlessSniperLevelLock { get; private set; }
	public static int EndlessCombinedLevelLock { get; private set; }
	public static int EndlessUnlockHcPrice { get; private set; }

	public static int FreeGiftOfferTime { get; private set; }
	public static int FreeGiftOffersCount { get; private set; }
	public static int FreeGiftMinLevel { get; private set; }
	public static int FreeGiftPopupLevel { get; private set; }

	public static string StoreSaleBadgeColor { get; private set; }

	public static string Violence { get; private set; }

	public static void Load()
	{
		XmlDocument config = Utils.LoadDynamicContentXmlDocument(LOCAL_FILENAME);
		// The indexer picks the first child element named dynamicConfig.
		LoadFromConfig(config["dynamicConfig"]);
	}
	
	private static void LoadFromConfig(XmlNode root)
	{
		// The five section loaders below all read from this one vars element.
		XmlNode node = root["vars"];
		LoadFacebookConfig(node);
		LoadZenmetorChatConfig(node);
		LoadReviveConfig(node);
		LoadEndlessConfig(node);
		LoadFreeGiftConfig(node);

		StoreSaleBadgeColor = XmlHelper.GetStringValue(node, "storeSaleBadgeColor");

		Violence = XmlHelper.GetStringValue(node, "violence");

		// Rewards come from a sibling element of vars, not from inside it.
		node = root["freeGiftRewards"];
		LoadFreeGiftRewards(node);
	}
	
	private static void LoadFacebookConfig(XmlNode node)
	{
		FacebookHCBonus = XmlHelper.GetIntValue(node, "facebookHCBonus");
		FacebookAppLink = XmlHelper.GetStringValue(node, "facebookAppLink");
		FacebookAppIconLink = XmlHelper.GetStringValue(node, "facebookAppIconLink");
		FacebookChatLink = XmlHelper.GetStringValue(node, "facebookChatLink");
	}
	
	private static void LoadZenmetorChatConfig(XmlNode node)
	{
		ZenmetorChatLink = XmlHelper.GetStringValue(node, "ZenmetorChatLink");
	}
	
	private static void LoadReviveConfig(XmlNode node)
	{
		ReviveAddTimeSec = XmlHelper.GetFloatValue(node, "reviveAddTimeSec");
		SpecialReviveAddTimeSec = XmlHelper.GetFloatValue(node, "specialReviveAddTimeSec");
		ReviveTimerSec = XmlHelper.GetFloatValue(node, "reviveTimerSec");
		
		ReviveCostHC = new Utils.StoredList<int>();
		// Numbered tags are read from 1 upward and stop at the first missing number. With
		// reviveCostHC1 and reviveCostHC2 present but no reviveCostHC3, the list holds two costs,
		// and a reviveCostHC4 after the gap is ignored. List index i-1 holds tag i.
		for (int i = 1; ; i++)
		{
			XmlNode tag = XmlHelper.FindTag(node, "reviveCostHC" + i);
			if (tag == null)
				break;
			ReviveCostHC.Add(XmlHelper.GetIntAttribute(tag, "value"));
		}
		
		SpecialReviveCostHC = new Utils.StoredList<int>();
		// Same scan for the special revive costs, starting again at 1.
		for (int i = 1; ; i++)
		{
			XmlNode tag = XmlHelper.FindTag(node, "specialReviveCostHC" + i);
			if (tag == null)
				break;
			SpecialReviveCostHC.Add(XmlHelper.GetIntAttribute(tag, "value"));
		}
	}
	
	private static void LoadEndlessConfig(XmlNode node)
	{
		EndlessGroundLevelLock = XmlHelper.GetIntValue(node, "endlessGroundLevelLock");
		EndlessSniperLevelLock = XmlHelper.GetIntValue(node, "endlessSniperLevelLock");
		EndlessCombinedLevelLock = XmlHelper.GetIntValue(node, "endlessCombinedLevelLock");
		EndlessUnlockHcPrice = XmlHelper.GetIntValue(node, "endlessUnlockHcPrice");
	}
	
	private static void LoadFreeGiftConfig(XmlNode node)
	{
		FreeGiftOfferTime = XmlHelper.GetIntValue(node, "freeGiftOfferTime");
		FreeGiftOffersCount = XmlHelper.GetIntValue(node, "freeGiftOffersCount");
		FreeGiftMinLevel = XmlHelper.GetIntValue(node, "freeGiftMinLevel");
		FreeGiftPopupLevel = XmlHelper.GetIntValue(node, "freeGiftPopupLevel");
		FreeGiftIAPTriggers = new Utils.StoredList<string>();
		// The relative XPath matches only the direct children of vars with this name, in document
		// order; if there are none, the list stays empty.
		XmlNodeList list = node.SelectNodes("freeGiftIAPTrigger");
		foreach (XmlNode nod in list)
		{
			FreeGiftIAPTriggers.Add(XmlHelper.GetStringAttribute(nod, "value"));
		}
	}
	
	private static void LoadFreeGiftRewards(XmlNode root)
	{
		XmlNodeList list = root.SelectNodes("item");
		
		// A new list replaces the old one on each Load, so items never pile up across reloads.
		FreeGiftRewardedItems = new Utils.StoredList<FreeGiftOffer.RewardedItem>();
		
		foreach(XmlNode item in list)
		{
			string store = XmlHelper.GetStringAttribute(item, "inStoreId");
			string name = XmlHelper.GetStringAttribute(item, "localizationNameId");
			// An empty id stays as empty text; any other id is looked up as a localized string in
			// the FreeGifts context.
			if (name != string.Empty)
			{
				name = Strings.GetParticularString("FreeGifts|localizationNameId", name);
			}
			string bottomText =XmlHelper.GetStringAttribute(item, "localizationBottomTextId");
			if (bottomText != string.Empty)
			{
				bottomText =Strings.GetParticularString("FreeGifts|localizationBottomTextId", bottomText);
			}
			FreeGiftRewardedItems.Add(new FreeGiftOffer.RewardedItem(store, name, bottomText));
		}
	}
}
