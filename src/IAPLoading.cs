/*
 * Drives the store's purchase UI around an in-app purchase plugin. It shows a loading icon, a
 * request popup or a transaction popup, and records which one is active in State. For the two
 * loading states, the next Update clears the icon or popup and runs the stored _onLoad callback.
 * The constructor subscribes to the plugin's pending, failed, cancelled and store-items events.
 * Pending receipts are matched to shop config items, delivered and confirmed; failures and
 * cancellations close the popup and log analytics. Purchases start from ConfirmBuy, after the
 * alert opened by ShowIAPBuyConfirmation is answered, or from OnPurchaseInitiated.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Zenmetor.Plugins.AInAppPurchase;

public class IAPLoading : MonoBehaviour
{
    /// <summary>
    /// Update acts only on LOADING_ICON and LOADING_POPUP; NONE and TRANSACTION_POPUP leave it idle
    /// until a handler resets State.
    /// </summary>
    public enum IAPsState
    {
        NONE,
        LOADING_ICON,
        LOADING_POPUP,
        TRANSACTION_POPUP
    }
	
	public PopupWindow PopupWindow { get; private set; }

	/// <summary>
	/// The handlers are added to static plugin events, so each constructed instance adds its own
	/// set of handlers, and nothing in this class removes them.
	/// </summary>
	public IAPLoading()
	{
        State = IAPsState.NONE;
		PopupWindow = null;

        AInAppPurchase.PurchasePending += HandlePurchasePending;
        AInAppPurchase.PurchaseFailed += HandlePurchaseFailed;
        AInAppPurchase.PurchaseCancelled += HandlePurchaseCancelled;
        AInAppPurchase.StoreItemsReceived += HandleStoreItemsReceived;
	}
	
	/// <summary>
	/// Any non-null product list counts as received, including an empty one.
	/// </summary>
	private bool WasProductListReceived()
	{
        return ICInAppPurchase.GetInstance().GetAvailableProducts() != null;
	}
	
	/// <summary>
	/// The existing popup and icon are cleared first, so the no-network popup is the only one left
	/// and PopupWindow now points at it.
	/// </summary>
	public void CreateNoNetworkDialog( Action onClose )
	{
		RemovePopup();
		RemoveIcon();
		PopupWindow = GUIUtils.CreateNoNetworkPopup();

		PopupWindow.RemoveCurrency();
		if ( null != onClose )
		{
			PopupWindow.AddOnCloseDelegate( onClose );
		}
	}
	
	/// <summary>
	/// PopupWindow is not set to null here, so it still references the closed window afterwards and
	/// later calls may close it again.
	/// </summary>
	private void RemovePopup()
	{
		if ( null != PopupWindow )
		{
			PopupWindow.Close();
		}
	}
	
	public void RemoveIcon()
	{
		if ( null != _loadingIcon )
		{
			Destroy( _loadingIcon );
			_loadingIcon = null;
		}
	}
	
	/// <summary>
	/// Without network, this shows the no-network popup and returns before State or _onLoad are
	/// set, so onLoad never runs. Otherwise the icon is parented under the scene object named
	/// "StoreLoadingOffset", which must exist, and LOADING_ICON makes the next Update remove the
	/// icon and call _onLoad.
	/// </summary>
	public void CreateLoadingIcon( Action onLoad )
	{
		if( !Utils.IsNetworkReachable() )
		{
			CreateNoNetworkDialog( null );
			return;
		}
		_loadingIcon = Utils.LoadAndInstantiateFromAssetBundles( "Assets/GUI/Prefabs/Store/InventoryItemLoading.prefab" );
		_loadingIcon.transform.parent = GameObject.Find( "StoreLoadingOffset" ).transform;			
		_loadingIcon.transform.localPosition = Vector3.zero;
		State = IAPsState.LOADING_ICON;
		_onLoad = onLoad;
	}

	/// <summary>
	/// Returns without touching State once products are known. On the two checked build types, a
	/// missing network shows the no-network popup with onCancel as its close callback. On other
	/// build types no popup is made, but State still becomes LOADING_POPUP, so the next Update
	/// closes whatever PopupWindow references and calls _onLoad.
	/// </summary>
	public void CreateRequestDialog( string title, Action onCancel )
	{
        if (WasProductListReceived()) return;

		if( AJavaTools.Properties.IsBuildGoogle() || AJavaTools.Properties.IsBuildTStore() )
		{
            if (!Utils.IsNetworkReachable())
            {
                CreateNoNetworkDialog( onCancel );
                return;
            }
			GameObject dialog = Utils.LoadAndInstantiateFromAssetBundles( "Assets/GUI/Prefabs/Store/IAPLoading.prefab" );
			UIButton button = Utils.FindComponent<UIButton>( dialog, "CancelButton" );
			// PopupWindow is read when the button is pressed, so the cancel handler closes
			// whichever popup is current at that moment and then runs onCancel.
			GUIUtils.HookButton( button, () => { 
                PopupWindow.Close(); 
                if ( null != onCancel )
                {
                    onCancel();
                }
            } );
			
			PopupWindow = PopupsManager.CreatePopupWindow( title, dialog, false );
			PopupWindow.RemoveCloseButton();
        }
		
        State = IAPsState.LOADING_POPUP;
	}
	
	/// <summary>
	/// _currentItem is what HandlePurchasePending delivers and HandleError logs. TRANSACTION_POPUP
	/// is ignored by Update, so the popup stays until a success or error handler closes it. The
	/// no-network return leaves State and _currentItem unchanged.
	/// </summary>
	public void CreateTransactionDialog( IAPShopConfigItem item )
	{
		if( AJavaTools.Properties.IsBuildGoogle() || AJavaTools.Properties.IsBuildTStore() )
		{
            if (!Utils.IsNetworkReachable())
            {
                CreateNoNetworkDialog( null );
                return;
            }
			GameObject dialog = Utils.LoadAndInstantiateFromAssetBundles( "Assets/GUI/Prefabs/Store/Loading.prefab" );
			PopupWindow = PopupsManager.CreatePopupWindow( Zenmetor.Localization.Strings.GetString( "LOADING..." ), dialog, false );
			PopupWindow.RemoveCloseButton();
		}
		
		State = IAPsState.TRANSACTION_POPUP;
		_currentItem = item;
	}

    /// <summary>
    /// Linear scan that returns the first IAP item whose productId matches exactly, case included,
    /// or null when none matches.
    /// </summary>
    IAPShopConfigItem GetIapShopConfigItem(string productId)
    {
        ShopConfig shopConfig = Singleton.Instance.shopConfig;
        foreach (ShopConfigItem item in shopConfig.items)
        {
            IAPShopConfigItem iapShopConfigItem = item as IAPShopConfigItem;
            if ((iapShopConfigItem != null) && iapShopConfigItem.productId.Equals(productId))
            {
                return iapShopConfigItem;
            }
        }
        return null;
    }

    /// <summary>
    /// Uses the scene's IAPLoading instance. An unknown id returns before anything changes.
    /// Otherwise _isVGP is set so the next tracking send also sends the extra VGP event.
    /// </summary>
    public static void OnPurchaseInitiated(string productId)
    {
        IAPLoading iapLoader = Utils.FindObjectOfType<IAPLoading>();
        IAPShopConfigItem item = iapLoader.GetIapShopConfigItem(productId);

        if (item == null) return;

        iapLoader._isVGP = true;
        BuyEquipEquippedHandler.BuyItem(item);

        Debug.Log(String.Format("IAPLoading.OnPurchaseInitiated( {0} )",productId));
    }
	
	/// <summary>
	/// The int cast truncates the amount, e.g. 1000.9 shows as 1000. Any currency other than "soft"
	/// is labelled as hard currency, but the achievement fires only for exactly "hard". The OK
	/// popup appears only on the two checked builds; analytics and tracking run on every build.
	/// </summary>
	public void CreateSuccessDialog( CurrencyShopItem item )
	{		
		if( null != PopupWindow )
		{
			PopupWindow.Close();
		}
        State = IAPsState.NONE;
		int n = (int)item.amount;
		string message = Zenmetor.Localization.Strings.GetString( "YOU SUCCESSFULLY PURCHASED [N] [CURRENCY]" );
		message = message.Replace( "[N]", n.ToString() );
		bool isSoftCurrency = item.currency.Equals( "soft" );
		message = message.Replace( "[CURRENCY]", isSoftCurrency ? Zenmetor.Localization.Strings.GetString( "CASH" ) : Zenmetor.Localization.Strings.GetString( "IDS_HARD_CURRENCY" ) );
		if( AJavaTools.Properties.IsBuildGoogle() || AJavaTools.Properties.IsBuildTStore() )
		{
			PopupsManager.CreateOKPopupWindow( Zenmetor.Localization.Strings.GetString( "SUCCESS" ), message, null, false );
		}
		bool isHardCurrency = item.currency.Equals( "hard" );
		if( isHardCurrency )
		{
			SocialHelper.TriggerSessionM( "CONTRACTKILLER2_ACHIEVE_IAP", 100f );
		}
		
        Analytics.LogIAPCompleted(item, GUIUtils.IsInMission);

        ProcessPlayHavenTracking(item.productId, PlayHaven.PurchaseResolution.Buy);
    }
    /// <summary>
    /// The message prefab and the item's own prefab are instantiated on every build, but only the
    /// two checked builds wrap them in an OK popup. Unlike the currency overload, this one also
    /// removes the loading icon.
    /// </summary>
    public void CreateSuccessDialog(DirectShopItem item)
    {
        if (null != PopupWindow)
        {
            PopupWindow.Close();
        }
        State = IAPsState.NONE;
        string message = Zenmetor.Localization.Strings.GetString("YOU SUCCESSFULLY PURCHASED [ITEM]");
        message = message.Replace("[ITEM]", item.Name);

        GameObject obj = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Store/DirectItemPopup.prefab");
        GameObject objItem = Utils.LoadAndInstantiateFromAssetBundles(item.FullPrefab);

        Utils.FindComponent<SpriteText>(obj, "Message").Text = message;
        objItem.transform.parent = Utils.FindTransform(obj.transform, "Offset");
        objItem.transform.localPosition = Vector3.zero;

        if (AJavaTools.Properties.IsBuildGoogle() || AJavaTools.Properties.IsBuildTStore())
        {
            PopupsManager.CreateOKPopupWindow(Zenmetor.Localization.Strings.GetString("SUCCESS"), obj, null, false);
        }

        ProcessPlayHavenTracking(item.productId, PlayHaven.PurchaseResolution.Buy);
        RemoveIcon();
    }

    /// <summary>
    /// Each loading state is handled on the frame after it is set and then reset to NONE, so the
    /// callback runs once. Both cases call the same _onLoad, which only CreateLoadingIcon assigns,
    /// so the popup case uses whatever callback was stored last.
    /// </summary>
    private void Update()
    {
        switch (State)
        {
            case IAPsState.LOADING_ICON:
                RemoveIcon();
                if (null != _onLoad)
                {
                    _onLoad();
                }
                State = IAPsState.NONE;
                break;
            case IAPsState.LOADING_POPUP:
                RemovePopup();
                if (null != _onLoad)
                {
                    _onLoad();
                }
                State = IAPsState.NONE;
                break;
        }
    }

 
    /// <summary>
    /// Consumables are detected with a bit test, so a type combining Consumable with other flags
    /// still matches, while a subscription must match exactly. A direct item is delivered only
    /// while the buy-direct flag is set, and the flag is then cleared. Consumable and subscription
    /// receipts are confirmed even when no item was delivered; any other type is only logged.
    /// </summary>
    private void HandlePurchasePending(System.Object sender, ReceiptReceivedEventArgs e)
    {
        Receipt receipt         = e.Receipt;
        var     productId       = receipt.SKU;
        ItemType            itemType    = receipt.Type;
        
        if ((itemType & ItemType.Consumable) != 0)
        {
            DirectShopItem directItem   = Singleton.ShopConfig.items.Find( t => (t.GetType() == typeof(DirectShopItem) && ((DirectShopItem)t).productId.ToLower().Equals(productId))) as DirectShopItem;            
            if( TapJoyManager.buyDirect && directItem != null )
            {
                directItem.Deliver();
                TapJoyManager.buyDirect = false;
            }
            if( null != _currentItem && _currentItem.productId.ToLower().Trim().Equals(productId) )
            {
                _currentItem.Deliver();
            }
            else
            {
                CurrencyShopItem currencyItem = Singleton.ShopConfig.items.Find( t => (t.GetType() == typeof(CurrencyShopItem) && ((CurrencyShopItem)t).productId.ToLower().Equals(productId))) as CurrencyShopItem;
                Debug.Log( "HANDLE ASYNC: " + productId + ": " + receipt.DeveloperPayload );
                if ( currencyItem != null )
                {
                    currencyItem.Deliver();
                }
                else
                {
                    Debug.Log( "item not found?? : " + productId );
                }
            }
            
            receipt.Confirm();
        }
        else if (itemType == ItemType.Subscription)
        {
            // Doubled braces are literal braces in String.Format; receipt.Data is inserted
            // unquoted as the "orders" value next to a fixed nonce of -100, so it must already be
            // JSON.
            string jsonPurchases = String.Format("{{\"nonce\":-100, \"orders\":{0}}}", receipt.Data);
            GWallet.Subscribe(jsonPurchases, AInAppPurchase.UserID);

            receipt.Confirm();
        }
        else
        {
            string error = String.Format("Unexpected item type (sku={0}, type={1})", productId, receipt.Type);
            Debug.LogError(error);
        }
    }

    private void HandlePurchaseFailed(System.Object sender, ReceiptReceivedEventArgs e)
    {
        // Events flagged IsQueried are skipped, so only live purchase attempts close popups and
        // report errors.
        if (e.IsQueried) return;

        HandleError("FAILED");
    }

    private void HandlePurchaseCancelled(System.Object sender, ReceiptReceivedEventArgs e)
    {
        if (e.IsQueried) return;

        PlayHavenHelper.IAPCancelledInStore();
        // Passing the cancel code makes HandleError skip the transaction-failed popup.
        HandleError("RESULT_USER_CANCELED");
    }

    /// <summary>
    /// Maps SKU to description from the latest store reply; every reply replaces the whole
    /// dictionary.
    /// </summary>
    private Dictionary<string, ItemDescription> _itemsRecieved = new Dictionary<string, ItemDescription>();
    public Dictionary<string, ItemDescription> ItemsRecieved
    {
        get { return _itemsRecieved; }
    }

    /// <summary>
    /// Only currency items' product ids are queried; results arrive through
    /// HandleStoreItemsReceived.
    /// </summary>
    public void QueryStoreItems()
    {
        AInAppPurchase.QueryStoreItems( Singleton.ShopConfig.items.FindAll( e => e is CurrencyShopItem ).Select( e => (e as CurrencyShopItem).productId ).ToList() );
    }

    void HandleStoreItemsReceived(System.Object sender, StoreItemsReceivedEventArgs e)
    {
        // The dictionary is reset even for a failed reply, which leaves it empty. Add throws if
        // one reply lists the same SKU twice.
        _itemsRecieved = new Dictionary<string, ItemDescription>();
        if ( e.Status == ResponseStatus.Success )
        {
            var items = e.Items;
            foreach ( var anItem in items )
            {
                _itemsRecieved.Add(anItem.SKU,anItem);
            }
        }
    }

    /// <summary>
    /// The alert reports the pressed button by calling ConfirmBuy on the GameObject with this
    /// object's name. Without network no alert appears, but the item is still stored.
    /// </summary>
    public void ShowIAPBuyConfirmation(IAPShopConfigItem iapItem )
    {		
		CurrencyShopItem item = iapItem as CurrencyShopItem;
		if( Utils.IsNetworkReachable() )
		{
			AJavaTools.UI.ShowAlert(gameObject.name, "ConfirmBuy", string.Empty, string.Format( Zenmetor.Localization.Strings.GetString("buy_confirmation"), item.amount, item.GetPriceAsString() ), Zenmetor.Localization.Strings.GetString("quit_button_ok"), Zenmetor.Localization.Strings.GetString("quit_button_cancel"), string.Empty);
		}
		// After setting this, when ConfirmBuy is called we will use this stored item
		iapItemToBeBought = iapItem;
	}
	/// <summary>
	/// Static, so it is shared by all instances; ConfirmBuy reads it and then clears it.
	/// </summary>
	public static IAPShopConfigItem iapItemToBeBought = null;
    public void ConfirmBuy( string info )
    {		
        IAPShopConfigItem item = iapItemToBeBought;
        // info carries the button index as text. Any index other than -1 or -2 only clears the
        // stored item. OK requests a consumable purchase with the trimmed, lowercased id, and the
        // result comes back through the plugin events.
        int buttonIndex = Convert.ToInt32(info);
        if (buttonIndex == -1) // OK button index in android alert dialog
        {
            string productId   = item.productId.ToLower();
            AInAppPurchase.RequestPurchase(productId.Trim().ToLower(), ItemType.Consumable);
        }
		else if (buttonIndex == -2)		//cancel
		{
			if( null != PopupWindow )
			{
				PopupWindow.Close();
			}
		}
		iapItemToBeBought = null;
    }

    /// <summary>
    /// Set by OnPurchaseInitiated and cleared after each ProcessPlayHavenTracking, so it affects at
    /// most one tracking send.
    /// </summary>
    private bool _isVGP = false;
    private void ProcessPlayHavenTracking(string productId, PlayHaven.PurchaseResolution resolution)
    {
        if (resolution == PlayHaven.PurchaseResolution.Cancel && GUIUtils.IsInGUI)
        {
            PlayHavenHelper.IAPCancelledInStore();
        }
        // When the device reports as jailbroken, tracking is skipped, but _isVGP is still reset
        // below.
        if (!Integrity.IsJailbroken())
        {
            SendPlayHavenTracking(productId, resolution);
        }
        _isVGP = false;
    }

    void SendPlayHavenTracking(string productId, PlayHaven.PurchaseResolution resolution)
    {
        PlayHavenHelper.SendIAPTracking(productId, resolution);
        if (_isVGP)
        {
            PlayHavenHelper.SendVGPTracking(resolution);
        }
    }

    /// <summary>
    /// Only a response other than the cancel code leads to the failure popup. Failure is logged
    /// when _currentItem is set (with a null argument if it is not a currency item), cancellation
    /// when it is not. _currentItem is not cleared here.
    /// </summary>
    void HandleError(string response)
    {
        Debug.Log("TODO HANDLE REQUEST ERRORED OUT:" + response);
        if (null != PopupWindow) PopupWindow.Close();
        State = IAPsState.NONE;
        bool transactionCancelled = !response.Equals("RESULT_USER_CANCELED");
        CurrencyShopItem currencyItem = _currentItem as CurrencyShopItem;
        if (_currentItem != null)
        {
            Analytics.LogIAPFailed(currencyItem, false, false);
        }
        else
        {
            Analytics.LogIAPCancelled(currencyItem);
        }

	    if (transactionCancelled)
	    {
		    OnTransactionFailed();
	    }
    }

	private void OnTransactionFailed()
	{
		if ( null != PopupWindow )
		{
			PopupWindow.Close();
		}
		State = IAPsState.NONE;
		// The error popup is shown on every build type except the one this string comparison
		// matches.
		bool isAmazon = (AJavaTools.Properties.GetBuildType() == "amazon");
		if( isAmazon == false )
		{
			PopupsManager.CreateOKPopupWindow(Zenmetor.Localization.Strings.GetString("ERROR"), Zenmetor.Localization.Strings.GetString("TRANSACTION FAILED."), null, false);	
		}
	}
	
	/// <summary>
	/// Public, so other code can read or set it; Update checks it every frame.
	/// </summary>
	public IAPsState State;
	
	private Action _onLoad;
	private GameObject _loadingIcon;
	// To keep track of what item is being bought
	private IAPShopConfigItem _currentItem;
}
