// Stand-in for Zenmetor.Plugins.ASocial.PlayGameServices (Google Play Games): not supported on this machine, never signed in.
using UnityEngine;

namespace Zenmetor.Plugins.ASocial
{
    public static class PlayGameServices
    {
        public enum Leaderboard_Time_Span
        {
            ALL_TIME
        }

        public enum LeaderboardCollection
        {
            Public
        }

        public class RetrievedTopLeaderboard
        {
            public string PlayerName;
            public string PlayerID;
            public string Rank;
            public string Score;
        }

        public static bool IsSignedIn
        {
            get { return false; }
        }

        public static bool IsPlayServicesSupportedOnDevice()
        {
            return false;
        }

        public static void Init(bool enableCloudSave, bool showSignInPopups, int apiClients)
        {
            Debug.Log("PlayGameServices: not supported here");
        }

        public static void SignIn()
        {
            Debug.Log("PlayGameServices: sign-in unavailable");
        }

        public static string GetDisplayName()
        {
            return string.Empty;
        }

        public static string GetPlayerID()
        {
            return string.Empty;
        }

        public static void ShowAchievements()
        {
            Debug.Log("PlayGameServices: not signed in, no achievements to show");
        }

        public static void ShowLeaderboards()
        {
            Debug.Log("PlayGameServices: not signed in, no leaderboards to show");
        }

        public static void SubmitScore(string leaderboardId, int score)
        {
            Debug.Log("PlayGameServices: not signed in, score " + score + " for " + leaderboardId + " not submitted");
        }

        public static void UpdateProgress(string achievementId, float progress)
        {
            Debug.Log("PlayGameServices: not signed in, progress of " + achievementId + " not sent");
        }

        public static void LoadTopScores(string leaderboardId, Leaderboard_Time_Span timeSpan, LeaderboardCollection collection, int count)
        {
            Debug.Log("PlayGameServices: not signed in, no top scores for " + leaderboardId);
        }

        // Whether the data was saved to the cloud.
        public static bool SaveToCloud(byte[] data)
        {
            Debug.Log("PlayGameServices: not signed in, " + (data != null ? data.Length : 0) + " bytes not saved to the cloud");
            return false;
        }
    }
}
