/*
 * Challenges screen, registered with the screen manager by its initialization delegate. It links
 * its challenge list to the info panel so the panel follows the selected challenge, and it shows a
 * just-completed challenge once through LastCompleteChallenge. Active challenges count as new
 * until the screen is hidden, at which point their ids join a persisted seen list.
 * GetNewChallenges reports the active ones that are not yet in that list.
 */
using System.Collections.Generic;
using System.Linq;
using Zenmetor.Localization;

public class ChallengesScreen : ScreenBase
{
    private const string SEEN_CHALLENGES_KEY = "ChallengesScreen.SeenChallenges";

    /// <summary>
    /// When set, OnUpdate shows this challenge in the info panel once, then clears it.
    /// </summary>
    public static Challenge LastCompleteChallenge { get; set; }

    private ChallengeContainer _container;
    private ChallengeInfoPanel _infoPanel;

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
        ScreensManager.Instance.InitScreen<ChallengesScreen, SafehouseScreen>();
    }

    public static List<string> GetNewChallenges()
    {
        List<string> result = new List<string>();
        if (Singleton.Challenges == null)
        {
            return result;
        }

        // Only active challenges can count as new; challenges in other states are not reported.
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

    void Awake()
    {
        // The search includes inactive children.
        _container = GetComponentsInChildren<ChallengeContainer>(true).FirstOrDefault();
        _infoPanel = GetComponentsInChildren<ChallengeInfoPanel>(true).FirstOrDefault();
        if (_container != null && _infoPanel != null)
        {
            // The link is made only when both parts exist, and OnDestroy unhooks the same pair.
            _container.AddActiveChallengeChangedAction(_infoPanel.UpdateInfo);
        }
    }

    void OnDestroy()
    {
        if (_container != null && _infoPanel != null)
        {
            _container.RemoveActiveChallengeChangedAction(_infoPanel.UpdateInfo);
        }
    }

    protected override void OnShow()
    {
        if (_container != null)
        {
            _container.OnShow();
        }
        if (_infoPanel != null)
        {
            _infoPanel.OnShow();
        }
    }

    protected override void OnUpdate()
    {
        if (LastCompleteChallenge != null && _infoPanel != null)
        {
            _infoPanel.UpdateInfo(LastCompleteChallenge);
            LastCompleteChallenge = null;
        }
    }

    protected override void OnHide()
    {
        if (_infoPanel != null)
        {
            _infoPanel.OnHide();
        }
        // Marking on hide means challenges seen now stop counting as new next time; the
        // safehouse's new icons are reset afterwards.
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
        // The whole list is rewritten, so earlier ids are kept even for challenges that are no
        // longer current.
        StorageManagerCached.WriteCached(SEEN_CHALLENGES_KEY, seen);
    }

    private static List<string> LoadSeenChallenges()
    {
        List<string> seen = StorageHelper.ReadXml<List<string>>(SEEN_CHALLENGES_KEY, null);
        // A missing entry gives an empty list; otherwise a copy of the stored list is returned for
        // callers to extend.
        return seen != null ? new List<string>(seen) : new List<string>();
    }
}
