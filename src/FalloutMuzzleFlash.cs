/*
 * Muzzle flash shown for a fixed 0.08 seconds each time Flash is called.
 */
using UnityEngine;

public class FalloutMuzzleFlash : AnimatedMuzzleFlash
{
    private const float FLASH_TIME = 0.08f;

    public override void Flash()
    {
        ShowFor(FLASH_TIME);
    }
}
