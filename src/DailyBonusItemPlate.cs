/*
 * Fills one day's cell in a daily bonus calendar. Init classifies the day against the current day
 * as received (past), today or future. It then writes the localized day label and the bonus count
 * and instantiates the bonus icon prefab under IconOffset. The Received mark shows only for past
 * days, and the frame and day label are tinted with the today colour or the normal colour.
 * Children are found by name at any depth, and any missing child is simply skipped.
 */
using UnityEngine;

public class DailyBonusItemPlate : MonoBehaviour
{
    private const string DAY_LABEL = "Day";
    private const string COUNT_LABEL = "Count";
    private const string ICON_OFFSET = "IconOffset";
    private const string RECEIVED_MARK = "Received";
    private const string FRAME = "Frame";

    public int DayNum { get; private set; }
    public bool IsToday { get; private set; }
    public bool IsReceived { get; private set; }

    public void Init(int currentDay, int dayNum, DailyBonusManager.OneBonusInfo info, Color normalColor, Color todayColor)
    {
        DayNum = dayNum;
        // Days before currentDay count as received: with currentDay 3, day 2 is received, day 3 is
        // today and day 4 is neither.
        IsToday = dayNum == currentDay;
        IsReceived = dayNum < currentDay;

        SpriteText dayLabel = FindComponent<SpriteText>(DAY_LABEL);
        if (dayLabel != null)
        {
            dayLabel.Text = Zenmetor.Localization.Strings.GetStringFormat("DAY {0}", dayNum);
        }

        SpriteText countLabel = FindComponent<SpriteText>(COUNT_LABEL);
        if (countLabel != null)
        {
            countLabel.Text = info.GetCountText();
        }

        Transform iconOffset = FindChild(transform, ICON_OFFSET);
        if (iconOffset != null && !string.IsNullOrEmpty(info._prefab))
        {
            GameObject icon = Utils.LoadAndInstantiateFromAssetBundles(info._prefab);
            if (icon != null)
            {
                icon.transform.parent = iconOffset;
                icon.transform.localPosition = Vector3.zero;
            }
        }

        Transform receivedMark = FindChild(transform, RECEIVED_MARK);
        if (receivedMark != null)
        {
            receivedMark.gameObject.SetActiveRecursively(IsReceived);
        }

        Color color = IsToday ? todayColor : normalColor;
        PackedSprite frame = FindComponent<PackedSprite>(FRAME);
        if (frame != null)
        {
            frame.SetColor(color);
        }
        if (dayLabel != null)
        {
            dayLabel.SetColor(color);
        }
    }

    private T FindComponent<T>(string childName) where T : Component
    {
        Transform child = FindChild(transform, childName);
        return child != null ? child.GetComponent<T>() : null;
    }

    /// <summary>
    /// Depth-first search over the whole subtree. The first match in child order wins, so a name
    /// used twice resolves to the earlier branch.
    /// </summary>
    private static Transform FindChild(Transform parent, string childName)
    {
        for (int i = 0; i < parent.childCount; ++i)
        {
            Transform child = parent.GetChild(i);
            if (child.name == childName)
            {
                return child;
            }
            Transform found = FindChild(child, childName);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }
}
