/*
 * Shows soft and hard currency amounts on two SpriteText fields, finding each one by child name
 * when it is not assigned.
 */
using UnityEngine;

public class MulticurrencyWidget : MonoBehaviour
{
    public SpriteText SoftText;
    public SpriteText HardText;

    public int Soft { get; private set; }
    public int Hard { get; private set; }

    public void SetValues(int soft, int hard)
    {
        Soft = soft;
        Hard = hard;
        if (SoftText == null)
        {
            SoftText = Utils.FindComponent<SpriteText>(transform, "SoftCurrency");
        }
        if (HardText == null)
        {
            HardText = Utils.FindComponent<SpriteText>(transform, "HardCurrency");
        }
        if (SoftText != null)
        {
            SoftText.Text = Utils.SplitWithCommas(soft);
        }
        if (HardText != null)
        {
            HardText.Text = Utils.SplitWithCommas(hard);
        }
    }

    /// <summary>
    /// Expects at least two entries, soft then hard. Each is rounded to the nearest integer, e.g.
    /// 2.6 becomes 3.
    /// </summary>
    public void SetValues(float[] values)
    {
        SetValues(Mathf.RoundToInt(values[0]), Mathf.RoundToInt(values[1]));
    }
}
