/*
 * Wires the plate's "Button" child either to open the compare screen for a weapon or to show info
 * for other inventory items. Weapon shop items and plain weapons hook a screen switch whose
 * callback, AdjustCompareItemsScreen, fills in the compare screen. Other items hook
 * OnStatsPressed, which shows a localized info popup or, for bundles, a bundle pack dialog.
 */
using UnityEngine;

public class StatsButtonHandler : MonoBehaviour
{
	private WeaponShopItem _weaponShopItem;
	private Weapon _weapon;
	private InventoryShopItem _item;
	private UIButton _button;
	
	public StatsButtonHandler() : base()
	{
	}
	
	public void Init(InventoryShopItem item)
	{	
		_weaponShopItem = item as WeaponShopItem;
		
		if (_weaponShopItem != null)
		{
			Init(_weaponShopItem.Weapon);
		}
		else //info button
		{
			_button = Utils.FindComponent<UIButton>(this.transform, "Button");
			_item = item;
			GUIUtils.HookButton(_button, OnStatsPressed);
		}
	}
	
	public void Init(Weapon weapon)
	{
		_button = Utils.FindComponent<UIButton>(this.transform, "Button");
		_weapon = weapon;
		GUIUtils.HookScreenSwitchButton<CompareItemsScreen>(_button, AdjustCompareItemsScreen);
	}
	
	public void SetScreen(UnityEngine.Object screen)
	{
		// The screen argument is not used; the button is always rebound to the compare screen.
		GUIUtils.UnHookButton(_button);
		GUIUtils.HookScreenSwitchButton<CompareItemsScreen>(_button, AdjustCompareItemsScreen);
	}
	
	public void AdjustCompareItemsScreen(ScreenBase compareItemsScreen)
	{
		CompareItemsScreen compare = compareItemsScreen as CompareItemsScreen;
		// The shop item path clears TappedWeapon and passes the shop item; the plain weapon path
		// passes the weapon itself.
		if (_weaponShopItem != null)
		{
			compare.TappedWeapon = null;
			compare.TappedWeaponItem = _weaponShopItem;
			
			Analytics.LogStatsButtonPressed(_weaponShopItem.NameId);
		}
		else
		{
			compare.TappedWeapon = _weapon;
			Analytics.LogStatsButtonPressed(_weapon.NameId);
		}
	}
	
	public void RenameButton(string newName)
	{
		_button.gameObject.GetComponent<CompositeButton>().SetCaptionText(newName);
	}
	
	private void OnStatsPressed()
	{
		BundleShopItem bundleShopItem = _item as BundleShopItem;
		if (bundleShopItem == null)
		{
			string itemInfo = _item.infoFromItem;
			// Uses the item id as the info key when no info text is set.
			if (string.IsNullOrEmpty(itemInfo))
				itemInfo = _item.id;
			PopupsManager.CreateOKPopupWindow(
				Zenmetor.Localization.Strings.GetString(_item.NameId),
				Zenmetor.Localization.Strings.GetParticularString("StoreItem|Info", itemInfo),
				null,
				false);
		}
		else
		{
			GameObject dialogObj = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Store/BundlePackDialog.prefab");
			PopupWindow popup = PopupsManager.CreatePopupWindow(string.Empty, dialogObj, true);
			BundlePackDialog bundlePackDialog = dialogObj.GetComponent<BundlePackDialog>();
			bundlePackDialog.Init(bundleShopItem);
			// The popup closes once the bundle is purchased.
			bundleShopItem.AddOnPurchaseAction(delegate(string placeholder) { popup.Close();});
		}
	}
}
