/*
 * Fills one offer cell. Awake caches the name label and the image container, and SetOfferItem must
 * come after it because it uses them. SetOfferItem places the item's prefab under the container,
 * shows the localized name, halves item.price and passes the item and buy delegate to the
 * BuyEquipEquippedHandler on this object. OnDestroy multiplies the price by 2 again.
 */
using UnityEngine;
using System;
using Zenmetor.AssetBundles;

/// <summary>
/// FKClub Offer ItemCell.
/// </summary>
public class FKCOffer : MonoBehaviour
{
    #region Private Properties
    private SpriteText          _itemNameText;
    private Transform           _weaponImageContainer;
    private InventoryShopItem   _item;
    #endregion

    #region Public methods

    /// <summary>
    /// Sets the offer item.
    /// </summary>
    /// <param name="item">Item.</param>
    /// <param name="buyDelegate">Buy delegate.</param>
    public void SetOfferItem(InventoryShopItem item, System.Action buyDelegate)
    {
        _item               = item;

        // item prefab in content
        GameObject prefabObj    = Utils.LoadAndInstantiateFromAssetBundles(item.FullPrefab);

        prefabObj.transform.parent          = _weaponImageContainer;
        prefabObj.transform.localPosition   = Vector3.zero;
        prefabObj.transform.localRotation   = Quaternion.identity;

        // item name
        _itemNameText.Text = Zenmetor.Localization.Strings.GetString(item.NameId);

        // Halved before the handler's Init call, and doubled back in OnDestroy. Each call of
        // SetOfferItem halves it again and adds the delegate again.
        item.price /= 2;
        
        // item buyed state
        BuyEquipEquippedHandler buyEquipHandler = GetComponent <BuyEquipEquippedHandler>();
        
        buyEquipHandler.Init(item, null, true);
        buyEquipHandler.BuyButtonDelegate += buyDelegate;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Only when SetOfferItem has set an item is the price doubled back.
    /// </summary>
    private void OnDestroy ()
    {
        if (null != _item)
        {
            _item.price *= 2;
        }
    }

    private void Awake ()
    {
        _itemNameText           = Utils.FindComponent<SpriteText>   (transform,     "ItemNameLabel");
        _weaponImageContainer   = Utils.FindTransform               (transform,     "WeaponImageContainer");
    }
    #endregion
}
