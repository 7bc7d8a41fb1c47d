/*
 * Writes a level-up reward amount into the RewardText localization found in Awake, so SetReward
 * must run after Awake.
 */
using UnityEngine;

public class FKCLevelUpReward : MonoBehaviour
{
	SpriteText rewardText;
	LocalizationComponent rewardLocalization;
	void Awake()
	{
		rewardText = Utils.FindComponent<SpriteText>(transform, "RewardText");
		rewardLocalization = rewardText.GetComponent<LocalizationComponent>();
	}

	public void SetReward(int reward)
	{
		rewardLocalization.SetStringFormat(rewardLocalization.Id, reward);
	}
}
