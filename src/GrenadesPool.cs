/*
 * Keeps preloaded grenade models by type: Awake creates 3 fragmentation, 3 flashbang and 10 rocket
 * grenades under this object and hides them. GetGrenade hands out the first hidden item of the
 * requested type and shows it. When none is free, it loads an extra one marked as outside the
 * pool. Release hides pooled items and brings them back here, while extra ones are destroyed, so
 * the pool keeps its startup size.
 */
using System.Collections.Generic;
using UnityEngine;

public class GrenadesPool : MonoBehaviour
{
    public enum GrenadeType { Flashbang, Fragmentation, Rocket };

    private const string OBJECT_NAME = "GrenadesPool";

    private readonly Dictionary<GrenadeType, string> _grenadePrefabPaths = new Dictionary<GrenadeType, string>
    {
        { GrenadeType.Flashbang, "Assets/Weapons/Flashbang/Flashbang.FBX" },
        { GrenadeType.Fragmentation, "Assets/Weapons/FragGrenade/FragGrenade.FBX" },
        { GrenadeType.Rocket, "Assets/Weapons/GrenadeLauncher/Grenade.FBX" },
    };

    private List<GrenadePoolItem> _pool = new List<GrenadePoolItem>();

    public static GrenadesPool Create()
    {
        return new GameObject(OBJECT_NAME).AddComponent<GrenadesPool>();
    }

    /// <summary>
    /// Showing the item is what marks it as taken, since IsAvailable only accepts inactive objects.
    /// </summary>
    public GrenadePoolItem GetGrenade(GrenadeType grenadeType)
    {
        foreach (GrenadePoolItem grenade in _pool)
        {
            if (grenade.IsAvailable(grenadeType))
            {
                grenade.SetVisible(true);
                return grenade;
            }
        }

        return CreateNonPoolGrenade(grenadeType);
    }

    public void Release(GrenadePoolItem grenade)
    {
        if (grenade.NotInPool)
        {
            Destroy(grenade.GrenadeObject);
            return;
        }

        grenade.SetVisible(false);
        // Reparenting undoes the parenting from use, so the hidden grenade stays under the pool.
        grenade.GrenadeObject.transform.parent = this.transform;
    }

	private void Awake()
	{
        AddGrenadesToPool(GrenadeType.Fragmentation, 3);
        AddGrenadesToPool(GrenadeType.Flashbang, 3);
        AddGrenadesToPool(GrenadeType.Rocket, 10);
		HideAll();
	}

	private void AddGrenadesToPool(GrenadeType grenadeType, int grenadesCount)
	{
		for (int i = 0; i < grenadesCount; ++i)
		{
			AddGrenadeToPool(grenadeType);
		}
	}

	private void AddGrenadeToPool(GrenadeType grenadeType)
	{
		_pool.Add(LoadGrenade(grenadeType));
	}

	/// <summary>
	/// Every requested type needs a path in the dictionary, or the lookup throws.
	/// </summary>
	private GrenadePoolItem LoadGrenade(GrenadeType grenadeType)
	{
		GameObject grenade = Utils.LoadAndInstantiateFromAssetBundles(_grenadePrefabPaths[grenadeType]);
        grenade.transform.parent = this.transform;

        return new GrenadePoolItem(grenadeType, grenade);
	}

    private void HideAll()
    {
        foreach (GrenadePoolItem grenade in _pool)
        {
            grenade.SetVisible(false);
        }
    }

    private GrenadePoolItem CreateNonPoolGrenade(GrenadeType grenadeType)
    {
        GrenadePoolItem grenade = LoadGrenade(grenadeType);
        grenade.NotInPool = true;

        return grenade;
    }
}
