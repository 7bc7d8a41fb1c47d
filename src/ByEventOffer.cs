/*
 * Loads event-triggered one-time offers from an XML config and, when a matching game event occurs,
 * shows a discounted-item popup for the first matching offer. Game hooks (OnGUILoaded, OnPause,
 * OnCurrencyPurchased) call Init on first use, then run the Check*Events methods. Those methods
 * pick an offer through the Find* methods, skip offers already recorded as shown in a '|'-joined
 * list in storage, and store the chosen offer in _offerForPopup. That field allows one popup at a
 * time: every Check method returns early while it is set, and it is cleared when the popup closes
 * or the offer fails validation. Currency purchase flags and the pause time are kept in storage so
 * later checks can match needIapPurchased and didnt_launch delays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System.Globalization;

public class ByEventOffer : OtOffer
{
  public enum EventTypes
  {
    unknown,
    game_launch,
    level_up,
    mission_completed,
    didnt_launch
  }

  /// <summary>
  /// Parsed form of one offer XML node; every attribute missing from the node becomes an empty
  /// string, so numeric fields fall back to 0 and string fields compare as empty.
  /// </summary>
  public class ByEventOfferItem
  {
    public ByEventOfferItem( XmlNode node )
    {
      _offerID                = TryToGetAttribute( node, "offerId" );
      _inStoreId              = TryToGetAttribute( node, "inStoreId" );
      string saleStr          = TryToGetAttribute( node, "sale" );
      // Sale is a fraction parsed with the invariant culture, so '0.3' reads the same on any
      // locale; the popup turns 0.3 into a 30% discount.
      _sale                   = string.IsNullOrEmpty( saleStr ) ? 0f : float.Parse( saleStr, CultureInfo.InvariantCulture );

      _localizationTitle      = TryToGetAttribute( node, "localizationTitleId" );
      // Empty ids stay empty strings; otherwise the id is replaced by its localized string, so
      // after construction these fields hold display text rather than ids.
      if ( !_localizationTitle.Equals( String.Empty ) )
      {
        _localizationTitle    = Zenmetor.Localization.Strings.GetParticularString( "OTO_ByEvent|localizationTitleId", _localizationTitle );
      }
      _localizationText       = TryToGetAttribute( node, "localizationTextId" );
      if ( !_localizationText.Equals( String.Empty ) )
      {
        _localizationText     = Zenmetor.Localization.Strings.GetParticularString( "OTO_ByEvent|localizationTextId", _localizationText );
      }

      // Any event value not listed below, including a missing attribute, leaves the offer as
      // unknown, and no Find method matches unknown offers.
      _event                  = EventTypes.unknown;
      switch ( TryToGetAttribute( node, "event" ) )
      {
        case "game_launch":                   _event = EventTypes.game_launch; break;
        case "level_up":                      _event = EventTypes.level_up;    break;
        case "mission_completed":             _event = EventTypes.mission_completed; break;
        case "didnt_launch":                  _event = EventTypes.didnt_launch;      break;
      }

      // Player level stays a string and is compared against Singleton.Player.Level.ToString(), so
      // '5' matches level 5 but '05' or ' 5' never does.
      _playerLevel            = TryToGetAttribute( node, "playerLevel" );
      // ToLower makes the comparison case-insensitive; any other value, including a missing
      // attribute, gives false.
      _needIapPurchased       = "true" == TryToGetAttribute( node, "needIapPurchased" ).ToLower();
      _contractId             = TryToGetAttribute( node, "contractId" );
      string AmountOfHoures   = TryToGetAttribute( node, "amountOfHours" );
      // An empty value gives 0 hours, so a didnt_launch offer with no amountOfHours needs no
      // delay.
      _amountOfHours          = string.IsNullOrEmpty( AmountOfHoures ) ? 0 : int.Parse( AmountOfHoures );

      _pushNotificationTextId = TryToGetAttribute( node, "pushNotificationTextId" );
      if ( !_pushNotificationTextId.Equals( String.Empty ) )
      {
        _pushNotificationTextId = Zenmetor.Localization.Strings.GetParticularString( "OTO_ByLevelUp|pushNotificationTextId", _pushNotificationTextId );
      }
    }

    /// <summary>
    /// Returns the empty string for a missing attribute, so the constructor never gets null from
    /// these lookups.
    /// </summary>
    private string TryToGetAttribute( XmlNode node, string attributeName )
    {
      return TryToGetAttribute( node, attributeName, string.Empty );
    }

    private string TryToGetAttribute( XmlNode node, string attributeName, string defValue )
    {
      XmlAttribute attr = node.Attributes[attributeName];
      return attr == null ? defValue : attr.Value;
    }

    public string    _offerID;
    public string    _inStoreId;
    public float     _sale;
    public string    _localizationTitle;
    public string    _localizationText;
    public EventTypes _event;
    public string    _playerLevel;
    public bool      _needIapPurchased;
    public string    _contractId;
    public int       _amountOfHours;
    public string    _pushNotificationTextId;
  }

  public enum States
  {
    NotInited,
    Active
  }

  /// <summary>
  /// Starts as NotInited, the enum default, until Init loads the config.
  /// </summary>
  private States    _state;
  private List<ByEventOfferItem> _byEventOffers = new List<ByEventOfferItem>();
  /// <summary>
  /// Offer being shown; while non-null, every Check*Events method returns without opening another
  /// popup.
  /// </summary>
  private ByEventOfferItem _offerForPopup;
  private PopupWindow    _popup;
  private ByEventOfferPopup _byEventOfferPopup;
  /// <summary>
  /// True until the first OnGUILoaded inside the GUI, so the resume and game_launch checks there
  /// run once per instance.
  /// </summary>
  private bool _isWakeUp = true;

  static private string OBJECTNAME = "ByEventOffer";
  static public ByEventOffer Create( Transform parentTransform )
  {
    // Creates a new GameObject named OBJECTNAME under the given parent and attaches this component
    // to it.
    ByEventOffer result = new GameObject( OBJECTNAME ) { transform = { parent = parentTransform } }.AddComponent< ByEventOffer >();
    return result;
  }

  /// <summary>
  /// On pause the current time is stored; on resume the seconds since that stored time are used to
  /// look for a didnt_launch offer. If nothing was stored, the default is now, giving a delay of 0
  /// seconds.
  /// </summary>
  public override void OnPause( bool pause )
  {
    if ( _state == States.NotInited )
    {
      Init();
    }
    if ( pause )
    {
      StorageManagerCached.WriteCached( OBJECTNAME + "_OnPauseTime", DateTime.Now );
    }
    else
    {
      DateTime OnPauseTime = StorageHelper.ReadXml<DateTime>( OBJECTNAME + "_OnPauseTime", DateTime.Now ); 
      DateTime OnResume = DateTime.Now;
      TimeSpan DiffTimeSpan = OnResume - OnPauseTime;
      // Example: paused at 10:00 and resumed at 13:30 gives 12600 seconds, which satisfies an
      // offer with amountOfHours 3 (10800).
      CheckDidntLaunchEvents( (int)DiffTimeSpan.TotalSeconds );
    }
  }

  public override void OnCurrencyPurchased( bool IsHardCurrency, CurrencyShopItem item )
  {
    if ( IsHardCurrency )
    {
      // Each flag is written only the first time that kind of currency is bought; the flags feed
      // the needIapPurchased match.
      bool wasPurchased = StorageHelper.ReadBool( OBJECTNAME + "Saves_HardCurrencyPurchased", false );
      if ( !wasPurchased )
      {
        StorageManagerCached.WriteCached( OBJECTNAME + "Saves_HardCurrencyPurchased", true );
      }
    }
    else
    {
      bool wasPurchased = StorageHelper.ReadBool( OBJECTNAME + "Saves_SoftCurrencyPurchased", false );
      if ( !wasPurchased )
      {
        StorageManagerCached.WriteCached( OBJECTNAME + "Saves_SoftCurrencyPurchased", true );
      }
    }
    // Refreshes the balance shown in an open offer popup.
    if ( null != _byEventOfferPopup )
    {
      _byEventOfferPopup.UpdateCurrency();
    } 
  }

  public override void OnGUILoaded()
  {
    // Outside the GUI nothing runs and _isWakeUp stays set for a later call.
    if ( GUIUtils.IsInGUI )
    {
      RecheckStates();
      if ( _isWakeUp )
      {
        _isWakeUp = false;
        // Runs after RecheckStates, so a level_up or mission offer found there blocks the
        // didnt_launch and game_launch checks that follow.
        OnPause( false ); // for push notifications
        CheckGameLaunchEvents();
      }
    }
  }

  /// <summary>
  /// An empty store gives a list holding one empty string, which matches no non-empty offer id.
  /// </summary>
  private List< string > GetBehindOffersList()
  {
    string DataStr = StorageHelper.ReadString( OBJECTNAME + "Saves_GetBehindOffersIDs", string.Empty );
    string[] idsArray = DataStr.Split( new char[]{ '|' } );
    return new List< string >( idsArray );
  }

  private void SaveBehindOffersList( List<string> list )
  {
    string result = string.Empty;
    for ( int i = 0; i < list.Count; ++i )
    {
      // Joins with '|' between items, e.g. [a, b] becomes 'a|b'; a leading empty entry gives a
      // leading '|', which splits back into the same empty entry.
      result += ( i == 0 ? string.Empty : "|" ) + list[ i ];
    }
    StorageManagerCached.WriteCached( OBJECTNAME + "Saves_GetBehindOffersIDs", result );
  }

  private bool IsOfferBehind( string offerID )
  {
    List<string>    offerIDsList = GetBehindOffersList();
    return offerIDsList.Contains( offerID );
  }

  private void SetOfferBehind( string offerID )
  {
    List<string>    offerIDsList = GetBehindOffersList();
    // Appends without a duplicate check; callers check IsEventBehind first.
    offerIDsList.Add( offerID );
    SaveBehindOffersList( offerIDsList );
  }

  private bool IsSoftCurrencyWasPurchased()
  {
    return StorageHelper.ReadBool( OBJECTNAME + "Saves_SoftCurrencyPurchased", false );
  }

  private bool IsHardCurrencyWasPurchased()
  {
    return StorageHelper.ReadBool( OBJECTNAME + "Saves_HardCurrencyPurchased", false );
  }

  private bool IsAnyCurrencyWasPurchased()
  {
    return IsSoftCurrencyWasPurchased() || IsHardCurrencyWasPurchased();
  }

  /// <summary>
  /// Initializes on first use, reschedules the didnt_launch push notification, then checks level_up
  /// only when GUIUtils.WasLevelUp is set, then mission_completed; the first check to set
  /// _offerForPopup blocks the later one.
  /// </summary>
  private void RecheckStates()
  {
    if ( _state == States.NotInited )
    {
      Init();
    }
    CheckPushNotifications();
    if ( GUIUtils.WasLevelUp )
    {
      CheckLevelUpEvents();
    }
    CheckMissionCompleteEvents();
  }

  /// <summary>
  /// Rebuilds _byEventOffers from each 'offer' child of 'offers' in document order, which is the
  /// order the Find methods scan.
  /// </summary>
  private void LoadConfig()
  {
    XmlDocument doc         = Utils.LoadXMLConfigFromAssetBundleAsXML( "OneTimeOffers_ByEvent" );
    XmlNode     xmldata     = doc[ "onetimeoffers_byevent" ];
    _byEventOffers.Clear();

    XmlNode offersNode      = xmldata["offers"];
    XmlNodeList offerList   = offersNode.SelectNodes("offer");
    foreach ( XmlNode offerNode in offerList )
    {
      _byEventOffers.Add( new ByEventOfferItem( offerNode ) );
    }
  }

  private void Init()
  {
    LoadConfig();
    _state    = States.Active;
  }

  /// <summary>
  /// Valid only if the store item exists, is not an already-bought weapon, and its needIapPurchased
  /// flag equals whether any currency was bought; any one failing check makes it invalid.
  /// </summary>
  private bool IsOfferValide( ByEventOfferItem offer )
  {
    bool isValide = true;
    ShopConfigItem sci = Singleton.ShopConfig.FindItemById( offer._inStoreId );
    if ( sci == null )
    {
      isValide = false;
    }
    if ( (sci as WeaponShopItem) != null
        && (sci as WeaponShopItem).IsPurchaised() )
    {
      isValide = false;
    }
    if ( offer._needIapPurchased != IsAnyCurrencyWasPurchased() )
    {
      isValide = false;
    }
    return isValide;
  }

  private void ShowOfferPopup()
  {
    if ( !IsOfferValide( _offerForPopup ) )
    {
      _offerForPopup = null;
      return;
    }
    // The offer is recorded as shown before the popup is built, so it will not trigger again even
    // if the popup is dismissed.
    if ( !IsEventBehind( _offerForPopup ) ) 
    {
      SetEventBehind( _offerForPopup );
    }

    string PrefabPath = "Assets/GUI/Prefabs/OneTimeOffers/ByEvent/OneTimeOffer.prefab";
    GameObject prefab = Utils.LoadAndInstantiateFromAssetBundles( PrefabPath );
    _byEventOfferPopup = prefab.GetComponent<ByEventOfferPopup>();
    if ( null == _byEventOfferPopup )
    {
      Debug.LogError( "ByEvent/OneTimeOffer.prefab object doesn't contain of ByEventOfferPopup script" );
    }

    // The default close handler is replaced by the confirmation popup, so pressing close asks
    // first; OnOfferPopupClosed clears _offerForPopup when the window actually closes.
    _popup = PopupsManager.CreatePopupWindow( _offerForPopup._localizationTitle, prefab, true );
    _popup.RemoveOnClosePressedDelegates();
    _popup.AddOnClosePressedDelegate( ShowAreYouSurePopup );

    _popup.AddOnCloseDelegate( OnOfferPopupClosed );
    // Runs after the close-pressed delegates were reset, so the close-pressed handler the popup
    // component adds is kept alongside ShowAreYouSurePopup.
    _byEventOfferPopup.Init( _offerForPopup, _popup );
  }

  /// <summary>
  /// Confirmation dialog without its default OK and close buttons; Back closes only this dialog,
  /// while Leave unhooks both buttons, then closes the offer window and this dialog.
  /// </summary>
  private void ShowAreYouSurePopup()
  {
    string titleStr = Zenmetor.Localization.Strings.GetString( "(TITLE) ARE YOU SURE CLOSE ONETIMEOFFER?" );
    string textStr  = Zenmetor.Localization.Strings.GetString( "(TEXT) ARE YOU SURE CLOSE ONETIMEOFFER?" );
    GameObject prefab = Utils.LoadAndInstantiateFromAssetBundles( "Assets/GUI/Prefabs/OneTimeOffers/ByEvent/OneTimeOfferAreYouSure.prefab" );
    PopupWindow am_i_sure_popup = PopupsManager.CreatePopupWindow( titleStr, textStr, prefab, null, true );
    am_i_sure_popup.RemoveOKButton();
    am_i_sure_popup.RemoveCloseButton();

    UIButton backButton = prefab.transform.FindChild( "BackButton" ).gameObject.GetComponent<UIButton>();
    UIButton leaveButton = prefab.transform.FindChild( "LeaveButton" ).gameObject.GetComponent<UIButton>();
    GUIUtils.HookButton( backButton, am_i_sure_popup.Close );       
    GUIUtils.HookButton( leaveButton, delegate
        {
          GUIUtils.UnHookButton( backButton );
          GUIUtils.UnHookButton( leaveButton );
          _popup.Close();
          am_i_sure_popup.Close();
        } );
  }

  public void OnOfferPopupClosed()
  {
    _offerForPopup = null;
  }
  
  /// <summary>
  /// Returns the first didnt_launch offer for the player's current level. With no delay (push
  /// scheduling), any such offer matches; with a delay in seconds, it must be at least
  /// amountOfHours × 3600, e.g. 7200 matches 2 hours but not 3. It ignores needIapPurchased, which
  /// IsOfferValide still checks.
  /// </summary>
  private ByEventOfferItem FindDidntLaunchEvent( int? DidntLaunchTimeDelay = null )
  {
    foreach ( var item in _byEventOffers )
    {
      if ( item._event == EventTypes.didnt_launch )
      {
        int levelOfOffer = Singleton.Player.Level;
        if ( levelOfOffer.ToString() == item._playerLevel )// for some offers it is important to get only just levelic up lvl
        {
          if ( !DidntLaunchTimeDelay.HasValue || DidntLaunchTimeDelay.Value >= item._amountOfHours * 3600 )
          {
            return item;
          }
        }
      }
    }
    return null;
  }

  /// <summary>
  /// First game_launch offer whose level and purchase flag match the player; later matching entries
  /// are never reached.
  /// </summary>
  private ByEventOfferItem FindGameLaunchEvent()
  {
    foreach ( var item in _byEventOffers )
    {
      if ( item._event == EventTypes.game_launch )
      {
        int levelOfOffer = Singleton.Player.Level;
        if ( levelOfOffer.ToString() == item._playerLevel 
            && IsAnyCurrencyWasPurchased() == item._needIapPurchased )
        {
          return item;
        }
      }
    }
    return null;
  }
  /// <summary>
  /// Same matching as FindGameLaunchEvent, applied to level_up offers.
  /// </summary>
  private ByEventOfferItem FindLevelUpEvent()
  {
    foreach ( var item in _byEventOffers )
    {
      if ( item._event == EventTypes.level_up )
      {
        int levelOfOffer = Singleton.Player.Level;
        if ( levelOfOffer.ToString() == item._playerLevel
            && IsAnyCurrencyWasPurchased() == item._needIapPurchased )
        {
          return item;
        }
      }
    }
    return null;
  }

  /// <summary>
  /// Compares the given mission id with contractId, plus the purchase flag; player level is not
  /// checked here.
  /// </summary>
  private ByEventOfferItem FindMissionCompletedEvent( string levelId )
  {
    foreach ( var item in _byEventOffers )
    {
      if ( item._event == EventTypes.mission_completed )
      {
        if ( levelId == item._contractId && IsAnyCurrencyWasPurchased() == item._needIapPurchased )
        {
          return item;
        }
      }
    }
    return null;
  }

  private bool IsEventBehind( ByEventOfferItem item )
  {
    List<string>    offerIDsList = GetBehindOffersList();
    return offerIDsList.Contains( item._offerID );
  }
  private void SetEventBehind( ByEventOfferItem item )
  {
    SetOfferBehind( item._offerID );
  }

  /// <summary>
  /// Replaces any pending notification under OBJECTNAME with one for the current didnt_launch
  /// offer, due after amountOfHours × 3600 seconds; nothing changes if there is no such offer or it
  /// was already shown.
  /// </summary>
  private void CheckPushNotifications()
  {
    var item = FindDidntLaunchEvent();
    if ( item != null && !IsEventBehind( item ) )
    {
      PushNotificationsManager.Instance.ClearMessages( OBJECTNAME ); 
      PushNotificationsManager.Instance.AddMessage( OBJECTNAME, item._pushNotificationTextId, item._amountOfHours * 3600 );
    }
  }

  /// <summary>
  /// Each Check method returns while a popup offer is pending, finds a candidate, skips shown ones,
  /// then sets _offerForPopup before ShowOfferPopup, which clears it again if validation fails.
  /// </summary>
  private void CheckDidntLaunchEvents( int timeDelay )
  {
    if ( _offerForPopup != null )
    {
      return;
    }
    var item = FindDidntLaunchEvent( timeDelay );
    if ( item != null && !IsEventBehind( item ) )
    {
      _offerForPopup  = item;
      ShowOfferPopup();
    }
  }

  private void CheckGameLaunchEvents()
  {
    if ( _offerForPopup != null )
    {
      return;
    }
    var item = FindGameLaunchEvent();
    if ( item != null && !IsEventBehind( item ) )
    {
      _offerForPopup  = item;
      ShowOfferPopup();
    }
  }

  private void CheckLevelUpEvents()
  {
    if ( _offerForPopup != null )
    {
      return;
    }
    var item = FindLevelUpEvent();
    if ( item != null && !IsEventBehind( item ) )
    {
      _offerForPopup  = item;
      ShowOfferPopup();
    }
  }

  private void CheckMissionCompleteEvents()
  {
    if ( _offerForPopup != null )
    {
      return;
    }
    // Continues only when the last objective result equals default(ObjectiveResult); any other
    // result returns without an offer.
    if ( Singleton.MissionManager.LastMissionObjectiveResult != default( ObjectiveResult ) )
    {
      return;
    }
    var item = FindMissionCompletedEvent( Singleton.MissionManager.LastCompletedMissionId );
    if ( item != null && !IsEventBehind( item ) )
    {
      _offerForPopup  = item;
      ShowOfferPopup();
    }
  }
}
