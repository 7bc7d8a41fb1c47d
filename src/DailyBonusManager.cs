/*
 * Loads a per-day bonus table from the "DailyBonus" XML config, picks the reward for the streak of
 * unclaimed consecutive days that DailyBonus reports, grants it and builds the popups that
 * announce it. BonusesInfo reads nodes day1, day2 and so on into BonusInfo entries, each holding a
 * main and an alternate OneBonusInfo, and GetDayBonusInfo chooses between the two.
 * CheckToGetDailyBonus maps the streak onto the table, acknowledges the claim and passes the
 * chosen bonus to TakeBonus, which credits currency, stars or an item and returns the popup
 * windows. CheckNewDayForInformationScreen and ShowInfoPopUpForcibly show the table itself through
 * DailyBonusPopup.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class DailyBonusManager : MonoBehaviour
{
	/// <summary>
	/// NoSet marks a bonus whose type text matched none of the known values.
	/// </summary>
	public enum BonusType
	{
		NoSet,
		SC,
		HC,
		Item,
		Stars
	}

	/// <summary>
	/// One reward option. _count stays text and is parsed with int.Parse only when SC, HC or Stars
	/// are granted.
	/// </summary>
	public struct OneBonusInfo
	{
		public BonusType _bonusType;
		public string _count;
		public string _prefab;
		public string _bigPrefab;
		public string _inStoreId;
		public string _localizationTextId;

		/// <summary>
		/// Type matching ignores case; "star" and "stars" both give Stars, and any other text
		/// leaves NoSet. A non-empty localizationTextId is resolved here, so _localizationTextId
		/// holds display text rather than an id.
		/// </summary>
		public OneBonusInfo(string bonusType, string count, string prefab, string bigPrefab, string inStoreId, string localizationTextId)
		{
			_bonusType = BonusType.NoSet;
			if (bonusType.ToLower().Equals("sc"))
				_bonusType = BonusType.SC;
			if (bonusType.ToLower().Equals("hc"))
				_bonusType = BonusType.HC;
			if (bonusType.ToLower().Equals("item"))
				_bonusType = BonusType.Item;
			if (bonusType.ToLower().Equals("star"))
				_bonusType = BonusType.Stars;
			if (bonusType.ToLower().Equals("stars"))
				_bonusType = BonusType.Stars;
			_count = count;
			_prefab = prefab;
			_bigPrefab = bigPrefab;
			_inStoreId = inStoreId;
			if (localizationTextId.Equals(string.Empty))
				_localizationTextId = string.Empty;
			else
				_localizationTextId = Zenmetor.Localization.Strings.GetString(localizationTextId);
		}

		/// <summary>
		/// Label order: the localized text when set, then a weapon item's localized short name,
		/// then the raw count for other items; currencies and stars get a "+" prefix, so count "50"
		/// shows "+50".
		/// </summary>
		public string GetCountText()
		{
			if (!_localizationTextId.Equals(string.Empty))
				return _localizationTextId;
			else
				if (_bonusType == BonusType.Item)
				{
					// IsWeaponItem has already confirmed that the shop item is a WeaponShopItem,
					// so the cast below yields a weapon.
					if (BonusInfo.IsWeaponItem(this))
						return Zenmetor.Localization.Strings.GetString((Singleton.ShopConfig.FindItemById(_inStoreId) as WeaponShopItem).ShortNameId);
					else
                        return this._count;
				}
				else
					return "+" + this._count;
		}
	}

	/// <summary>
	/// One day's config entry: the main bonus comes from attributes such as bonusType and count,
	/// the alternate from their "alternate"-prefixed counterparts.
	/// </summary>
	public struct BonusInfo
	{
		public int _dayNum;
		public OneBonusInfo _mainBonus;
		public OneBonusInfo _alternateBonus;

		public BonusInfo(int daynum, XmlNode bonusNode)
		{
			_dayNum = daynum;
			_mainBonus = new OneBonusInfo(XmlHelper.GetStringAttribute(bonusNode,"bonusType"),
                                          XmlHelper.GetStringAttribute(bonusNode,"count"),
                                          XmlHelper.GetStringAttribute(bonusNode,"prefab"), 
                                          XmlHelper.GetStringAttribute(bonusNode,"bigPrefab"),
                                          XmlHelper.GetStringAttribute(bonusNode,"inStoresId"),
                                          XmlHelper.GetStringAttribute(bonusNode,"localizationId"));
			_alternateBonus = new OneBonusInfo(XmlHelper.GetStringAttribute(bonusNode,"alternateBonusType"),
                                          XmlHelper.GetStringAttribute(bonusNode,"alternateCount"),
                                          XmlHelper.GetStringAttribute(bonusNode, "alternatePrefab"), 
                                          XmlHelper.GetStringAttribute(bonusNode, "alternateBigPrefab"),
                                          XmlHelper.GetStringAttribute(bonusNode,"alternateInStoresId"),
                                          XmlHelper.GetStringAttribute(bonusNode, "alternateBonusLocalizationId"));
			// Validation runs after both bonuses are built because it may swap them.
			CheckBonusesPairValide();
		}

		/// <summary>
		/// True only for Item bonuses whose shop lookup gives a WeaponShopItem; an unknown id is
		/// logged and yields false.
		/// </summary>
		public static bool IsWeaponItem(OneBonusInfo bi)
		{
			if (bi._bonusType != BonusType.Item)
				return false;

			ShopConfigItem sci = Singleton.ShopConfig.FindItemById(bi._inStoreId);
			if (sci == null)
				Debug.LogError("BonusInfo: Error itemID '" + bi._inStoreId + "'");

			return (sci as WeaponShopItem) != null;
		}

		public static bool IsBonusWeaponItemPurchased(OneBonusInfo bi)
		{
			if (!IsWeaponItem(bi))
				return false;

			ShopConfigItem sci = Singleton.ShopConfig.FindItemById(bi._inStoreId);
			WeaponShopItem wsci = sci as WeaponShopItem;
			return wsci.IsPurchaised();
		}
		/// <summary>
		/// When main has no type the alternate is promoted into main. The checks then log the first
		/// problem found and stop: no bonus at all, a weapon main without a typed non-weapon
		/// alternate, or an item id absent from the shop config. The entry is kept either way.
		/// </summary>
		void CheckBonusesPairValide()
		{
			if (_mainBonus._bonusType == BonusType.NoSet)
			{
				OneBonusInfo tmpBonus = _mainBonus;
				_mainBonus = _alternateBonus;
				_alternateBonus = tmpBonus;
			}
			
			if (_mainBonus._bonusType == BonusType.NoSet)
			{
				Debug.LogError("Have no bonuses for " + _dayNum.ToString() + " day");
				return;
			}
			
			// A weapon main needs a real non-weapon alternate because GetDayBonusInfo falls back
			// to the alternate once that weapon is purchased.
			if (IsWeaponItem(_mainBonus) && (IsWeaponItem(_alternateBonus) || (_alternateBonus._bonusType == BonusType.NoSet)))
			{
				Debug.LogError("Wrong alternate bonus for " + _dayNum.ToString() + " day");
				return;
			}
			
			if (_mainBonus._bonusType == BonusType.Item && Singleton.ShopConfig.FindItemById(_mainBonus._inStoreId) == null)
			{
				Debug.LogError("Wrong main itemID for " + _dayNum.ToString() + " day");
				return;
			}
			
			if (_alternateBonus._bonusType == BonusType.Item && Singleton.ShopConfig.FindItemById(_alternateBonus._inStoreId) == null)
			{
				Debug.LogError("Wrong alternate itemID for " + _dayNum.ToString() + " day");
				return;
			}
		}
	}


	/// <summary>
	/// The full bonus table, one BonusInfo per configured day in day order.
	/// </summary>
	public struct BonusesInfo
	{
		public List<BonusInfo> _daysInfo;

		/// <summary>
		/// nouseparam is not read; each call reloads the config.
		/// </summary>
		public BonusesInfo(float nouseparam)
		{
			_daysInfo = new List<BonusInfo>();
			_daysInfo.Clear();
			XmlDocument xmlDoc =  Utils.LoadXMLConfigFromAssetBundleAsXML("DailyBonus");
			// Days are numbered from 1 and read until the first missing dayN node, so day1, day2
			// and day4 give a two-day table.
			int day = 1;
			for(;;)
			{
				XmlNodeList nodes = xmlDoc.SelectNodes("daily_bonus/day" + day.ToString());
				if (nodes == null)
					break;
				if (nodes.Count <= 0)
					break;
				_daysInfo.Add(new BonusInfo(day,nodes[0]));
				day++;
			}
		}

		/// <summary>
		/// Returns the requested side unless it is a weapon the player already owns or has no type;
		/// then the other side is returned. Example: main is a purchased weapon and isAlternate is
		/// false, so the alternate comes back.
		/// </summary>
		public OneBonusInfo GetDayBonusInfo(BonusInfo info, bool isAlternate)
		{
			if (isAlternate)
			{
				if (BonusInfo.IsWeaponItem(info._alternateBonus) && BonusInfo.IsBonusWeaponItemPurchased(info._alternateBonus))
				{
					return info._mainBonus;
				}
				if (info._alternateBonus._bonusType == BonusType.NoSet)
				{
					return info._mainBonus;
				}
				return info._alternateBonus;
			}
			else
			{
				if (BonusInfo.IsWeaponItem(info._mainBonus) && BonusInfo.IsBonusWeaponItemPurchased(info._mainBonus))
				{
					return info._alternateBonus;
				}
				if (info._mainBonus._bonusType == BonusType.NoSet)
				{
					return info._alternateBonus;
				}
				return info._mainBonus;
			}
		}

		/// <summary>
		/// Null when the day number is not in the table.
		/// </summary>
		public OneBonusInfo? GetDayBonusInfo(int daynum, bool isAlternate)
		{
			foreach(BonusInfo info in _daysInfo)
			{
				if (daynum == info._dayNum)
					return GetDayBonusInfo(info,isAlternate);
			}
			return null;
		}

	}


	/// <summary>
	/// Zero means there is nothing to claim; every caller here treats it so.
	/// </summary>
	static int DailyBonus_GetConsecutiveDays()
	{
		int currentDays = -1;
		currentDays = DailyBonus.GetUnclaimedConsecutiveDays();
		return currentDays;
	}

	static void DailyBonus_Acknowledge()
	{
		DailyBonus.Acknowledge();
	}

	static int DailyBonus_GetDailyBonusData_ConsequtiveDays()
	{
		return DailyBonus.GetUnclaimedConsecutiveDays();
	}

	/// <summary>
	/// Any non-zero streak, negative included, counts as a bonus.
	/// </summary>
	public static bool HasPlayerABonus()
	{
		return 0 != DailyBonus_GetConsecutiveDays();
	}

    /// <summary>
    /// Shows the table popup when the streak is non-zero and the stored day key differs from
    /// today's, then stores today's key; nothing happens during the tutorial.
    /// </summary>
    public static void CheckNewDayForInformationScreen()
    {
		if (null != Singleton.Tutorial &&
		    Singleton.Tutorial.InProgress)
		{
			return;
		}
        int currendDayForInformationScreen = DailyBonus_GetConsecutiveDays();
        if (currendDayForInformationScreen == 0)
			return;

		// Day key is year*1000 plus day of year, e.g. day 33 of year Y gives Y*1000+33, distinct
		// for each UTC day and rising across years.
		int todayDayNum = DateTime.UtcNow.Year*1000 + DateTime.UtcNow.DayOfYear;
		// Defaulting to yesterday's key makes the very first check show the popup.
		int lastday = StorageHelper.ReadInt("DailyBonusDayForInformationScreen", todayDayNum - 1);
        if (lastday != todayDayNum)
        {
            ShowPopUp(currendDayForInformationScreen);
            StorageManagerCached.WriteCached("DailyBonusDayForInformationScreen", todayDayNum); 
        }
    }

    /// <summary>
    /// Returns null when there is nothing to claim, otherwise the popups built for the granted
    /// reward.
    /// </summary>
    public static List<PopupWindow> CheckToGetDailyBonus()
	{
        int currendDayForInformationScreen = DailyBonus_GetConsecutiveDays();
        if (currendDayForInformationScreen == 0)
            return null;
		
        BonusesInfo	binfo = new BonusesInfo(0);
		int maxDay = binfo._daysInfo.Count;
		// The streak wraps around the table: with 7 days a streak of 9 gives day 2, and since 9 >
		// 7 the alternate side is asked for; every streak past the first cycle uses alternates.
		int day = (currendDayForInformationScreen - 1) % maxDay + 1;
		bool isAlternate = currendDayForInformationScreen > maxDay;
		OneBonusInfo? oneBonusInfoNullable = binfo.GetDayBonusInfo(day,isAlternate);
		OneBonusInfo? oneBonusInfoNaNNotNullable = binfo.GetDayBonusInfo(day,true);
		if ((!oneBonusInfoNullable.HasValue) || (!oneBonusInfoNullable.HasValue) || (!oneBonusInfoNaNNotNullable.HasValue) || (!oneBonusInfoNaNNotNullable.HasValue))
		{
			Debug.LogError("Error DailyBonus on day " + currendDayForInformationScreen);
		}

		OneBonusInfo oneBonusInfo = oneBonusInfoNullable.Value;

		DailyBonus_Acknowledge();
        return TakeBonus(oneBonusInfo, currendDayForInformationScreen);
	}
	
    /// <summary>
    /// Grants the bonus by type and returns its popups; a NoSet bonus adds none and is logged
    /// below.
    /// </summary>
    private static List<PopupWindow> TakeBonus(OneBonusInfo oneBonusInfo, int ConsecutiveDaysCount)
	{
		List<PopupWindow> popupWindows = new List<PopupWindow>();
		switch(oneBonusInfo._bonusType)
		{
		case BonusType.HC:
            Singleton.Player.AddHardCurrency(int.Parse(oneBonusInfo._count), Player.CurrencySource.DailyBonus, "CREDIT_IN_GAME_AWARD", "Daily Bonus", null);
			Analytics.DailyBonusGiven(ConsecutiveDaysCount.ToString(),"HardCurrency: +" + oneBonusInfo._count);
			popupWindows.Add(ShowRewardPopup(oneBonusInfo));
			break;
		case BonusType.SC:
            Singleton.Player.AddSoftCurrency(int.Parse(oneBonusInfo._count), Player.CurrencySource.DailyBonus, "Daily Bonus", "CREDIT_SC", null);
			Analytics.DailyBonusGiven(ConsecutiveDaysCount.ToString(),"SoftCurrency: +" + oneBonusInfo._count);
			popupWindows.Add(ShowRewardPopup(oneBonusInfo));
			break;
		case BonusType.Stars:
				// This is the room left in the club: with a maximum of 10 and 8 held, a bonus of 5
				// is cut to 2.
				int currentStarCount = Singleton.FrequentKillerClub.MaxStarsCount - Singleton.FrequentKillerClub.StarsCount;
				int oneBonusInfoCount = int.Parse(oneBonusInfo._count);

				if (oneBonusInfoCount > currentStarCount)
					oneBonusInfoCount = currentStarCount;

                Singleton.FrequentKillerClub.AddStars(oneBonusInfoCount);

				// The clamped amount is written into this by-value copy so analytics and the popup
				// show what was really added.
				oneBonusInfo._count = oneBonusInfoCount.ToString();

			Analytics.DailyBonusGiven(ConsecutiveDaysCount.ToString(),"Stars: +" + oneBonusInfo._count);
				
				popupWindows.Add(ShowRewardPopup(oneBonusInfo));
			// The club card may be null when it was already shown, so the list can hold a null
			// entry.
			popupWindows.Add(ShowFrequentKillerClubCard());
			break;
		// Weapons are given and equipped; any other shop item is handled as a ConsumableShopItem.
		case BonusType.Item:
			ShopConfigItem gi = Singleton.ShopConfig.FindItemById(oneBonusInfo._inStoreId);
			
			if ((gi as WeaponShopItem) != null)
			{
				(gi as WeaponShopItem).Give();
				(gi as WeaponShopItem).Equip();
			}
			else
			{
				(gi as ConsumableShopItem).Give();
				(gi as ConsumableShopItem).Equip();
			}
			Analytics.DailyBonusGiven(ConsecutiveDaysCount.ToString(),"RewardedItem NameId: " + gi.nameId);
			popupWindows.Add(ShowRewardPopup(oneBonusInfo));
			break;
		default:
			break;
		}
		
		// The list stays empty only for a type the switch did not handle.
		if (popupWindows.Count == 0)
		{
			Debug.LogError("Unknown DailyBonus rewarded item in day " + ConsecutiveDaysCount.ToString());
		}
		return popupWindows;
	}

	/// <summary>
	/// Returns null if the club popup was already shown; otherwise the popup has no close button
	/// and its FrequentKillerClubPopup closes it through pw.Close.
	/// </summary>
	static PopupWindow ShowFrequentKillerClubCard()
	{
		if (FrequentKillerClubPopup.IsAlreadyShowed)
        {
			return null;
        }

		
		string prefabname = "Assets/GUI/Prefabs/FrequentKillerClub/FrequentKillerClub.prefab";
		GameObject go = Utils.LoadAndInstantiateFromAssetBundles(prefabname);
		PopupWindow pw = PopupsManager.CreatePopupWindow(string.Empty, go, true);
		pw.RemoveCloseButton();
        FrequentKillerClubPopup fkcp = go.GetComponent<FrequentKillerClubPopup>();
        fkcp.Init(pw.Close);
		return pw;
	}

	/// <summary>
	/// The bonus's big prefab is placed at the card's icon anchor with zero local offset, the label
	/// comes from GetCountText, and a sound plays when the popup comes to the top.
	/// </summary>
	private static PopupWindow ShowRewardPopup(OneBonusInfo oneBonusInfo)
	{
		string prefabname = "Assets/GUI/Prefabs/DailyBonus/DailyBonusReward.prefab";
		GameObject go = Utils.LoadAndInstantiateFromAssetBundles(prefabname);

		GameObject goBig = Zenmetor.AssetBundles.AssetBundles.Load(oneBonusInfo._bigPrefab) as GameObject;
		GameObject goBigInstance = UnityEngine.Object.Instantiate(goBig) as GameObject;

		DailyBonusReward dbr = go.GetComponent<DailyBonusReward>();
		dbr.TodaysBonusNumber.Text = oneBonusInfo.GetCountText();
		goBigInstance.transform.parent = dbr.TodaysBonusIconOffset.transform;
		goBigInstance.transform.localPosition = Vector3.zero;
		PopupWindow pw = PopupsManager.CreatePopupWindow(string.Empty, string.Empty, go, null, true);

		pw.AddOnOnTopDelegate((() => 
			{
	           Singleton.GlobalSound.Play("Assets/Sounds/Player/frequent_killer_club_card.wav");
	        }));
        
		return pw;
	}

    /// <summary>
    /// Ignores the stored day key; a streak of zero or less is shown as day 1.
    /// </summary>
    public static void ShowInfoPopUpForcibly()
    {
    	int consecutiveDaysCount = DailyBonus_GetDailyBonusData_ConsequtiveDays();
    	ShowPopUp(consecutiveDaysCount <= 0 ? 1 : consecutiveDaysCount);
    }
	
    /// <summary>
    /// Wraps the DailyBonusPopup prefab in an OK popup on the GUI layer, loads a fresh table and
    /// passes it with the streak to Init.
    /// </summary>
    private static void ShowPopUp(int dayNum)
	{
		string prefabname = "Assets/GUI/Prefabs/DailyBonus/DailyBonusPopUp.prefab";
		GameObject go = Utils.LoadAndInstantiateFromAssetBundles(prefabname);
		DailyBonusPopup bp = go.GetComponent<DailyBonusPopup>();
		if (null == bp)
			Debug.LogError("DailyBonusPopUp.prefab object doesn't contain of DailyBonusPopup script");
		
		PopupWindow pw = PopupsManager.CreateOKPopupWindow(string.Empty, go, null, true);
		pw.MoveOKButtonBy(0.0f,-9.0f,0.0f);
		BonusesInfo binfo = new BonusesInfo(0);
		pw.transform.parent.gameObject.layer = LayerMask.NameToLayer("GUI");
		bp.Init(binfo,dayNum);
		pw.RemoveCloseButton();
	}
	
	void Start ()
	{
	}
	
	void Update()
	{
	}
}
