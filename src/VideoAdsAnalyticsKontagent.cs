/*
 * Logs video-ad button presses (watch, offers, close) through the analytics helper with fixed tags
 * and the player's level, or level 0 if Singleton isn't created.
 */
using UnityEngine;

public static class VideoAdsAnalyticsKontagent
{
	static int PlayerLevel { get { return Singleton.Created ? Singleton.Player.Level : 0; } }

	public static void LogWatchVideo()	{ LogEvent("WATCH_VIDEO");	}
	public static void LogSeeOffers()	{ LogEvent("SEE_OFFERS");	}
	public static void LogClose()		{ LogEvent("CLOSE");		}

	static void LogEvent(string eventName)
	{
		KontagentHelper.LogEvent(eventName, "ADCOLONY", "BUTTON", PlayerLevel);
	}
}
