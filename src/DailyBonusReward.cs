/*
 * Exposes the reward card's icon anchor and count label for DailyBonusManager.ShowRewardPopup to
 * fill.
 */
using UnityEngine;

public class DailyBonusReward : MonoBehaviour
{
    public GameObject TodaysBonusIconOffset;
    public SpriteText TodaysBonusNumber;

    void Start()
    {
    }

    void Update()
    {
    }
}
