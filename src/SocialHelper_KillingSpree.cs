/*
 * Adds endless-mode achievements and leaderboards to SocialHelper. One-off events store a true
 * flag under "Social." plus the achievement id and report the achievement. Counted events add to a
 * counter under that same key and report progress toward the pair's threshold. Both kinds are
 * ignored while the current objective is an endless special mission. Scores are read from the
 * player and submitted to the three endless boards and a total board. Buffered top-score lists are
 * turned into ScoreInfo lists and handed to a callback.
 */
using System;
using System.Collections.Generic;
using Zenmetor.Plugins.ASocial;
using Zenmetor.Plugins.AAds;
using UnityEngine.SocialPlatforms;
using UnityEngine;
using System.Text.RegularExpressions;

public sealed class SocialHelper_KillingSpree : SocialHelper
{
    #region internal classes

    /// <summary>
    /// One leaderboard row, built from the strings the service returns.
    /// </summary>
    public class ScoreInfo
    {
        public string  UserID;
        public string  UserName;
        public int     Rank;
        public long    Score;

        public ScoreInfo(string userName, string userId, int rank, long score)
        {
            UserName = userName;
            UserID = userId;
            Rank = rank;
            Score = score;
        }
    }

    #endregion


    #region STRING CONSTANTS

    private const String DEATH_FROM_ABOVE = "CONTRACTKILLER2_ACHIEVE_DEATH_FROM_ABOVE";
    private const String GOTCHA = "CONTRACTKILLER2_ACHIEVE_GOTCHA";
    private const String LUCKY_GUY = "CONTRACTKILLER2_ACHIEVE_LUCKY_GUY";
    private const String SILENT_ASSASSIN = "CONTRACTKILLER2_ACHIEVE_SILENT_ASSASSIN";
    private const String RESURRECTION = "CONTRACTKILLER2_ACHIEVE_RESURRECTION";
    private const String CONSTRUCTOR = "CONTRACTKILLER2_ACHIEVE_CONSTRUCTOR";

    private const String ASSAULT_SCORE = "CONTRACTKILLER2_BOARD_ASSAULT_SCORE";
    private const String SNIPER_SCORE = "CONTRACTKILLER2_BOARD_SNIPER_SCORE";
    private const String COMBINED_SCORE = "CONTRACTKILLER2_BOARD_COMBINED_SCORE";
    private const String TOTAL_SCORE = "CONTRACTKILLER2_BOARD_GRAND_TOTAL_SCORE";

    /// <summary>
    /// Number of entries requested for each endless board, also used by
    /// SocialHelper.BufferLeaderBoards.
    /// </summary>
    public const int TOP_ENDLESS_SCORES_NUM = 6;
    public const int TOP_REVIVE_SCORES_NUM = 6;

    #endregion


    #region TYPE AND MISSION BOARDS

    private static readonly AchievementPair WORTHY_TARGETS = new AchievementPair("CONTRACTKILLER2_ACHIEVE_WORTHY_TARGETS", 5);
    private static readonly AchievementPair ASSAULT_VETERAN = new AchievementPair("CONTRACTKILLER2_ACHIEVE_ASSAULT_VETERAN", 10);
    private static readonly AchievementPair SNIPER_VETERAN = new AchievementPair("CONTRACTKILLER2_ACHIEVE_SNIPER_VETERAN", 10);
    private static readonly AchievementPair JACK_OF_ALL_TRADES = new AchievementPair("CONTRACTKILLER2_ACHIEVE_JACK_OF_ALL_TRADES", 10);
    /// <summary>
    /// Progress is reported toward 100 kills, so 25 kills report 25 percent.
    /// </summary>
    private static readonly AchievementPair MASSACRE = new AchievementPair("CONTRACTKILLER2_ACHIEVE_MASSACRE", 100);
    /// <summary>
    /// Fires again every 5 bonus-target kills. Its counter is separate from the lifetime
    /// WORTHY_TARGETS count.
    /// </summary>
    private static readonly AchievementPair WORTHY_TARGETS_SESSION_M = new AchievementPair("CONTRACTKILLER2_ACHIEVE_WORTHY_TARGETS_SESSION_M", 5);
    #endregion

    #region TOP MISSIONS

    public static void CollectHelicopterCall()
    {
        ReportBooleanAchievement(DEATH_FROM_ABOVE, "CollectHelicopterCall");
    }

    public static void KillBonusEnemyWithHeadshot()
    {
        ReportBooleanAchievement(GOTCHA, "KillBonusEnemyWithHeadshot");
    }

    public static void CollectAllBonusTypes()
    {
        ReportBooleanAchievement(LUCKY_GUY, "CollectAllBonusTypes");
    }

    public static void SilentCompleteStage()
    {
        ReportBooleanAchievement(SILENT_ASSASSIN, "SilentCompleteStage");
    }

    public static void Revive()
    {
        ReportBooleanAchievement(RESURRECTION, "Revive");
    }

    public static void CollectExclusiveWeapon()
    {
        ReportBooleanAchievement(CONSTRUCTOR, "CollectExclusiveWeapon");
    }
    #endregion

    #region TYPE AND MISSION CONDITIONS

    /// <summary>
    /// The Session_M counter is added to before the lifetime path runs its Session_M check, so the
    /// 5th kill outside special missions reports.
    /// </summary>
    public static void KillBonusTarget()
    {
        if (!IsSpecial())
        {
            SocialHelper.IncrementIntValue(GetSaveName(WORTHY_TARGETS_SESSION_M));
        }
        IncrementIntValue(WORTHY_TARGETS, "KillBonusTarget");

    }

    public static void CompleteAssaultStage()
    {
        IncrementIntValue(ASSAULT_VETERAN, "CompleteAssaultStage");
    }

    public static void CompleteSniperStage()
    {
        IncrementIntValue(SNIPER_VETERAN, "CompleteSniperStage");
    }

    public static void CompleteCombinedStage()
    {
        IncrementIntValue(JACK_OF_ALL_TRADES, "CompleteCombinedStage");
    }

    public static void KillEnemyInLastStage()
    {
        IncrementIntValue(MASSACRE, "KillEnemyInLastStage");
    }
    #endregion


    #region PRIVATE SUB ROUTINES

    /// <summary>
    /// Storage key for an achievement: "Social." followed by its id.
    /// </summary>
    private static string GetSaveName(string achievement)
    {
        return "Social." + achievement;
    }
    private static string GetSaveName(AchievementPair achievement)
    {
        return "Social." + achievement.id;
    }

    /// <summary>
    /// In special endless missions nothing is stored or reported.
    /// </summary>
    private static void ReportBooleanAchievement(string achievementName, string debugName)
    {
        if (IsSpecial())
        {
            return;
        }
        StorageManagerCached.WriteCached(GetSaveName(achievementName), true);
        ReportBooleanAchievement(achievementName);
    }


    /// <summary>
    /// In special endless missions the counter is not changed.
    /// </summary>
    private static void IncrementIntValue(AchievementPair achievement, string debugName)
    {
        if (IsSpecial())
        {
            return;
        }

        int value = IncrementIntValue(GetSaveName(achievement));
        ProcessIntAchievement(achievement, value);
        // Only the bonus-target count triggers the Session_M check.
        if (achievement.id == WORTHY_TARGETS.id) ProcessSessionMSpreeAchievement();
    }

    public static void ProcessSessionMSpreeAchievement()
    {
        // Reads the same key that KillBonusTarget adds to, because both build it as "Social." plus
        // the pair's id.
        ProcessSessionMValue(WORTHY_TARGETS_SESSION_M, StorageHelper.ReadInt(GetSaveName(WORTHY_TARGETS_SESSION_M.id), 0));
    }


    private static bool IsSpecial()
    {
        // With no objective, play counts as not special.
        return Singleton.Objective != null && Singleton.Objective.GetMission().IsEndlessSpecial;
    }

    #endregion



    public static void ScoreChanged()
    {
        SetLeaderboardScoreForEndlessMode();
    }


    public static void GetTopEndless(EndLessMissionType type, Action<List<ScoreInfo>> onComplete)
    {
        // Global scores are used when Singleton.ShouldLoadGlobalTopList is true, otherwise friends
        // only.
        UserScope userScope = Singleton.ShouldLoadGlobalTopList
                                                            ? UserScope.Global
                                                            : UserScope.FriendsOnly;

        GetTopList(type, TOP_ENDLESS_SCORES_NUM, userScope, onComplete);

    }


    public static void GetTopRevive(EndLessMissionType type, Action<List<ScoreInfo>> onComplete)
    {
        GetTopList(type, TOP_REVIVE_SCORES_NUM, UserScope.FriendsOnly, onComplete);
    }


    public static void GetTopList(EndLessMissionType type, int maxcount, UserScope userScope, Action<List<ScoreInfo>> onComplete)
    {
        // Mission types other than the three listed return without calling onComplete.
        var leaderboardID = string.Empty;
        switch (type)
        {
            case EndLessMissionType.Ground:
                leaderboardID = ASSAULT_SCORE;
            break;

            case EndLessMissionType.Sniper:
                leaderboardID = SNIPER_SCORE;
            break;

            case EndLessMissionType.Combined:
                leaderboardID = COMBINED_SCORE;
            break;

            default:
            return;
        }

        // Uses the buffered list for that board. If the list is null, onComplete is not called.
        switch (leaderboardID)
        {
            case ASSAULT_SCORE:
                if (Singleton.as_leaderboards != null)
                {
                    OnLoadScoresForTopEndless(Singleton.as_leaderboards, onComplete);
                }
            break;

            case SNIPER_SCORE:
                if (Singleton.ss_leaderboards != null)
                {
                    OnLoadScoresForTopEndless(Singleton.ss_leaderboards, onComplete);
                }
            break;

            case COMBINED_SCORE:
                if (Singleton.cs_leaderboards != null)
                {
                    OnLoadScoresForTopEndless(Singleton.cs_leaderboards, onComplete);
                }
            break;
        }
    }

    /// <summary>
    /// Returns three fixed entries, calling onComplete at once.
    /// </summary>
    public static void GetFakeTopList(Action<List<ScoreInfo>> onComplete)
    {
        List<ScoreInfo> retVal = new List<ScoreInfo>(3);

        retVal.Add(new ScoreInfo("TopAgent", "Id0", 1, 8348920));
        retVal.Add(new ScoreInfo("SecondAgent", "Id1", 2, 628391));
        retVal.Add(new ScoreInfo("ThirdAgent", "Id2", 3, 12048));

        if (onComplete != null)
        {
            onComplete(retVal);
        }
    }


    private static void OnLoadScoresForTopEndless(List<PlayGameServices.RetrievedTopLeaderboard> lbs, Action<List<ScoreInfo>> onComplete)
    {
        List<ScoreInfo> retVal = new List<ScoreInfo>();
        foreach (var lbr in lbs)
        {
            retVal.Add(new ScoreInfo(
                                        lbr.PlayerName,
                                        lbr.PlayerID,
                                        ParseInt(lbr.Rank), 
                                        Convert.ToInt64(lbr.Score.Replace(",", string.Empty))
                                    )
                                );
            Debug.Log("SLID:" + lbr.PlayerID + " SLNAME:" + lbr.PlayerName + " SLScore:" + Convert.ToInt64(lbr.Score.Replace(",", string.Empty)) + " SLRank:" + ParseInt(lbr.Rank));
        }
        // Rows with empty names are dropped after conversion, and the remaining ranks keep their
        // original values.
        retVal.RemoveAll(s => s.UserName == string.Empty);
        if (onComplete != null)
        {
            onComplete(retVal);
        }
    }

    /// <summary>
    /// Copies user names from profiles whose id matches a row. Rows without a match keep their
    /// name, and rows whose name is still empty are removed.
    /// </summary>
    private static void OnLoadUsersForTopEndless(IUserProfile[] profilesArray, List<ScoreInfo> scoresList, Action<List<ScoreInfo>> onComplete)
    {
        List<IUserProfile> profilesList = new List<IUserProfile>(profilesArray);

        foreach (ScoreInfo score in scoresList)
        {
            IUserProfile userProfile = profilesList.Find(s => s.id == score.UserID);
            if (userProfile != null)
            {
                score.UserName = userProfile.userName;
            }
        }
        scoresList.RemoveAll(s => s.UserName == string.Empty);
        if (onComplete != null)
        {
            onComplete(scoresList);
        }
    }

    public static void SetLeaderboardScoreForEndlessMode()
    {
        int assaultScore = 0;
        int sniperScore = 0;
        int combinedScore = 0;

        // GetScores fills the three values through their ref parameters.
        Singleton.Player.GetScores(ref assaultScore, ref sniperScore, ref combinedScore);
        
        SetLeaderboardScore(ASSAULT_SCORE, assaultScore);
        SetLeaderboardScore(SNIPER_SCORE, sniperScore);
        SetLeaderboardScore(COMBINED_SCORE, combinedScore);
        // The total board receives the sum of the three mode scores.
        SetLeaderboardScore(TOTAL_SCORE, assaultScore + sniperScore + combinedScore);
    }
    private static int ParseInt(String s)
    {
        // Takes the leading digits only, so "12th" gives 12. Text that does not start with a
        // digit, such as "#1", throws FormatException, which escapes OnLoadScoresForTopEndless
        // before onComplete runs.
        Match m = Regex.Match(s, @"^(\d+)");
        if (m.Success)
            return Int32.Parse(m.Groups[1].Value);
        else
            throw new FormatException(String.Format("Can't parse integer in {0}", s));
    }
}
