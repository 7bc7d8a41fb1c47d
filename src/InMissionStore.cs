/*
 * Builds an in-mission purchase popup for one consumable kind, chosen by the id in the
 * ConsumableInfo passed to Init. Init picks the shop item type to match, reads the player's
 * current count of that consumable and subscribes to the player's matching amount-change callback.
 * It then collects up to three matching InventoryShopItems from the shop config and fills the
 * Offer0 to Offer2 children with a name, an icon and a buy button. Finally it wraps itself in a
 * PopupWindow with no OK button and unpauses the world when that window closes. The amount labels
 * are refreshed on every count change, and OnDestroy drops the subscription that Init chose by the
 * same id.
 */
using UnityEngine;

public class InMissionStore : MonoBehaviour
{
	private const int OFFERS_COUNT = 3;

	private PopupWindow _mainPopup;
	private System.Collections.Generic.List<InventoryShopItem> _offers;
	private System.Collections.Generic.List<GameObject> _offersGameObjects;
	private string _id;

	public void Init(Player.ConsumableInfo info)
	{
		_id = info.Id;
		name = "InMissionStore";

		// An id outside the four cases leaves the type as object, the amount at 0 and no callback
		// subscribed; no InventoryShopItem's runtime type equals object exactly, so the filter
		// below matches nothing.
		System.Type charecteristics = typeof(object);
		int amount = 0;
		string sourceNameId = info.NameId;
		switch(_id)
		{
			case "knives":
				charecteristics = typeof(ThrowingKnifeShopItem);
				amount = Singleton.Player.ThrowingKnivesAmount;
				Singleton.Player.AddThrowingKnivesAmountChangedDelegate(new System.Action(UpdateKnivesAmount));
				break;
			case "grenades":
				charecteristics = typeof(GrenadeShopItem);
				amount = Singleton.Player.GetCurrentGrenadesCount();
				Singleton.Player.AddGrenadesAmountChangedDelegate(new System.Action(UpdateGrenadesAmount));
				// Grenades title the popup with the currently equipped grenade's name id instead
				// of the id from the info.
				sourceNameId = Singleton.Player.CurrentGrenade.NameID;
				break;
			case "reactix":
				charecteristics = typeof(ReactixShopItem);
				amount = Singleton.Player.GetReactixAmount();
				Singleton.Player.AddReactixAmountChangedDelegate(new System.Action(UpdateReactixAmount));
				break;
			case "medkits":
				charecteristics = typeof(MedkitShopItem);
				amount = Singleton.Player.MedkitsAmount;
				Singleton.Player.AddMedkitsAmountChangeDelegate(new System.Action(UpdateMedkitsAmount));
				break;
		}

		string buyType = Zenmetor.Localization.Strings.GetString(sourceNameId);
		// The format pattern itself is a localization key, so the translated pattern is filled
		// with the translated item name.
		string popupTitle = string.Format(Zenmetor.Localization.Strings.GetString("BUY {0}"), buyType);

		_offers = new System.Collections.Generic.List<InventoryShopItem>(OFFERS_COUNT);
		_offersGameObjects = new System.Collections.Generic.List<GameObject>(OFFERS_COUNT);

		foreach(var grp in Singleton.ShopConfig.groups)
		{
			if(grp.itemRefs == null)
				continue;

			foreach(var reference in grp.itemRefs)
			{
				var shopItem = reference.item as InventoryShopItem;
				// The exact runtime-type comparison excludes subclasses of the target type, and
				// Contains skips an item that is referenced from more than one group.
				if(shopItem == null || shopItem.GetType() != charecteristics || _offers.Contains(shopItem))
					continue;

				GrenadeShopItem grenade = shopItem as GrenadeShopItem;

				// Grenade offers are limited to the grenade type the player currently has
				// equipped.
				if(grenade != null && grenade.CurrentGrenadeType != Singleton.Player.CurrentGrenade)
					continue;

				_offers.Add(shopItem);
				// Stops scanning the current group once three offers are collected.
				if(_offers.Count >= OFFERS_COUNT)
					break;
			}
		}

		// InitOffer reads _offers[i] for each of the three slots, so the shop config must supply
		// at least three matching items; slot i in both lists refers to the same offer.
		for(int i = 0; i < OFFERS_COUNT; i++)
		{
			_offersGameObjects.Add(Utils.FindObject(gameObject, string.Format("Offer{0}", i)));
			InitOffer(i);
		}

		// Passing false selects the small popup prefab; the store's own object becomes the
		// window's content and is reparented under it.
		_mainPopup = PopupsManager.CreatePopupWindow(popupTitle, gameObject, false);
		_mainPopup.RemoveOKButton();

		// PopupWindow runs its close delegates from OnDestroy, so the world is unpaused however
		// the window goes away.
		_mainPopup.AddOnCloseDelegate(() => World.IsPaused = false);

		// Sets the starting count on all three slots; later changes arrive through the subscribed
		// callback.
		UpdateAmount(amount);
	}

	/// <summary>
	/// A new delegate over the same method and target compares equal in C#, so this wrapper
	/// identifies the one added in Init.
	/// </summary>
	private void OnDestroy()
	{
		switch(_id)
		{
			case "knives":
				Singleton.Player.RemoveThrowingKnivesAmountChangedDelegate(new System.Action(UpdateKnivesAmount));
				break;
			case "grenades":
				Singleton.Player.RemoveGrenadesAmountChangedDelegate(new System.Action(UpdateGrenadesAmount));
				break;
			case "medkits":
				Singleton.Player.RemoveMedkitsAmountChangedDelegate(new System.Action(UpdateMedkitsAmount));
				break;
			case "reactix":
				Singleton.Player.RemoveReactixAmountChangedDelegate(new System.Action(UpdateReactixAmount));
				break;
		}
	}

	/// <summary>
	/// Each of these four callbacks rereads the player's current count and pushes it to every slot.
	/// </summary>
	public void UpdateKnivesAmount()
	{
		UpdateAmount(Singleton.Player.ThrowingKnivesAmount);
	}

	public void UpdateGrenadesAmount()
	{
		UpdateAmount(Singleton.Player.GetCurrentGrenadesCount());
	}

	public void UpdateMedkitsAmount()
	{
		UpdateAmount(Singleton.Player.MedkitsAmount);
	}

	public void UpdateReactixAmount()
	{
		UpdateAmount(Singleton.Player.GetReactixAmount());
	}

	/// <summary>
	/// Finds each slot by name again instead of using _offersGameObjects, and every slot shows the
	/// same number.
	/// </summary>
	public void UpdateAmount(int amount)
	{
		for(int i = 0; i < OFFERS_COUNT; i++)
		{
			UpdateAmount(amount, Utils.FindObject(gameObject, string.Format("Offer{0}", i)));
		}
	}

	/// <summary>
	/// Writes the count, then places the AmountLabel and the count at the same x, half the label
	/// width minus the count width; for example, widths of 60 and 20 put both at x = 20.
	/// </summary>
	public void UpdateAmount(int amount, GameObject parent)
	{
		SpriteText countText = Utils.FindComponent<SpriteText>(parent, "AmountCount");
		countText.Text = amount.ToString();

		SpriteText preCountText = Utils.FindComponent<SpriteText>(parent, "AmountLabel");
		float preCountWidth = preCountText.GetWidth(preCountText.Text);
		float countWidth = countText.GetWidth(countText.Text);

		Vector3 lbPos = preCountText.transform.localPosition;
		Vector3 cntPos = countText.transform.localPosition;

		lbPos.x = (preCountWidth - countWidth) / 2;
		cntPos.x = (preCountWidth - countWidth) / 2;

		preCountText.transform.localPosition = lbPos;
		countText.transform.localPosition = cntPos;
	}

	private void InitOffer(int i)
	{
		InventoryShopItem item = _offers[i];
		GameObject offerObject = _offersGameObjects[i];

		SpriteText offerNameLabel = Utils.FindComponent<SpriteText>(offerObject, "Name");
		offerNameLabel.Text = Zenmetor.Localization.Strings.GetString(item.ShortNameId);

		GameObject icon = null;

		// The icon is instantiated from the item's full prefab and centred under the slot's
		// IconOffset child.
		icon = Utils.LoadAndInstantiateFromAssetBundles(item.FullPrefab);
		icon.transform.parent = offerObject.transform.FindChild("IconOffset");
		icon.transform.localPosition = Vector3.zero;

		BuyEquipEquippedHandler buyButtonHandler = Utils.FindComponent<BuyEquipEquippedHandler>(offerObject, "BuyButton");
		buyButtonHandler.Init(item, null, false);

		// Each buy press logs an analytics event that records whether the player had enough funds
		// at that moment.
		buyButtonHandler.BuyButtonDelegate += () =>
		{
			Analytics.LogIngameStoreConsumablePurchased(item, Singleton.Player.HaveFunds(item));
		};
	}
}
