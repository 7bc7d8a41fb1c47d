/*
 * Shows a row of point sprites as a progress indicator. Setting either MaxValue or CurrentValue
 * rebuilds the display from the PackedSprite children, taken in child order.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProgressRow : MonoBehaviour
{
    public Color ActiveColor = Color.white;
    public Color InactiveColor = Color.gray;

    private int _maxValue;
    private int _currentValue;

    public int MaxValue
    {
        get { return _maxValue; }
        set
        {
            _maxValue = value;
            Refresh();
        }
    }

    public int CurrentValue
    {
        get { return _currentValue; }
        set
        {
            _currentValue = value;
            Refresh();
        }
    }

    /// <summary>
    /// The first MaxValue points are shown and the rest are deactivated, and among shown points
    /// only index CurrentValue gets ActiveColor. With five points, MaxValue 3 and CurrentValue 1,
    /// points 0 to 2 show, point 1 is highlighted, and points 3 and 4 hide.
    /// </summary>
    private void Refresh()
    {
        List<PackedSprite> points = new List<PackedSprite>();
        for (int i = 0; i < transform.childCount; ++i)
        {
            PackedSprite point = transform.GetChild(i).GetComponent<PackedSprite>();
            if (point != null)
            {
                points.Add(point);
            }
        }

        for (int i = 0; i < points.Count; ++i)
        {
            bool used = i < _maxValue;
            points[i].gameObject.active = used;
            if (used)
            {
                points[i].SetColor(i == _currentValue ? ActiveColor : InactiveColor);
            }
        }
    }
}
