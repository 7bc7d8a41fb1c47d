/*
 * Logs special-event play to KontagentHelper under SPECIAL_EVENT, with a tries counter kept in
 * storage and attached as the number on every event. The counter is tied to the current special
 * event's NameId, and starting a different event resets it. Start, complete, fail and prize events
 * also carry the equipped weapons, their upgrades and armor, while revive, consumable and
 * weapon-purchase events do not.
 */
using UnityEngine;
using System.Collections.Generic;

public static class SpecialAnalyticsKontagent
{
	private const string SPECIAL_TRIES_COUNT = "Special.TriesCount";
	private const string SPECIAL_MISSION_NAME = "Special.MissionName";

	public static void LogStart()
	{
		IncreaseTriesCount();
		// The counter is raised before the event is built, so GetTriesCount in LogEvent reads
		// after the write.
		LogEvent("START", null, SpecialEventNameID, true);
	}

	public static void LogComplete()
	{
		LogEvent("COMPLETE", null, SpecialEventNameID, true);
	}

	public static void LogFail(string reason)
	{
		// Fail and prize put the special event name in the fourth slot and the reason or prize in
		// the subject, whereas start and complete use the name as the subject.
		LogEvent("FAIL", SpecialEventNameID, reason, true);
	}

	public static void LogPrize(string prizeNameID)
	{
		LogEvent("PRIZE", SpecialEventNameID, prizeNameID, true);
	}

	public static void ReviveUsed(int price)
	{
		LogEvent("REVIVE_USED", SpecialEventNameID, price.ToString(), false);
	}

	public static void ConsumableUsed(string itemName)
	{
		LogEvent("CONSUMABLE_USED", SpecialEventNameID, itemName, false);
    }

    public static void WeaponBought(int discountPercentage)
    {
        LogEvent("WEAPON_BOUGHT", SpecialEventNameID, discountPercentage.ToString(), false);
    }

	private static int GetTriesCount()
	{
		return StorageHelper.ReadInt(SPECIAL_TRIES_COUNT, 0);
	}

	private static void IncreaseTriesCount()
	{
		string currentMissionName = SpecialEventNameID;
		string prevMissionName = StorageHelper.ReadString(SPECIAL_MISSION_NAME, string.Empty);

		int currentCount = GetTriesCount();
		
		// A stored name that differs from the current event restarts the count; stored "A" with
		// count 3 and current "B" saves "B" and ends at 1.
		if (prevMissionName != currentMissionName)
		{
			StorageManagerCached.WriteCached(SPECIAL_MISSION_NAME, currentMissionName);
			currentCount = 0;
		}

		// With the same event the stored count goes up by one, so 3 becomes 4.
		StorageManagerCached.WriteCached(SPECIAL_TRIES_COUNT, ++currentCount);
	}

	private static string SpecialEventNameID
	{
		get
		{
			return Singleton.MissionManager.EndLessManager.SpecialEvent.NameId;
		}
	}

	private static void LogEvent(string st2, string st3, string eventName, bool sendData)
	{
		// The tries count fills the number slot, the next slot is always null, and the gear data
		// is sent only when sendData is true.
		KontagentHelper.LogEvent(eventName, "SPECIAL_EVENT", st2, st3, GetTriesCount(), null, sendData ? CreateData() : null);
    }

	private static Dictionary<string, string> CreateData()
	{
		Dictionary<string, string> data = new Dictionary<string, string>();

		FillDataWithWeapon(data, "PrimaryGun", Singleton.Player.PrimaryWeapon);
		FillDataWithWeapon(data, "SecondaryGun", Singleton.Player.SecondaryWeapon);
		data.Add("Armor", GetArmor());

		return data;
	}

	private static string GetArmor()
	{
		Armor armor = Singleton.Player.CurrArmor;

		if (armor == null)
		{
			return "None";
		}

		return armor.NameId;
	}

	private static void FillDataWithWeapon(Dictionary<string, string> data, string weaponDesc, Weapon weapon)
	{
		// Each weapon adds two keys, such as PrimaryGun and PrimaryGunUpgrades, and the two
		// prefixes differ, so the keys never clash.
		data.Add(weaponDesc, GetWeaponName(weapon));
		data.Add(weaponDesc + "Upgrades", GetWeaponUpgrades(weapon));
	}

	private static string GetWeaponName(Weapon weapon)
	{
		if (weapon == null)
		{
			return "None";
		}

		return weapon.NameId;
	}

	private static string GetWeaponUpgrades(Weapon weapon)
	{
		if (weapon == null)
		{
			return "None";
		}

		// Lists the magazine, scope and silencer NameIds in that order, separated by commas.
		string data = string.Format("{0}, {1}, {2}", weapon.CurrentMagazine.NameId,
		                            weapon.CurrentScope.NameId,
		                            weapon.CurrentSilencer.NameId);

		return data;
	}
}
