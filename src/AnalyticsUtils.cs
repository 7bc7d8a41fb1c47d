/*
 * Reads player, mission and endless-mode state from the game Singleton and formats it into the
 * strings and numbers the analytics wrappers send. GetMissionIDAsInt returns -1 for non-numeric
 * mission IDs, which callers use to tell missions from endless play, and GetEndlessStageInt adds 1
 * to the stored endless progress. It also stores the last mission played under a fixed key so
 * later purchase events can report it.
 */
using UnityEngine;
using System.Collections.Generic;

public static class AnalyticsUtils
{
	private const string LAST_MISSION_PLAYED_VAR = "Kontagent.LastMissionPlayed";

	public static string GetPrimaryWeaponName()
	{
		return GetWeaponStringImpl(Singleton.Player.PrimaryWeapon);
	}
	
	public static string GetSecondaryWeaponName()
	{
		return GetWeaponStringImpl(Singleton.Player.SecondaryWeapon);
	}
	
	public static string GetMissionPayoutString()
	{
		return "SC " + Singleton.Objective.ActiveMissionForResult.ScRewardFinal + "; " +
			"XP " + Singleton.Objective.ActiveMissionForResult.XpRewardFinal;
	}
	
	public static string GetWeaponStringImpl(Weapon weapon)
	{
		// A missing weapon yields "Not available" instead of a call on null.
		if (weapon == null)
		{
			return "Not available";
		}
		
		return weapon.GetAnalyticsString();
	}
	
	public static string MeleeWeaponName
	{
		get
		{
			return Singleton.Player.CurrMeleeKillWeapon.Id != null ?
				Singleton.Player.CurrMeleeKillWeapon.Id : "Not available";
		}
	}
	
	public static int PlayerLevel
	{
		get
		{
			// Only this member checks Singleton.Created; before the singletons exist it reports
			// level 0.
			if (!Singleton.Created)
				return 0;
			return Singleton.Player.Level;
		}
	}
	
	public static int SC
	{
		get
		{ return Singleton.Player.SoftCurrency; }
	}
	
	public static int HC
	{
		get
		{ return Singleton.Player.HardCurrency; }
	}
	
	public static string GetMissionID()
	{
		return Singleton.MissionManager.ActiveMission.ID;
	}
	
	public static int GetMissionIDAsInt()
	{
		// -1 marks a non-numeric ID; only FormatException is caught, so "12" gives 12 and "abc"
		// gives -1.
		int missionAsNum = -1;
		try
		{
			missionAsNum = int.Parse(Singleton.MissionManager.ActiveMission.ID);			
		}
		catch (System.FormatException) { }

		return missionAsNum;
	}
	
	public static string GetMissionDifficulty()
	{
		Difficulty.Type type = Singleton.MissionManager.ActiveMission.DifficultyValue;
		return Difficulty.ToString(type);
	}
	
	public static string GetMissionString()
	{
		// Both the manager and its active mission are checked so the string can be built with no
		// mission loaded.
		if (null == Singleton.MissionManager
		    || null == Singleton.MissionManager.ActiveMission)
		{
			return "Not available";
		}
		
		Mission activeMission = Singleton.MissionManager.ActiveMission;

		string missionID = "location: " + activeMission.LocationNameId;
		string zoneID = string.Format("; zoneID: {0}", activeMission.ZoneNum);
		string objective = "objective: " + activeMission.Objective;
		string difficulty = "difficulty: " + activeMission.DifficultyValue.ToString();
		string missionName = "mission: " + activeMission.MissionNameEng;
		
		string sMissionData = missionID + "; " + zoneID + "; " +
			objective + "; " + difficulty + "; " + missionName + ";";

		return sMissionData;
	}

	public static string GetMissionIDOrKSStage()
	{
		int missionId = GetMissionIDAsInt();

		if (missionId >= 0)
		{
			return missionId.ToString ();
		}

		// A non-numeric mission with endless progress 2 gives "KS 3", using the fromOld variant of
		// the stage.
		return "KS " + GetEndlessStageString(true);
	}
	
	public static string GetEndlessModeString()
	{
		return Singleton.MissionManager.ActiveMission.EndlessType.ToString();
	}
	
	public static int GetEndlessStageInt(bool fromOld)
	{
		// Progress 0 reports stage 1; fromOld is passed straight through to GetProgress.
		return 1 + Singleton.MissionManager.EndLessManager.GetProgress(Singleton.MissionManager.ActiveMission.EndlessType, fromOld);
	}
	
	public static string GetEndlessStageString()
    {
        return GetEndlessStageString (false);
    }

	public static string GetEndlessStageString(bool fromOld)
	{
		return GetEndlessStageInt(fromOld).ToString();
	}
	
	public static bool EndlessModeWasCompleteted()
	{
		return Singleton.MissionManager.EndLessManager.WasCompleted(Singleton.MissionManager.ActiveMission.EndlessType);
	}

	public static void SaveLastMissionPlayed(string missionID)
	{
		// Written through StorageManagerCached, while LoadLastMissionPlayed reads through
		// StorageHelper with an empty-string default.
		StorageManagerCached.WriteCached(LAST_MISSION_PLAYED_VAR, missionID);
	}

	public static string LoadLastMissionPlayed()
	{
		return StorageHelper.ReadString(LAST_MISSION_PLAYED_VAR, string.Empty);
	}

	public static Dictionary<string, string> GetLastMissionData()
	{
		return new Dictionary<string, string> { { "place", LoadLastMissionPlayed() }, };
	}
}
