/*
 * Inspector-set tuning for floating tags: start height, stacking pause, lifetime and fade,
 * vertical stack offset, and a color for each tag kind.
 */
using UnityEngine;

public class AutoTag : MonoBehaviour
{
    public float StartHeightFromFloor = 2.0f;
    public float PauseTimeBeforePrevious = 0.3f;
    public float TimeToLive = 1.5f;
    public float TimeToFade = 0.5f;
    public int StackOffsetY = 10;

    public Color XPColor = Color.white;
    public Color HeadShotColor = Color.red;
    public Color CriticalColor = Color.yellow;
    public Color FreeLabelColor = Color.green;
}
