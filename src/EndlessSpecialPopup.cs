/*
 * Drives the special event info popup. Awake takes the current event from the mission manager;
 * Start fills the best score, grand prize points and plate, a rules list holding the timer row and
 * the formatted rules text, and the step rewards list. Update refreshes the countdown and items
 * left each frame and closes the popup once the event is null or its end has passed.
 */
using System;
using UnityEngine;
using Zenmetor.Localization;

public class EndlessSpecialPopup : MonoBehaviour
{
    private EndlessSpecial.SpecialEvent _specialEvent;
    private SpriteText _specialEventTimer;

    void Awake()
    {
        _specialEvent = Singleton.MissionManager.EndLessManager.SpecialEvent;
        _specialEventTimer = Utils.FindComponent<SpriteText>(transform, "EndsInNumber");
    }

    void Start()
    {
			AlignedParent bestScoreTransform = Utils.FindComponent<AlignedParent>(transform, "BestScore");
			LocalizationComponent bestScoreSprite = Utils.FindComponent<LocalizationComponent>(bestScoreTransform.transform, "BestScoreNumber");
			bestScoreSprite.SetStringFormat(bestScoreSprite.Id, Utils.SplitWithCommas(StorageHelper.ReadInt("EndlessSpecialEvent_BestScore", 0)));
			bestScoreTransform.UpdateChildren();

			LocalizationComponent grandPriceText = Utils.FindComponent<LocalizationComponent>(transform, "GrandPrizePointsNumber");
			int grandScore = _specialEvent.GrandReward.Score;
			grandPriceText.SetStringFormat(grandPriceText.Id, Utils.SplitWithCommas(grandScore));

			InventoryStoreFrontItemPlate grandPrize = Utils.FindComponent<InventoryStoreFrontItemPlate>(transform, "GrandPrizeWindow");
			grandPrize.Init(_specialEvent.GrandReward.FindItem(), false, false);

			UIScrollList rulesList = Utils.FindComponent<UIScrollList>(transform, "RulesList");

			GameObject timer = Utils.FindObject(gameObject, "EndsIn");
			// The timer row is deactivated, then wrapped as a list item and added to the rules
			// list.
			timer.SetActiveRecursively(false);
			UIListItemContainer container = timer.AddComponent<UIListItemContainer>();
			container.ScanChildren();
			rulesList.AddItem(container);

			int fakeCount = _specialEvent.GrandReward.GetInitialFakeCount();
			SpriteText endlessPopupText = Utils.FindComponent<SpriteText>(gameObject, "RulesText");
			// The rules text gets the grand reward's initial count and its score as format
			// arguments 0 and 1.
			endlessPopupText.Text = Strings.GetStringFormat(_specialEvent.RulesNameId, fakeCount, grandScore);
			endlessPopupText.gameObject.active = false;
			container = endlessPopupText.gameObject.AddComponent<UIListItemContainer>();
			container.ScanChildren();
			rulesList.AddItem(container);

			_specialEvent.ShowRewardsList(transform, false, false);
    }

    void Update()
    {
        if (_specialEvent == null)
        {
            GetComponent<PopupWindow>().Close();
            return;
        }

        TimeSpan timeRemaining = _specialEvent.Timing.End - Utils.GetCurrentUTCDateTime();

        if (timeRemaining >= TimeSpan.Zero)
        {
            // Days are folded into hours, so 1 day 3 h 5 m 9 s shows as 27:05:09.
            int hours = 24 * timeRemaining.Days + timeRemaining.Hours;
            if (_specialEventTimer != null)
            {
                _specialEventTimer.Text = string.Format("{0:00}:{1:00}:{2:00}", hours, timeRemaining.Minutes, timeRemaining.Seconds);
            }

						_specialEvent.UpdateItemsLeft(transform);
        }
        else
        {
            GetComponent<PopupWindow>().Close();
        }

    }

}
