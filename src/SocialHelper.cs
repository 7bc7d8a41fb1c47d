/*
 * Turns game progress into achievement and leaderboard reports for PlayGameServices. Each event
 * method adds to a counter in local storage, then either reports progress toward each threshold as
 * a percentage or submits the new total as a score. Reports go through ReportAchievementProgress.
 * It shows a popup on completion and sends progress only while signed in. Once it has sent 100, it
 * stores a reported flag, and later reports of that achievement are skipped. Login and
 * CheckAchievementsAndLeaderBoards replay the stored counters, so progress made offline is sent
 * after sign-in.
 */
using System;
using Zenmetor.Plugins.ASocial;
using Zenmetor.Plugins.AAds;
using UnityEngine.SocialPlatforms;

public class SocialHelper
{
    protected class Logger : LoggerSingleton<Logger>
    {
        public Logger()
            : base()
        {
            SetLoggerName("App.Social");
        }
    }

    /// <summary>
    /// These Session_M counters are kept apart from the lifetime counters, and the same event adds
    /// to both.
    /// </summary>
    private const String
        CONTRACTS_VAR_SESSION_M = "Social.ContractsCompleted_Session_M",
        CHALLENGES_VAR_SESSION_M = "Social.ChallengesCompleted_Session_M";

    private const String CONTRACTS_VAR = "Social.ContractsCompleted";
    private const String CHALLENGES_VAR = "Social.ChallengesCompleted";
    private const String LEVELS_VAR = "Social.LevelReached";
    private const String TUTORIAL_VAR = "Social.TutorialCompleted";
    /// <summary>
    /// Format for the per-achievement key that stores whether full progress was already sent.
    /// </summary>
    private const String REPORTED_STR = "Social.{0}.Reported";

    private const String TUTORIAL_COMPLETED = "CONTRACTKILLER2_ACHIEVE_RONIN";
    private const String CASH_VAR = "Social.CashEarned";
    private const String RANGED_VAR = "Social.RangedKills";
    private const String MELEE_VAR = "Social.MeleeKills";

    private const String CASH = "CONTRACTKILLER2_BOARD_CASH_EARNED";
    private const String RANGED = "CONTRACTKILLER2_BOARD_RANGED_KILLS";
    private const String MELEE = "CONTRACTKILLER2_BOARD_MELEE_KILLS";

    /// <summary>
    /// Holds an achievement id and the counter value that completes it. For Session_M pairs, the
    /// value is the interval at which the achievement fires again.
    /// </summary>
    protected struct AchievementPair
    {
        public readonly string id;
        public readonly int intValue;

        public AchievementPair(string id, int intValue)
        {
            this.id = id;
            this.intValue = intValue;
        }
    }

    /// <summary>
    /// Each contract reports progress toward all three thresholds. Five contracts give 50, 20 and
    /// 10 percent.
    /// </summary>
    private static readonly AchievementPair[] CONTRACTS = new AchievementPair[] {
        new AchievementPair("CONTRACTKILLER2_ACHIEVE_PROVING_YOURSELF", 10),
        new AchievementPair("CONTRACTKILLER2_ACHIEVE_REPUTATION_EARNED", 25),
        new AchievementPair("CONTRACTKILLER2_ACHIEVE_LEGENDARY_STATUS", 50)
    };

    private static readonly AchievementPair CONTRACTS_SESSION_M = new AchievementPair("CONTRACTKILLER2_ACHIEVE_PROVING_YOURSELF_SESSION_M", 10);
    private static readonly AchievementPair CHALLENGES_SESSION_M = new AchievementPair("CONTRACTKILLER2_ACHIEVE_DETERMINED_SESSION_M", 5);

    private static readonly AchievementPair[] CHALLENGES = new AchievementPair[] {
        new AchievementPair("CONTRACTKILLER2_ACHIEVE_DETERMINED", 5),
        new AchievementPair("CONTRACTKILLER2_ACHIEVE_RELENTLESS", 15),
        new AchievementPair("CONTRACTKILLER2_ACHIEVE_NO_REMORSE", 20)
    };

    private static readonly AchievementPair[] LEVELS = new AchievementPair[] {
        new AchievementPair("CONTRACTKILLER2_ACHIEVE_ROOKIE", 5),
        new AchievementPair("CONTRACTKILLER2_ACHIEVE_HOTSHOT", 10),
        new AchievementPair("CONTRACTKILLER2_ACHIEVE_EXECUTIONER", 15),
        new AchievementPair("CONTRACTKILLER2_ACHIEVE_MECHANIC", 20)
    };

    /// <summary>
    /// Calls del only when it is not null, so callers may pass null callbacks.
    /// </summary>
    public static void InvokeEvent(Action del)
    {
        if (del != null)
        {
            del();
        }
    }

    public static void CheckAchievementsAndLeaderBoards()
    {
        CheckAchievements();
        CheckLeaderBoards();
    }
	
	/// <summary>
	/// Asks PlayGameServices to load the all-time public top scores for the three endless-mode
	/// boards, TOP_ENDLESS_SCORES_NUM entries each.
	/// </summary>
	public static void BufferLeaderBoards()
	{		       
        PlayGameServices.LoadTopScores("CONTRACTKILLER2_BOARD_ASSAULT_SCORE"
                                                            , PlayGameServices.Leaderboard_Time_Span.ALL_TIME
                                                            , PlayGameServices.LeaderboardCollection.Public
                                                            , SocialHelper_KillingSpree.TOP_ENDLESS_SCORES_NUM
															);
            					
        PlayGameServices.LoadTopScores("CONTRACTKILLER2_BOARD_SNIPER_SCORE"
                                                            , PlayGameServices.Leaderboard_Time_Span.ALL_TIME
                                                            , PlayGameServices.LeaderboardCollection.Public
                                                            , SocialHelper_KillingSpree.TOP_ENDLESS_SCORES_NUM
															);
                                             
        PlayGameServices.LoadTopScores("CONTRACTKILLER2_BOARD_COMBINED_SCORE"
                                                            , PlayGameServices.Leaderboard_Time_Span.ALL_TIME
                                                            , PlayGameServices.LeaderboardCollection.Public
                                                            , SocialHelper_KillingSpree.TOP_ENDLESS_SCORES_NUM
															);
	}

    public static void Login()
    {
        Login(null, null);
    }

    /// <summary>
    /// IsSignedIn is read straight after SignIn. So onSuccess runs only if the session is signed in
    /// by the time SignIn returns; otherwise onFail runs. On unsupported devices neither callback
    /// runs.
    /// </summary>
    public static void Login(Action onSuccess, Action onFail)
    {
        if (PlayGameServices.IsPlayServicesSupportedOnDevice())
        {
            PlayGameServices.SignIn();

            if (PlayGameServices.IsSignedIn)
            {
                // Once signed in, stored counters and scores are replayed so that offline progress
                // reaches the service.
                CheckAchievements();
                CheckLeaderBoards();
                BufferLeaderBoards();
                InvokeEvent(onSuccess);
            }
            else
            {
                InvokeEvent(onFail);
            }
        }
    }

    public static void ContractCompleted()
    {
        int intValue = IncrementIntValue(CONTRACTS_VAR);
        ProcessIntAchievement(CONTRACTS, intValue);		

        // The Session_M achievement fires on the 10th, 20th, 30th contract and so on.
        int contractsValue = IncrementIntValue(CONTRACTS_VAR_SESSION_M);
        ProcessSessionMValue(CONTRACTS_SESSION_M, contractsValue);
    }

    public static void ProcessSessionMAchievement()
    {
        ProcessSessionMValue(CONTRACTS_SESSION_M, StorageHelper.ReadInt(CONTRACTS_VAR_SESSION_M, 0));
        ProcessSessionMValue(CHALLENGES_SESSION_M, StorageHelper.ReadInt(CHALLENGES_VAR_SESSION_M, 0));
    }
    

    /// <summary>
    /// Reports only at positive multiples of the interval. With 5, the counts 5, 10 and 15 report,
    /// while 0 and 7 do not, and the value &gt; 0 check keeps 0 out.
    /// </summary>
    protected static void ProcessSessionMValue(AchievementPair pair, int value)
    {
        if (value > 0 && value % pair.intValue == 0)
        {
            ReportBooleanAchievement(pair.id);
        }
    }

    public static void ChallengeCompleted()
    {
        int intValue = IncrementIntValue(CHALLENGES_VAR);
        ProcessIntAchievement(CHALLENGES, intValue);

        int challengesValue = IncrementIntValue(CHALLENGES_VAR_SESSION_M);
        ProcessSessionMValue(CHALLENGES_SESSION_M, challengesValue);
    }

    /// <summary>
    /// The level is stored as given rather than added to. Level 12 gives 100, 100, 80 and 60
    /// percent across the four thresholds.
    /// </summary>
    public static void LevelReached(int level)
    {
        StorageManagerCached.WriteCached(LEVELS_VAR, level);
        ProcessIntAchievement(LEVELS, level);
    }

    public static void TutorialCompleted()
    {
        // The stored flag lets CheckAchievements report the tutorial again after a later sign-in.
        StorageManagerCached.WriteCached(TUTORIAL_VAR, true);
        ReportBooleanAchievement(TUTORIAL_COMPLETED);
    }

    public static void ShowAchievements()
    {
        if (PlayGameServices.IsPlayServicesSupportedOnDevice())
        {
            if (IsAuthenticated())
            {
                PlayGameServices.ShowAchievements();
            }
            else
            {
                // Signs in first, and opens the achievements screen only if sign-in succeeds.
                Login(PlayGameServices.ShowAchievements, null);
            }
        }
    }    
	
    public static void ShowLeaderboards()
    {
        if (PlayGameServices.IsPlayServicesSupportedOnDevice())
        {
            if(IsAuthenticated())
            {
                PlayGameServices.ShowLeaderboards();
            }
            else
            {
                Login(PlayGameServices.ShowLeaderboards, null);
            }
        }
    }
	
    /// <summary>
    /// Reports every stored counter again. Achievements that already have a reported flag stop
    /// early in ReportAchievementProgress.
    /// </summary>
    private static void CheckAchievements()
    {
        ProcessIntAchievement(CONTRACTS, StorageHelper.ReadInt(CONTRACTS_VAR, 0));
        ProcessIntAchievement(CHALLENGES, StorageHelper.ReadInt(CHALLENGES_VAR, 0));
        ProcessIntAchievement(LEVELS, StorageHelper.ReadInt(LEVELS_VAR, 0));

        // tutorial status
        if (StorageHelper.ReadBool(TUTORIAL_VAR, false))
        {
            ReportBooleanAchievement(TUTORIAL_COMPLETED);
        }
    }
	
    public static void CashEarned(int amount)
    {
        // accumulate the amount
        int newAmount = IncrementIntValue(CASH_VAR, amount);
        // The running total is submitted, not the amount just earned.
        SetLeaderboardScore(CASH, newAmount);
    }
	
    public static void RangedKill()
    {
        int newAmount = IncrementIntValue(RANGED_VAR);
        SetLeaderboardScore(RANGED, newAmount);
    }
    
    public static void MeleeKill()
    {
        int newAmount = IncrementIntValue(MELEE_VAR);
        SetLeaderboardScore(MELEE, newAmount);
    }
    
    /// <summary>
    /// Nothing is sent while signed out. Scores of 0 or below are never submitted, so empty
    /// counters do not post zeros.
    /// </summary>
    public static void SetLeaderboardScore(string leaderboardID, int score)
    {
        if(!IsAuthenticated())
            return;
        
        if (score > 0)
        {
            PlayGameServices.SubmitScore(leaderboardID, score);
        }
    }
    
    public static bool IsAuthenticated()
    {
        if (PlayGameServices.IsPlayServicesSupportedOnDevice())
            return PlayGameServices.IsSignedIn;
        
        return false;
    }
	
    private static void CheckLeaderBoards()
    {
        SetLeaderboardScore(CASH, StorageHelper.ReadInt(CASH_VAR, 0));
        SetLeaderboardScore(RANGED, StorageHelper.ReadInt(RANGED_VAR, 0));
        SetLeaderboardScore(MELEE, StorageHelper.ReadInt(MELEE_VAR, 0));

        // Also submits the endless-mode scores that the derived class reads from the player.
        SocialHelper_KillingSpree.SetLeaderboardScoreForEndlessMode();
    }

    private static void ProcessIntAchievement(AchievementPair[] pairs, int intValue)
    {
        foreach (AchievementPair item in pairs)
        {
            ProcessIntAchievement(item, intValue);
        }
    }

    protected static void ProcessIntAchievement(AchievementPair pair, int intValue)
    {
        ReportIntAchievement(pair.id, intValue, pair.intValue);
    }

    /// <summary>
    /// Reads the stored total, 0 if absent, adds amount and writes it back. A stored 4 with amount
    /// 1 writes and returns 5.
    /// </summary>
    private static int IncrementIntValue(String variableName, int amount)
    {
        int value = StorageHelper.ReadInt(variableName, 0);
        value += amount;
        StorageManagerCached.WriteCached(variableName, value);
        return value;
    }

    protected static int IncrementIntValue(String variableName)
    {
        return IncrementIntValue(variableName, 1);
    }

    private static void ReportAchievementProgress(String achievementID, float progress)
    {
        // Builds a key of the form "Social.<achievementID>.Reported".
        String reportedKey = String.Format(REPORTED_STR, achievementID);
        bool reported = StorageHelper.ReadBool(reportedKey, false);

        if (reported)
        {
            return;
        }

        // The popup comes before the sign-in check, so it shows while offline too. It shows again
        // on each later full report until the reported flag is written.
        if (progress >= 100f)
        {
            AchievementsPopup.Create(achievementID);
        }

        // are we signed on?
        if (!IsAuthenticated())
        {
            return;
        }

        // Progress is a percentage from 0 to 100.
        PlayGameServices.UpdateProgress(achievementID, progress);

        // The flag is written only after full progress has been sent while signed in, so offline
        // completions are retried on the next check.
        if (progress >= 100f)
        {
            StorageManagerCached.WriteCached(reportedKey, true);
        }
    }

    protected static void ReportBooleanAchievement(String achievementID)
    {
        ReportAchievementProgress(achievementID, 100);
        TriggerSessionM(achievementID, 100);
    }

    protected static void ReportIntAchievement(String achievementID, int currentValue, 
                                            int targetValue)
    {
        // Multiplying before dividing keeps the fraction. 7 of 10 gives 70, and 30 of 25 gives
        // 120, which is clamped to 100.
        float progress = 100f * currentValue / targetValue;
        if (progress > 100f)
        {
            progress = 100f;
        }        
        
        ReportAchievementProgress(achievementID, progress);
        TriggerSessionM(achievementID, progress);
    }

    public static void TriggerSessionM(String achievementID, float progress)
    {
        // An exact comparison works here because progress is either the literal 100 or clamped to
        // 100f. 10 of 10 also computes to exactly 100.
        if (progress == 100f)
        {
            SessionMFacade.LogAction(achievementID);
        }
    }
    
}
