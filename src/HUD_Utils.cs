/*
 * Static HUD helpers: a clamped linear scale over distance, a green-to-red color ramp over
 * distance, and projection of a world point into HUD coordinates centered on the screen.
 */
using UnityEngine;

public class HUD_Utils
{	
    private const float DIST_1 = 1.0f;
    private const float SCALE_1 = 2.0f;
    private const float DIST_2 = 25.0f;
    private const float SCALE_2 = 0.5f;
    
    private const float MIN_COLOR_DIST = 3.0f;
    private const float MAX_COLOR_DIST = 8.0f;
	
	public static float ScaleCoeff(float distance)
	{
        if (distance < DIST_1)
            distance = DIST_1;
        if (distance > DIST_2)
            distance = DIST_2;

        // The scale is linear from 2.0 at distance 1 to 0.5 at distance 25. Example: distance 13
        // gives 2 − 1.5 × 12 / 24 = 1.25.
        float dDist = DIST_2 - DIST_1;
        float dScale = SCALE_1 - SCALE_2;
        return SCALE_1 + -dScale*(distance - DIST_1)/dDist;   // (distance - DIST_1) / dDist <= 1.0f
	}	
	
	public static Color ColorByDist(float dist)
	{
		
        if (dist < MIN_COLOR_DIST)
            return Color.green;
        if (dist > MAX_COLOR_DIST)
            return Color.red;
        // Example: distance 5.5 gives t = 2.5 / 5 = 0.5, halfway between green and red.
        return Color.Lerp(Color.green, Color.red, (dist - MIN_COLOR_DIST) / (MAX_COLOR_DIST - MIN_COLOR_DIST));
	}
	
    public static bool WorldToHUD(Vector3 worldPos, ref Vector3 hudPos)
    {
        Vector3 vpPos = World.Instance.MainCamera.WorldToViewportPoint(worldPos);
        // Viewport coordinates run 0..1; shifting by 0.5 and scaling by the EZ GUI size puts
        // screen center at 0. Example: viewport x 0.75 with width 960 gives 240.
        hudPos.x = GUIUtils.GetEZWidth()  * (vpPos.x - 0.5f);
        hudPos.y = GUIUtils.GetEZHeight() * (vpPos.y - 0.5f);
        
        // Points behind the camera are mirrored, and the return value marks them as not shown.
        if (vpPos.z < 0.0f)
        {
            hudPos.x = -hudPos.x;
            hudPos.y = -hudPos.y;
        }
        
        // Only points in front count as visible; z exactly 0 returns false.
        return vpPos.z > 0.0f;
    }
}
