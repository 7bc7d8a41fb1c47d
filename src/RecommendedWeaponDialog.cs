/*
 * Fills the popup shown before a mission starts. It shows the recommended item on a store plate
 * stripped of its extra controls, next to the player's current primary and backup weapons. Each
 * weapon has a change button that closes the popup and opens the store. Weapon-change events
 * subscribed in Init refresh those plates and are removed in OnDestroy. OnDestroy also logs
 * whether the recommended item was bought while the dialog was open.
 */
using UnityEngine;
using System;

public class RecommendedWeaponDialog : MonoBehaviour
{
    InventoryShopItem _item;
    PopupWindow _popupWindow;
    bool hadPlayerRecommendedItem;

	public RecommendedWeaponDialog()
	{
	}

	/// <summary>
	/// Same as the four-argument overload with endlessMode false.
	/// </summary>
	public void Init(InventoryShopItem item, System.Action onStart, PopupWindow popupWindow)
	{
		Init(item, onStart, popupWindow, false);
	}

    /// <summary>
    /// Called once after instantiation. The ownership state recorded here is compared in OnDestroy
    /// to detect a purchase made during the dialog, and OnDestroy also reads _item.
    /// </summary>
    public void Init(InventoryShopItem item, System.Action onStart, PopupWindow popupWindow, bool endlessMode)
    {
        _item = item;
        _popupWindow = popupWindow;
        hadPlayerRecommendedItem = _item.IsPurchaised();

        GameObject plate = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Store/ItemPlates/StoreItemPlate.prefab");
        // Removes the stats, upgrade and arrow children so the recommended plate only displays the
        // item.
        DestroyImmediate(Utils.FindTransform(plate.transform, "StatsButtonOffset").gameObject);
        DestroyImmediate(Utils.FindTransform(plate.transform, "UpgradeButtonOffset").gameObject);
        DestroyImmediate(Utils.FindTransform(plate.transform, "Arrows").gameObject);
        plate.transform.parent = Utils.FindTransform(transform, "PlateOffset");
        plate.transform.localPosition = Vector3.zero;

        InventoryStoreFrontItemPlate itemPlate = plate.GetComponent<InventoryStoreFrontItemPlate>();
        itemPlate.Init(_item, false, false);

        InitPlate(true, false);
        InitPlate(false, false);

        UIButton playBtn = Utils.FindComponent<UIButton>(transform, "StartMissionButton");
		UIButton quickPlayBtn = Utils.FindComponent<UIButton>(transform, "PlayButton");
		// In endless mode the callback goes on the quick play button and the start button is
		// hidden. Otherwise it is the other way round.
		if (endlessMode)
		{
			GUIUtils.HookButton(quickPlayBtn, onStart);
			playBtn.gameObject.SetActiveRecursively(false);
		}
		else
		{
			GUIUtils.HookButton(playBtn, onStart);
			quickPlayBtn.gameObject.SetActiveRecursively(false);
		}

		quickPlayBtn.gameObject.SetActiveRecursively(endlessMode);

        Singleton.Player.OnPrimaryWeaponChanged += OnPrimaryChanged;
        Singleton.Player.OnSecondaryWeaponChanged += OnSecondaryChanged;

        gameObject.transform.FindChild("FullScreenButton").gameObject.SetActiveRecursively(false);
    }

    void OnDestroy()
    {
        Singleton.Player.OnPrimaryWeaponChanged -= OnPrimaryChanged;
        Singleton.Player.OnSecondaryWeaponChanged -= OnSecondaryChanged;

        // Counts as purchased only when the item was not owned at Init but is owned now.
        bool isPurchased = !hadPlayerRecommendedItem && _item.IsPurchaised();
        Analytics.LogWeaponRecommended(_item.NameId, isPurchased, _item.price.ToString(), _item.currency);
    }

    public void OnPrimaryChanged()
    {
        InitPlate(true, true);
    }

    public void OnSecondaryChanged()
    {
        InitPlate(false, true);
    }

    /// <summary>
    /// The first call (reinit false) hooks the change button to the matching store adjustment.
    /// Event-driven calls clean up the plate and re-initialise it without hooking again. The power
    /// comparison runs only when the recommended item is a weapon.
    /// </summary>
    void InitPlate(bool isPrimary, bool reinit)
    {
        Transform container = Utils.FindTransform(transform, isPrimary ? "PrimaryItem" : "BackupItem");
        Weapon weapon = isPrimary ? Singleton.Player.PrimaryWeapon : Singleton.Player.SecondaryWeapon;

        UIButton changeButton = Utils.FindComponent<UIButton>(container, "ChangeButton");
        if (!reinit)
        {
            if (isPrimary)
            {
                GUIUtils.HookScreenSwitchButton<StoreScreen>(changeButton, AdjustStoreScreenForPrimary);
            }
            else
            {
                GUIUtils.HookScreenSwitchButton<StoreScreen>(changeButton, AdjustStoreScreenForBackup);
            }
        }

        InventoryStoreFrontItemPlate plate = container.GetComponent<InventoryStoreFrontItemPlate>();
        if (reinit)
        {
            plate.Cleanup();
        }
        plate.Init(weapon, false, false);
        AlignedParent nameLabel = Utils.FindComponent<AlignedParent>(container, "NameText");
        nameLabel.UpdateChildren();

		WeaponShopItem weaponShopItem = _item as WeaponShopItem;
		bool isWeapon = (weaponShopItem != null);
		
		PowerHandler powerHandler = Utils.FindComponent<PowerHandler>(container, "Power");
		if (isWeapon)
		{
            powerHandler.CompareWith(weaponShopItem.Power);
		}
    }

	/// <summary>
	/// Closes this popup before handing the store screen to the weapon kit's primary-slot setup.
	/// </summary>
	public void AdjustStoreScreenForPrimary(ScreenBase storeScreen)
	{
		_popupWindow.Close();
		WeaponKitScreen.AdjustStoreScreenForPrimary(storeScreen);
	}

	public void AdjustStoreScreenForBackup(ScreenBase storeScreen)
	{
		_popupWindow.Close();
		WeaponKitScreen.AdjustStoreScreenForBackup(storeScreen);
	}
}
