/*
 * Decides whether to show the rate-the-game popup, then runs it. ShouldShow allows it only when
 * the game is not yet rated, the current mission is one of the listed IDs and the stored show
 * count is below the number of those IDs. Show builds the popup and keeps it, together with the
 * caller's close action, in static fields. Start then uses these to hook the three buttons and
 * increase the show count.
 */
using System.Collections.Generic;
using UnityEngine;

public class RateMePopupWindow : MonoBehaviour
{
    const string RATE_ME_TIMES_SHOWED_VAR_NAME = "RateMe.TimesShowed";
    const string RATE_ME_PREFAB_PATH = "Assets/GUI/Prefabs/RateMe/RateMePopupWindow.prefab";

    static PopupWindow _popup = null;
    static System.Action _onCloseAction;
    static readonly List<string> RATE_ME_MISSIONS_ID = new List<string> { "18", "16" };
    /// <summary>
    /// Equals the number of listed missions, so with two IDs the popup appears at most twice.
    /// </summary>
    static readonly int RATE_ME_MAX_SHOW_COUNT = RATE_ME_MISSIONS_ID.Count;

    int amount = 5;

    public static bool ShouldShow()
    {
        if (Singleton.GameOptions.GameRated.Get())
        {
            return false;
        }

        // With no objective, the empty ID matches no listed mission.
        string missionId = Singleton.Objective != null ? Singleton.Objective.ActiveMissionForResult.ID : string.Empty;
        if (!RATE_ME_MISSIONS_ID.Contains(missionId))
        {
            return false;
        }
        if (StorageHelper.ReadInt(RATE_ME_TIMES_SHOWED_VAR_NAME, 0) >= RATE_ME_MAX_SHOW_COUNT)
        {
            return false;
        }
        return true;
    }

    public static void Show(System.Action onClose)
    {
        var content = Utils.LoadAndInstantiateFromAssetBundles(RATE_ME_PREFAB_PATH);
        _popup = PopupsManager.CreatePopupWindow(Zenmetor.Localization.Strings.GetString("RATE CONTRACT KILLER 2"), content, true);
        _popup.RemoveCurrency();
        _popup.AddOnCloseDelegate(onClose);

        LocalizationComponent description = content.transform.Find("Text").GetComponent<LocalizationComponent>();
        if (AJavaTools.Properties.GetBuildType() == "amazon")
        {
            description.SetString("RATE_ME_DESCRIPTION_AMAZON");
        }
        else
        {
            description.SetString("RATE_ME_DESCRIPTION_GOOGLE");
        }

        // Clears the stored action when the popup closes, so the button handlers can no longer run
        // it.
        _popup.AddOnCloseDelegate(() => { _onCloseAction = null; });
        _onCloseAction = onClose;
    }

    void Start()
    {
        HookButton("RateNowButton", OnRateNow, false, true);
        HookButton("NeverAskButton", OnNeverAskButton, false, true);
        HookButton("RemindButton", OnRemindButton, true, false);

        int timesShowed = StorageHelper.ReadInt(RATE_ME_TIMES_SHOWED_VAR_NAME, 0);
        // Counts one showing each time a popup component starts; the write is cached and saved on
        // a later flush.
        StorageManagerCached.WriteCached(RATE_ME_TIMES_SHOWED_VAR_NAME, timesShowed + 1);
    }

    /// <summary>
    /// Takes the stored close action and clears it before running the handler, so the buttons run
    /// it at most once. needClose closes the popup, and needOnCloseAction runs the taken action
    /// afterwards.
    /// </summary>
    private void HookButton(string buttonName, System.Action onPressed, bool needOnCloseAction, bool needClose)
    {
        GUIUtils.HookButton(Utils.FindComponent<UIButton>(_popup.transform, buttonName), () =>
            {
                System.Action onCloseAction = _onCloseAction;
                _onCloseAction = null;
                onPressed();
                if (needClose)
                {
                    _popup.Close();
                }
                if (needOnCloseAction && onCloseAction != null)
                {
                    onCloseAction();
                }
            });
    }

    void OnRateNow()
    {
        if (AJavaTools.Properties.GetBuildType() == "google")
        {
            // The currency reward depends on the build type, but every build marks the game rated
            // and opens the game's URL.
            Singleton.Player.AddHardCurrency(amount, Player.CurrencySource.RateTheGame, "CREDIT_IN_GAME_AWARD", "Incentivized Rate Me", null);
        }
        Singleton.GameOptions.GameRated.Set(true);
        Application.OpenURL(AJavaTools.Internet.GetGameURL());
        Debug.Log("Market URL for Rate the game prompt::: " + AJavaTools.Internet.GetGameURL());
    }

    void OnNeverAskButton()
    {
        // Writing the maximum count makes ShouldShow return false from now on.
        StorageManagerCached.WriteCached(RATE_ME_TIMES_SHOWED_VAR_NAME, RATE_ME_MAX_SHOW_COUNT);
    }

    void OnRemindButton()
    {
    }
}
