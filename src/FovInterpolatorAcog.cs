/*
 * Delays the end of an FOV change: the base class passes the remaining time fraction, so the FOV
 * moves linearly over the first 70% of the duration and holds the end value for the last 30%.
 */
using UnityEngine;

public class FovInterpolatorAcog : FovInterpolatorBase
{
    const float DELAY = 0.3f;

    public FovInterpolatorAcog(Camera camera, float endFov, float duration)
        : base(camera, endFov, duration)
    {
    }

    public override float TimeFunction(float t)
    {
        if (t < DELAY)
        {
            return 0;
        }
        return (t - DELAY) / (1 - DELAY);
    }
}
