/*
 * Starts a helicopter strike. It takes a target point and a start point from the current zone's
 * markers, or derives them from the player position, then hands both to a new HelicopterModel.
 */
using UnityEngine;
using Zenmetor.AssetBundles;

public static class Helicopter
{
    private const string MODEL_PATH = "Assets/Helicopter/Model/Heli_Small.FBX";
    private const float FALLBACK_HEIGHT = 25.0f;
    private const float FALLBACK_DISTANCE = 60.0f;

    public static void Spawn()
    {
        GameZone zone = World.Gameplay != null ? World.Gameplay.Zone : null;
        Vector3 playerPos = World.PlayerControllerTransform != null ? World.PlayerControllerTransform.position : Vector3.zero;

        // Fallback target: 25 units above the player and 30 units forward, so a player at the
        // origin gives (0, 25, 30).
        Vector3 target = playerPos + Vector3.up * FALLBACK_HEIGHT + Vector3.forward * (FALLBACK_DISTANCE * 0.5f);
        if (zone != null && zone.HeliTargetZone != null)
        {
            target = zone.HeliTargetZone.transform.position;
        }

        // The fallback start is 60 units back from the target, so a target at (0, 25, 30) starts
        // the flight at (0, 25, -30).
        Vector3 from = target + Vector3.back * FALLBACK_DISTANCE;
        if (zone != null && zone.HeliSpawnPoint != null)
        {
            from = zone.HeliSpawnPoint.transform.position;
        }

        // A failed load gives a null prefab, which Create replaces with an empty object.
        GameObject prefab = AssetBundles.Load(MODEL_PATH) as GameObject;
        HelicopterModel model = HelicopterModel.Create(prefab);
        model.Strike(from, target);
    }
}
