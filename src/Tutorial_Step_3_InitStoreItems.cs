/*
 * Tutorial hook on a store plate that sets up the plate and a buy button for one shop item and
 * records when that button reports a purchase. Init moves the purchase callback from any previous
 * handler to the new one and remembers a weapon item's weapon. IsBuyedByThisButton reports each
 * purchase once.
 */
using UnityEngine;

public class Tutorial_Step_3_InitStoreItems : MonoBehaviour
{
    public Weapon _weaponForEquip;

    private InventoryShopItem _item;
    private BuyEquipEquippedHandler _buyHandler;
    private bool _isBuyed;

    public void Init(ShopConfigItem item, GameObject buyButton)
    {
        Init(item, buyButton, true);
    }

    public void Init(ShopConfigItem item, GameObject buyButton, bool isSaleAllowed)
    {
        _isBuyed = false;
        // An item that is not an InventoryShopItem leaves _item null, so the buy handler is not
        // set up.
        _item = item as InventoryShopItem;

        InventoryStoreFrontItemPlate plate = GetComponent<InventoryStoreFrontItemPlate>();
        if (plate != null)
        {
            plate.Init(item, false, false);
        }

        WeaponShopItem weaponItem = item as WeaponShopItem;
        if (weaponItem != null)
        {
            _weaponForEquip = weaponItem.Weapon;
        }

        if (_buyHandler != null)
        {
            // The callback is removed from the old handler first, so a repeated Init doesn't leave
            // it attached to two buttons.
            _buyHandler.RemoveItemPurchaisedAction(OnItemPurchased);
        }
        _buyHandler = buyButton != null ? buyButton.GetComponentInChildren<BuyEquipEquippedHandler>() : null;
        if (_buyHandler != null && _item != null)
        {
            _buyHandler.InitForTutorial(_item, plate, isSaleAllowed);
            _buyHandler.AddItemPurchaisedAction(OnItemPurchased);
        }
    }

    public bool IsBuyedByThisButton()
    {
        if (!_isBuyed)
        {
            return false;
        }
        // Reading the flag consumes it, so a second call returns false until the next purchase.
        _isBuyed = false;
        return true;
    }

    void OnDestroy()
    {
        // The callback is detached so the handler does not call into a destroyed component.
        if (_buyHandler != null)
        {
            _buyHandler.RemoveItemPurchaisedAction(OnItemPurchased);
        }
    }

    private void OnItemPurchased()
    {
        _isBuyed = true;
    }
}
