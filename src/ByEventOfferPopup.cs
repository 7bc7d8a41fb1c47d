/*
 * Fills the offer popup: instantiates a store item plate under _storeItemPlateOffset, shows a
 * cloned copy of the offer's shop item with the discount applied, and records whether it was
 * bought. A purchase closes the parent window, and pressing close logs the outcome to analytics
 * and removes the purchase callback.
 */
using UnityEngine;

public class ByEventOfferPopup : MonoBehaviour
{
  public Transform       _storeItemPlateOffset;
  public SpriteText      _OfferText;
  public MulticurrencyWidget  _mcWidget;
  private bool           _purchased = false;
  private PopupWindow    _parentPopUp;
  private InventoryShopItem _isi;
  private GameObject          _storePlatePrefab;

  public void Init( ByEventOffer.ByEventOfferItem offerItem, PopupWindow parentPopUp )
  {
    _parentPopUp                                 = parentPopUp;
    string PrefabPath                            = "Assets/GUI/Prefabs/Store/ItemPlates/StoreItemPlate.prefab";
    
    _storePlatePrefab                            = Utils.LoadAndInstantiateFromAssetBundles( PrefabPath );
    _storePlatePrefab.transform.parent           = _storeItemPlateOffset;
    _storePlatePrefab.transform.localPosition    = Vector3.zero;
    InventoryStoreFrontItemPlate shopItemPlate   = _storePlatePrefab.GetComponent<InventoryStoreFrontItemPlate>();

    // The shop item is cloned so the discount changes only this copy. Example: price 200 with sale
    // 0.25 becomes 150, oldPrice 200, and the badge format gets 25.
    _isi                                         = ( Singleton.ShopConfig.FindItemById( offerItem._inStoreId ) as InventoryShopItem ).Clone() as InventoryShopItem;
    _isi.oldPrice                                = _isi.price;
    _isi.price                                   = Mathf.RoundToInt( _isi.price * (1f - offerItem._sale) );
    _isi.isOnSale                                = true;
    _isi.badgeType                               = "red";
    _isi.saleText                                = string.Format( Zenmetor.Localization.Strings.GetString( "{0}% OFF" ), Mathf.RoundToInt( offerItem._sale * 100 ) );
    shopItemPlate.Init( _isi as ShopConfigItem, false, false );
    UpdateCurrency();

    _OfferText.Text                              = offerItem._localizationText;
    _isi.AddOnPurchaseAction( OnPurchase );
    // Added to the parent window's close-pressed delegates, so analytics are logged when the
    // player presses close.
    _parentPopUp.AddOnClosePressedDelegate( OnPopUpClose  );
  }

  public void UpdateCurrency()
  {
    _mcWidget.SetValues( new float[]{ Singleton.Player.SoftCurrency, Singleton.Player.HardCurrency } );
  }

  /// <summary>
  /// Sets the purchased flag first so the analytics call on close reports a purchase.
  /// </summary>
  private void OnPurchase( string id )
  {
    _purchased = true;
    if ( null != _storePlatePrefab && null != _storePlatePrefab.GetComponent<InventoryStoreFrontItemPlate>() )
    {
      DestroyImmediate( _storePlatePrefab.GetComponent<InventoryStoreFrontItemPlate>() );
    }
    _parentPopUp.Close();
  }

  private void OnPopUpClose()
  {
    // Logs the discounted price of the clone and whether a purchase happened before this close.
    Analytics.LogOneTimeOffer( _isi.NameId, _isi.price, _isi.currency, _purchased );
    _isi.RemoveOnPurchaseAction( OnPurchase );
  }
}
