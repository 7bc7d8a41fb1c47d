/*
 * Builds the end-of-mission popup: a win or failure title, a result line, the mission name, and
 * the currency and XP rewards. Pressing continue ends the objective. If the rate-me popup wants to
 * appear, it is shown first and the objective is ended from that popup's callback. Two flags make
 * each step run at most once, even if the buttons fire repeatedly.
 */
using UnityEngine;
using Zenmetor.Localization;

public class MissionResult : MonoBehaviour
{
    private PopupWindow _window;
    private bool _isClosed;
    private bool _isEnded;

    public void Init(bool isWin, ObjectiveResult result, Mission mission)
    {
        string title = isWin ? Strings.GetString("Contract Completed") : Strings.GetString("Contract Failed");
        _window = PopupsManager.CreateOKPopupWindow(title, gameObject, OnContinue, false);
        _window.RemoveCurrency();
        _window.RemoveCloseButton();

        SetText("ResultText", isWin ? Singleton.Objective.GetWinString() : GetFailReason(result));
        SetText("MissionName", mission.ScreenName);

        if (isWin)
        {
            // A win shows the win reward plus the timer bonus, e.g. 1500 + 250 = 1750 before
            // formatting.
            SetText("RewardSCNumber", Utils.SplitWithCommas(mission.ScRewardWin + mission.ScTimerBonus));
            SetText("RewardXPNumber", Utils.SplitWithCommas(mission.XpRewardFinal));
        }
        else
        {
            // A forfeit shows zero rewards; any other loss shows the loss currency reward and the
            // final XP.
            SetText("RewardSCNumber", Utils.SplitWithCommas(result == ObjectiveResult.FORFEITED ? 0 : mission.ScRewardLose));
            SetText("RewardXPNumber", Utils.SplitWithCommas(result == ObjectiveResult.FORFEITED ? 0 : mission.XpRewardFinal));
        }
    }

    private void SetText(string objectName, string text)
    {
        SpriteText spriteText = Utils.FindComponent<SpriteText>(transform, objectName);
        if (spriteText != null)
        {
            spriteText.Text = text;
        }
    }

    private static string GetFailReason(ObjectiveResult result)
    {
        switch (result)
        {
            case ObjectiveResult.PLAYER_DETECTED:
                return Strings.GetString("You were detected!");
            case ObjectiveResult.PLAYER_KILLED:
                return Strings.GetString("You were killed!");
            case ObjectiveResult.TIME_UP:
            case ObjectiveResult.COVER_TIME_UP:
                return Strings.GetString("Time is up!");
            case ObjectiveResult.UNABLE_TO_DEFUSE:
                return Strings.GetString("The bomb exploded!");
            case ObjectiveResult.FORFEITED:
                return Strings.GetString("Contract forfeited");
            default:
                // A result with no listed message leaves the result text empty.
                return string.Empty;
        }
    }

    private void OnContinue()
    {
        if (_isClosed)
            return;

        _isClosed = true;
        // _isClosed is already set here, so a second press while the rate-me popup is up does
        // nothing.
        if (RateMePopupWindow.ShouldShow())
        {
            RateMePopupWindow.Show(EndOnce);
            return;
        }
        Singleton.Objective.End();
    }

    private void EndOnce()
    {
        if (_isEnded)
            return;

        _isEnded = true;
        Singleton.Objective.End();
    }
}
