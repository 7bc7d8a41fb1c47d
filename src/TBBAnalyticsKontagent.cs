/*
 * Logs TBB mission start, completion, failure and weapon purchases to KontagentHelper under the
 * TBB category, using the mission's order number taken from its ID as the numeric value.
 */
using UnityEngine;

public static class TBBAnalyticsKontagent
{
	private const string MISSION_PREFIX = "tbb";

	public static void LogStart()
	{
		LogEvent(null, "START");
	}

	public static void LogComplete()
	{
		LogEvent(null, "COMPLETE");
	}

	public static void LogFail()
	{
		LogEvent(null, "FAIL");
	}

	public static void WeaponBought(string weaponNameID)
	{
		LogEvent("WEAPON_BOUGHT", weaponNameID);
	}

	private static void LogEvent(string st3, string name)
	{
		KontagentHelper.LogEvent(name, "TBB", null, st3, GetOrderNumberInSpecialConfig());
	}
	
	private static int GetOrderNumberInSpecialConfig()
	{
		// Drops as many leading characters as MISSION_PREFIX has and parses the rest, so "tbb12"
		// gives 12; any exception, such as from a shorter or non-numeric ID, leaves 0.
		int num = 0;
		try
		{
			string mission = Singleton.MissionManager.ActiveMission.ID;
			mission = mission.Substring(MISSION_PREFIX.Length);
			num = int.Parse(mission);
		}
		catch{}
		return num;
	}
}
