using System.Collections.Generic;
using Zenmetor.Localization;

public class ChallengesScreen : ScreenBase
{
    private const string SEEN_CHALLENGES_KEY = "ChallengesScreen.SeenChallenges";

    public static Challenge LastCompleteChallenge { get; set; }

    public override string Name
    {
        get { return Strings.GetString("CHALLENGES"); }
    }

    public override BottomType Bottom
    {
        get { return BottomType.LIGHT; }
    }

    public static void InitializationDelegate()
    {
        if (ScreensManager.Instance != null)
        {
            ScreensManager.Instance.InitScreen<ChallengesScreen, SafehouseScreen>();
        }
    }

    public static List<string> GetNewChallenges()
    {
        List<string> result = new List<string>();
        if (Singleton.Challenges == null)
        {
            return result;
        }

        List<string> seen = LoadSeenChallenges();
        foreach (Challenge challenge in Singleton.Challenges.GetCurrentChallenges())
        {
            if (challenge != null && challenge.State == Challenge.EState.ACTIVE && !seen.Contains(challenge.Id))
            {
                result.Add(challenge.Id);
            }
        }
        return result;
    }

    protected override void OnHide()
    {
        MarkChallengesAsSeen();
        SafehouseScreen.ResetNewIcons();
    }

    private static void MarkChallengesAsSeen()
    {
        if (Singleton.Challenges == null)
        {
            return;
        }

        List<string> seen = LoadSeenChallenges();
        foreach (Challenge challenge in Singleton.Challenges.GetCurrentChallenges())
        {
            if (challenge != null && challenge.State == Challenge.EState.ACTIVE && !seen.Contains(challenge.Id))
            {
                seen.Add(challenge.Id);
            }
        }
        StorageManagerCached.WriteCached(SEEN_CHALLENGES_KEY, seen);
    }

    private static List<string> LoadSeenChallenges()
    {
        List<string> seen = StorageHelper.ReadXml<List<string>>(SEEN_CHALLENGES_KEY, null);
        return seen != null ? new List<string>(seen) : new List<string>();
    }
}
