/*
 * Tracks a daily claim streak in storage as the last claimed day and the streak length. Days are
 * counted from DateTime.MinValue in UTC, so the day changes at UTC midnight. Acknowledge records
 * today together with the streak that GetUnclaimedConsecutiveDays reports, and does nothing once
 * today is claimed.
 */
using System;

public static class DailyBonus
{
    private const string LAST_CLAIMED_DAY_KEY = "DailyBonus.LastClaimedDay";
    private const string CONSECUTIVE_DAYS_KEY = "DailyBonus.ConsecutiveDays";

    public static int GetUnclaimedConsecutiveDays()
    {
        int today = GetDayNumber(DateTime.UtcNow);
        int lastClaimedDay = StorageHelper.ReadInt(LAST_CLAIMED_DAY_KEY, int.MinValue);
        // Claimed today gives 0. Claimed yesterday extends the streak, so a stored 4 becomes 5. An
        // older or missing day restarts the streak at 1.
        if (lastClaimedDay == today)
        {
            return 0;
        }

        int consecutiveDays = StorageHelper.ReadInt(CONSECUTIVE_DAYS_KEY, 0);
        if (lastClaimedDay == today - 1)
        {
            return consecutiveDays + 1;
        }
        return 1;
    }

    public static void Acknowledge()
    {
        int days = GetUnclaimedConsecutiveDays();
        if (days == 0)
        {
            return;
        }

        StorageManagerCached.WriteCached(LAST_CLAIMED_DAY_KEY, GetDayNumber(DateTime.UtcNow));
        StorageManagerCached.Write(CONSECUTIVE_DAYS_KEY, days);
    }

    private static int GetDayNumber(DateTime date)
    {
        return (int)(date.Date - DateTime.MinValue.Date).TotalDays;
    }
}
