/// <summary>
/// Sends named placement requests to the PlayHaven manager, and Request drops every call until Init
/// has run. OnMissionEnded sends nothing while the tutorial is in progress, or, when config and
/// player exist, while the player's level is below the configured minimum. Otherwise it builds the
/// placement from killing_spree for endless missions, else the mission's own name, or mission when
/// that is null or empty, then appends _win or _lose: a won endless mission requests
/// killing_spree_win. Store helpers send fixed placements; tracking helpers send strings shaped
/// iap:productId:resolution or vgp:resolution.
/// </summary>
public static class PlayHavenHelper
{
    public const string PLACEMENT_TUTORIAL_STORE_ENTER = "tutorial_store_enter";
    public const string PLACEMENT_TUTORIAL_STORE_END = "tutorial_store_end";
    public const string PLACEMENT_IAP_CANCELLED = "store_iap_cancelled";
    public const string PLACEMENT_INSUFFICIENT_FUNDS_CLOSED = "store_insufficient_funds_closed";
    public const string PLACEMENT_KILLING_SPREE = "killing_spree";
    public const string PLACEMENT_MISSION = "mission";

    private static bool _isInitialized;
    public static void Init()
    {
        _isInitialized = true;
    }

    public static void OnMissionEnded(bool isEndless, bool isWin, string playHavenName)
    {
        if (Singleton.Tutorial != null && Singleton.Tutorial.InProgress)
        {
            return;
        }
        if (Singleton.CommonConfig != null && Singleton.Player != null
            && Singleton.Player.Level < Singleton.CommonConfig.MinLevelToShowPlayHaven)
        {
            return;
        }

        string placement = isEndless ? PLACEMENT_KILLING_SPREE
            : (string.IsNullOrEmpty(playHavenName) ? PLACEMENT_MISSION : playHavenName);
        Request(placement + (isWin ? "_win" : "_lose"));
    }

    public static void TutorialStoreEnter()
    {
        Request(PLACEMENT_TUTORIAL_STORE_ENTER);
    }

    public static void TutorialStoreEnded()
    {
        Request(PLACEMENT_TUTORIAL_STORE_END);
    }

    public static void IAPCancelledInStore()
    {
        Request(PLACEMENT_IAP_CANCELLED);
    }

    public static void InsufficientFundsClosedInStore()
    {
        Request(PLACEMENT_INSUFFICIENT_FUNDS_CLOSED);
    }

    public static void SendIAPTracking(string productId, PlayHaven.PurchaseResolution resolution)
    {
        Request("iap:" + productId + ":" + resolution);
    }

    public static void SendVGPTracking(PlayHaven.PurchaseResolution resolution)
    {
        Request("vgp:" + resolution);
    }

    private static void Request(string request)
    {
        if (!_isInitialized)
        {
            return;
        }
        PlayHaven.PlayHavenManager.SendRequest(request);
    }
}
