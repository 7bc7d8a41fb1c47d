/*
 * Places a colored sale badge or a "new" badge on a shop item plate and keeps a countdown timer on
 * it. Init reads the sale text, badge color and unlock level from an inventory or currency item,
 * activates one matching sprite at an offset taken from the plate, and subscribes to purchase and
 * grenade equip events that destroy the badge. Update refreshes the timer each frame. When an
 * overridden end time has passed, Update tells the plate's buy handler the sale ended and destroys
 * the badge; OnDestroy removes the subscriptions.
 */
using UnityEngine;
using System;

public class SaleBadgeHandler : MonoBehaviour
{
	public GameObject BadgeSpritesParent;
	public PackedSprite BadgeBlueSprite;
	public PackedSprite BadgeCyanSprite;
	public PackedSprite BadgeGreenSprite;
	public PackedSprite BadgeOrangeSprite;
	public PackedSprite BadgeRedSprite;
	public PackedSprite BadgeVioletSprite;
	public PackedSprite BadgeNewSprite;

	/// <summary>
	/// Holds the chosen sprite, the transform whose local position it copies, and whether it is the
	/// "new" badge, which skips the sale text.
	/// </summary>
	protected struct BadgeData
	{
		public bool _badgeNEW;
		public PackedSprite _neededSprite;
		public Transform _neededSpriteLocation;

		public BadgeData(bool badgeNEW, PackedSprite neededSprite, Transform neededSpriteLocation)
		{
			_badgeNEW = badgeNEW;
			_neededSprite = neededSprite;
			_neededSpriteLocation = neededSpriteLocation;
		}
	}

	private InventoryShopItem _inventoryShopItem;
	private GrenadeShopItem _grenadeShopItem;
	private CurrencyShopItem _currencyShopItem;
	private ShopConfigItem _item;
	private SpriteText _timer;
	private BuyEquipEquippedHandler _buyHandler;

	public void Init(ShopConfigItem item, Transform plate)
	{
		_item = item;
		_buyHandler = plate.GetComponentInChildren<BuyEquipEquippedHandler>();

		string saleText = string.Empty;
		string badgeType = string.Empty;
		int levelRequired = 0;

		_inventoryShopItem = _item as InventoryShopItem;
		if (_inventoryShopItem != null)
		{
			_inventoryShopItem.AddOnPurchaseAction(OnPurchaise);
			saleText = _inventoryShopItem.saleText;
			badgeType = _inventoryShopItem.badgeType.ToLower();
			levelRequired = _inventoryShopItem.unlockLevel;

			_grenadeShopItem = _inventoryShopItem as GrenadeShopItem;
			if (_grenadeShopItem != null)
			{
				_grenadeShopItem.AddEquipStateChangedAction(DestroyBadge);
			}
		}
		else
		{
			_currencyShopItem = _item as CurrencyShopItem;
			if (_currencyShopItem != null)
			{
				saleText = _currencyShopItem.saleDescription;
				badgeType = _currencyShopItem.badgeType.ToLower();
				levelRequired = 0;
			}
		}

		// An item whose unlock level equals the player's current level is shown as new, whatever
		// its configured color.
		if (Singleton.Player.Level == levelRequired)
		{
			badgeType = "new";
		}
	
		// Deactivates every badge sprite, then reactivates only the parent, so only the sprite
		// picked below will show.
		BadgeSpritesParent.SetActiveRecursively(false);
		BadgeSpritesParent.active = true;

		Transform saleBadgeOffsetTransform = plate.FindChild("ItemCenter/Offsets/SaleBadgeOffset");

		BadgeData data;
		
		// Badge types are compared in lower case; "blue", an empty string or any unknown value
		// falls back to blue.
		switch (badgeType)
		{
			case "cyan":
				data = new BadgeData(false, BadgeCyanSprite, saleBadgeOffsetTransform.FindChild("CyanBadgeOffset"));
				break;
			case "green":
				data = new BadgeData(false, BadgeGreenSprite, saleBadgeOffsetTransform.FindChild("GreenBadgeOffset"));
				break;
			case "orange":
				data = new BadgeData(false, BadgeOrangeSprite, saleBadgeOffsetTransform.FindChild("OrangeBadgeOffset"));
				break;
			case "red":
				data = new BadgeData(false, BadgeRedSprite, saleBadgeOffsetTransform.FindChild("RedBadgeOffset"));
				break;
			case "violet":
				data = new BadgeData(false, BadgeVioletSprite, saleBadgeOffsetTransform.FindChild("VioletBadgeOffset"));
				break;
			case "new":
				data = new BadgeData(true, BadgeNewSprite, saleBadgeOffsetTransform.FindChild("NewBadgeOffset"));
				break;
			case "blue":
			default:
				data = new BadgeData(false, BadgeBlueSprite, saleBadgeOffsetTransform.FindChild("BlueBadgeOffset"));
				break;
		}
		
		// A "new" badge is skipped for inventory items that are already equipped or available to
		// equip.
		if (data._badgeNEW && _inventoryShopItem != null)
		{
			if (_inventoryShopItem.IsEquipped() || _inventoryShopItem.IsAvailableForEquipment())
			{
				// Don't create badge for the item if it already equipped
				return;
			}
		}

		data._neededSprite.gameObject.SetActiveRecursively(true);		
		data._neededSprite.gameObject.transform.localPosition = data._neededSpriteLocation.localPosition;		

		// apply settings
		if (!data._badgeNEW)
		{
			SpriteText badgeText = Utils.FindComponent<SpriteText>(data._neededSprite.gameObject.transform, "SaleText");
			// Empty sale text shows the literal "SALE"; otherwise the text is used as a
			// localization key.
			badgeText.text = saleText != string.Empty ? Zenmetor.Localization.Strings.GetString(saleText) : "SALE";
		}

		// apply timer
		_timer = Utils.FindComponent<SpriteText>(data._neededSprite.gameObject.transform, "SaleTimer");
		// The timer is hidden unless the item has an override end, but Update still writes its
		// text.
		if (null != _timer)
		{
			if (!_item.overrideEnd.HasValue)
			{
				_timer.gameObject.active = false;
			}
		}
	}

	private void OnDestroy()
	{
		if (_inventoryShopItem != null)
		{
			_inventoryShopItem.RemoveOnPurchaseAction(OnPurchaise);
		}
		if (_grenadeShopItem != null)
		{
			_grenadeShopItem.RemoveEquipStateChangedAction(DestroyBadge);
		}
	}

	/// <summary>
	/// Bundles and consumables keep their badge after purchase.
	/// </summary>
	private void OnPurchaise(string id)
	{
		// we should not do this for bundles and consumables
		if (_inventoryShopItem as ConsumableShopItem == null && _inventoryShopItem as BundleShopItem == null)
		{
			DestroyBadge();
		}
	}

	private void DestroyBadge()
	{
		if (gameObject != null)
		{
			UnityEngine.Object.DestroyObject(gameObject);
		}
	}

	private void Update()
	{
		// The sale ends once the remaining time reaches zero or below.
		if (_item.overrideEnd.HasValue && _item.overrideTimeLeft <= TimeSpan.Zero)
		{
			_buyHandler.OnSaleEnded();
			DestroyBadge();
		}

		if (null != _timer)
		{
			// Days are folded into hours so the display can go past 24; for example, 1 day 3 h 5
			// min 9 s shows 27:05:09.
			int hours = ((24 * _item.overrideTimeLeft.Days) + _item.overrideTimeLeft.Hours);
			_timer.Text =  string.Format("{0:00}:{1:00}:{2:00}", hours, _item.overrideTimeLeft.Minutes, _item.overrideTimeLeft.Seconds);
		}
	}
}
