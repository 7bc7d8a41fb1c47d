/*
 * Interpolates the FOV linearly by using the remaining time fraction unchanged.
 */
using UnityEngine;

public class FovLerper : FovInterpolatorBase
{
    public FovLerper(Camera camera, float endFov, float duration)
        : base(camera, endFov, duration)
    {
    }

    public override float TimeFunction(float t)
    {
        return t;
    }
}
