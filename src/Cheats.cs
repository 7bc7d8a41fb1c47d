/*
 * Holds constant cheat switches, all set to false, and a helper that pulls every camera cull layer
 * in to one unit.
 */
using System.Diagnostics;
 
using UnityEngine;

public class Cheats
{
	public const bool GodModeEnabled = false;
	public const bool EnemiesImmortal = false;
	public const bool EnemiesFreezed = false;

	public const bool MeleeKillBoostEnabled = false;

    /// <summary>
    /// Calls to this method are removed at compile time unless the CHEATS_ENABLED symbol is
    /// defined.
    /// </summary>
    [Conditional("CHEATS_ENABLED")]
    public static void SetClipOfAllLayersToMin()
    {
        var cullDist = Camera.main.GetComponent<LayerCullDistances>();
        if (cullDist == null)
        {
            return;
        }
        foreach (var layer in cullDist.Layers)
        {
            layer.CullDistance = 1.0f;
        }
        cullDist.UpdateCullDistances();
    }
}
