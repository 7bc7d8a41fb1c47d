/*
 * Wraps the Facebook plugin with static helpers for login, a one-time first-login reward, wall
 * posts, friend challenges and opening a chat link. Gated calls pass three checks in a fixed
 * order: network reachability, a five-second request cooldown, then login. The first check that
 * fails ends the call with false. The cooldown is a shared static flag that CheckRequestAllowed
 * clears and a coroutine sets back. When a wall post finds the user logged out, it starts a login
 * and keeps the formatted post text in static fields.
 */
using UnityEngine;
using Zenmetor.Localization;
using System.Collections;
using System.Collections.Generic;
using Zenmetor.Plugins.ASocial;

public class FacebookManager
{
    /// <summary>
    /// Storage key for whether the first-login reward was already granted. WasLoggedIn reads it
    /// through StorageHelper, and CheckRewardForFirstLogin writes it through StorageManagerCached,
    /// so both must keep using this same key.
    /// </summary>
    private const string FACEBOOK_SAVE = "Facebook.WasLoggedIn";
    private const float REQUEST_COOLDOWN = 5.0f; //delay in seconds
    /// <summary>
    /// Shared by every gated call: CheckRequestAllowed sets it to false, and
    /// FacebookAutotimeRoutine sets it back to true after REQUEST_COOLDOWN seconds.
    /// </summary>
    private static bool _isRequestAllowed = true;

    /// <summary>
    /// Assigned only by PostMessageToWall when no login exists, and caption and description are
    /// stored after their placeholders are filled.
    /// </summary>
    public static string post_name = string.Empty;
    public static string post_description = string.Empty;
    public static string post_caption = string.Empty;

    public static bool IsAvailable()
    {
        return true;
    }

    private static bool WasLoggedIn()
    {
        return StorageHelper.ReadBool(FACEBOOK_SAVE, false);
    }

    public static bool IsLoggedIn()
    {
        return IsAvailable() ? Facebook.IsLoggedIn() : false;
    }

    /// <summary>
    /// Runs the full gate, so it also uses up the cooldown slot. If the user is already logged in,
    /// it starts no login and does nothing else.
    /// </summary>
    public static void Login()
    {
        PrepareToUse();
    }

    /// <summary>
    /// Checks the network but not the cooldown, and asks the plugin for login state directly
    /// instead of going through IsLoggedIn.
    /// </summary>
    public static void Chat()
    {
        if (!CheckNetworkConnection())
            return;

        if (Facebook.IsLoggedIn())
            Application.OpenURL(DynamicConfig.FacebookChatLink);
    }

    /// <summary>
    /// Grants the first-login reward only when the user is logged in now and the stored flag is
    /// still false. The steps run in order: report to analytics, show a popup without close button
    /// or currency, store the flag, add the hard-currency bonus, and open the chat screen. Because
    /// the flag is written before the currency is added, a second call finds WasLoggedIn true and
    /// grants nothing more.
    /// </summary>
    public static void CheckRewardForFirstLogin()
    {
        if (!IsLoggedIn())
            return;
        
        if (WasLoggedIn())
            return;

        Analytics.FacebookRewardCollected();

        var popup = PopupsManager.CreateOKPopupWindow(
            Strings.GetString("Congratulations"),
            Strings.GetStringFormat("You received {0} Credits for first login to FaceBook", DynamicConfig.FacebookHCBonus), null, false);
        popup.RemoveCloseButton();
        popup.RemoveCurrency();

        //save to storage
        StorageManagerCached.WriteCached(FACEBOOK_SAVE, true);

        //add currency
        Singleton.Player.AddHardCurrency(DynamicConfig.FacebookHCBonus, Player.CurrencySource.Facebook, "CREDIT_IN_GAME_AWARD", "Facebook Login", null);

        SafehouseScreen.ShowFacebookChat();
    }

    #region Post to Wall
    /// <summary>
    /// Passes the level as placeholder {0} and an empty string as {1} for the localized caption and
    /// description.
    /// </summary>
    public static bool PostLevelUpMessageToWall(int level)
    {
        return PostMessageToWall(
            Strings.GetString("FacebookManager|LevelUp.Name"),
            Strings.GetString("FacebookManager|LevelUp.Caption"),
            Strings.GetString("FacebookManager|LevelUp.Description"),
            level.ToString(),
            string.Empty
        );
    }
    #endregion


    /// <summary>
    /// Posts the challenge message to wall.
    /// </summary>
    /// <returns><c>true</c>, if challenge message to wall was posted, <c>false</c> otherwise.</returns>
    /// <param name="challengeNameLocalized">Challenge name localized.</param>
    public static bool PostChallengeMessageToWall(string challengeNameLocalized)
    {
        return PostMessageToWall(
            Strings.GetString("FacebookManager|Challenge.Name"),
            Strings.GetString("FacebookManager|Challenge.Caption"),
            Strings.GetString("FacebookManager|Challenge.Description"),
            challengeNameLocalized,
            string.Empty
        );
    }

    /// <returns><c>true</c>, if killing spree message to wall  was posted, <c>false</c> otherwise.</returns>
    /// <param name="score">Score.</param>
    /// <param name="modeNameLocalized">Mode name localized.</param>
    public static bool PostKillingSpreeMessageToWall(int score, string modeNameLocalized)
    {
        return PostMessageToWall(
            Strings.GetString("FacebookManager|KillingSpree.Name"),
            Strings.GetString("FacebookManager|KillingSpree.Caption"),
            Strings.GetString("FacebookManager|KillingSpree.Description"),
            score.ToString(),
            modeNameLocalized
        );
    }

    /// <summary>
    /// Fills the localized request text with the score as {0} and the mode name as {1}.
    /// </summary>
    public static bool KillingSpreeChallengeFriends(int score, string modeNameLocalized)
    {
        return ChallengeFriends(
            Strings.GetString("FacebookManager|KillingSpreeChallenge.Request"),
            Strings.GetString("FacebookManager|KillingSpreeChallenge.Notification"),
            score.ToString(),
            modeNameLocalized
        );
    }

    /// <summary>
    /// Formats the texts with dataFirst and dataSecond, then sends only the request text, under the
    /// Message key. The returned value is the login state after the request is issued, not a result
    /// reported by the plugin.
    /// </summary>
    private static bool ChallengeFriends(string request, string notification, string dataFirst, string dataSecond)
    {
        if (!PrepareToUse())
            return false;

        request = string.Format(request, dataFirst, dataSecond);
        notification = string.Format(notification, dataFirst, dataSecond);

        var requestParams = new Dictionary<Facebook.AppRequestType, string>();
        requestParams.Add(Facebook.AppRequestType.Message, request);

        Facebook.Request(requestParams);

        return IsLoggedIn();
    }

    /// <summary>
    /// Only caption and description are formatted; name is posted as given. For example, with
    /// dataFirst "12" and dataSecond empty, a caption "Reached level {0}" becomes "Reached level
    /// 12". The formatting happens before any check, so the cached post fields also receive the
    /// filled-in text.
    /// </summary>
    private static bool PostMessageToWall(string name, string caption, string description, string dataFirst, string dataSecond)
    {
        caption = string.Format(caption, dataFirst, dataSecond);
        description = string.Format(description, dataFirst, dataSecond);

        if (!CheckNetworkConnection())
            return false;

        if (!CheckRequestAllowed())
            return false;

        // By this point CheckRequestAllowed has already used the cooldown slot, so a retry right
        // after login waits up to five seconds.
        if (!CheckLogin())
        {
            //need to cache post params and repost after login
            Singleton.FBlogin = true;
            post_name = name;
            post_caption = caption;
            post_description = description;
            return false;
        }

        Dictionary<Facebook.FeedType, string> feedParams = new Dictionary<Facebook.FeedType, string>();
        feedParams.Add(Facebook.FeedType.Name, name);
        feedParams.Add(Facebook.FeedType.Caption, caption);
        feedParams.Add(Facebook.FeedType.Description, description);
        feedParams.Add(Facebook.FeedType.Picture, DynamicConfig.FacebookAppIconLink);
        feedParams.Add(Facebook.FeedType.Link, DynamicConfig.FacebookAppLink);

        // The returned value reflects login state, not whether the post succeeded.
        Facebook.Post(feedParams, true);

        return IsLoggedIn();
    }

    /// <summary>
    /// Shows the no-network popup, with its currency display removed, whenever the network is
    /// unreachable. Because this runs before CheckRequestAllowed, a failed network check does not
    /// use up the cooldown.
    /// </summary>
    private static bool CheckNetworkConnection()
    {
        bool network = Utils.IsNetworkReachable();
        if (!network)
        {
            var popup = GUIUtils.CreateNoNetworkPopup();
            popup.RemoveCurrency();
        }

        return network;
    }

    private static IEnumerator FacebookAutotimeRoutine()
    {
        yield return new WaitForSeconds(REQUEST_COOLDOWN);
        _isRequestAllowed = true;
    }

    private static bool PrepareToUse()
    {
        if (!CheckNetworkConnection())
            return false;

        if (!CheckRequestAllowed())
            return false;

        if (!CheckLogin())
            return false;

        return true;
    }

    /// <summary>
    /// Lets one gated call through and closes the gate for REQUEST_COOLDOWN seconds. For example, a
    /// call at 0 s passes, a call at 3 s is refused, and a call after 5 s passes again. The
    /// coroutine is hosted on Singleton.Instance because this class is not a MonoBehaviour.
    /// </summary>
    private static bool CheckRequestAllowed()
    {
        if (!_isRequestAllowed)
            return false;

        _isRequestAllowed = false;
        Singleton.Instance.StartCoroutine(FacebookAutotimeRoutine());
        return true;
    }

    /// <summary>
    /// Starts a login when the user is logged out, but still returns false, so the current action
    /// stops and must be repeated after login.
    /// </summary>
    private static bool CheckLogin()
    {
        if (IsLoggedIn())
            return true;

        Facebook.Login();

        return false;
    }

}
