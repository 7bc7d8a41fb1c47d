/*
 * Tracks gift items from the shop's 'gifts' group, saves which were already donated, and rebuilds
 * that group to list only gifts not yet donated and, for weapons, not yet purchased. On first use
 * Init loads the saved list, merges new entries from the shop config, drops weapons sharing a
 * gameId, and counts how many newly available gifts appeared. RecheckState then shows a popup with
 * that count when in the GUI and the tutorial check allows it, and resets the count. Purchases
 * mark matching gifts as donated, save, and refresh the group and an open gifts store screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Donates : OtOffer
{
  public class DonateItem
  {
    public DonateItem( string GiftsGroupItemId, string ShopItemId, bool AlreadyDonated )
    {
      giftsGroupItemId = GiftsGroupItemId;
      shopItemId = ShopItemId;
      alreadyDonated = AlreadyDonated;
    }

    public void SetDonated( bool isDonated )
    {
      alreadyDonated = isDonated;
    }
   
    public string   giftsGroupItemId;
    public string   shopItemId;
    public bool     alreadyDonated;
  }
  
  public enum States
  {
    NotInited,
    Active
  }

  private States    _state;
  private List<DonateItem> _donates = new List<DonateItem>();
  /// <summary>
  /// Increase in available gifts found by Init, clamped at zero; set to 0 once the popup is shown.
  /// </summary>
  private int     countOfNewDonates;

  static private string OBJECTNAME = "DONATES";
  static public Donates Create( Transform parentTransform )
  {
    Donates result = new GameObject( OBJECTNAME ) { transform = { parent = parentTransform } }.AddComponent< Donates >();
    return result;
  }

  /// <summary>
  /// Passes false so the tutorial-in-progress check is skipped, letting the popup show right after
  /// the tutorial ends.
  /// </summary>
  public override void OnTutorialFinished()
  {
    RecheckState( false );
  }

  public override void OnGUILoaded()
  {                                    
    RecheckState();
  }

  public override void OnShopConfigLoaded ()
  {
    CheckInit();
    RefreshGIFTSShopGroup();
  }

  public override void OnInventoryItemPurchased ( InventoryShopItem item )
  {
    CheckInit();
    // Weapon purchases only refresh the group, which filters out purchased weapons; they are not
    // marked donated here.
    if ( item is WeaponShopItem )
    {
      RefreshGIFTSShopGroup();
      CheckGiftsStoreScreenAfterGiftPurchasing();
    }
    else
    {
      StoreScreen storeScreen = ScreensManager.Instance.FindScreen<StoreScreen>();
      // Other purchases are ignored while the store screen is current with a group other than
      // gifts selected.
      if ( null != storeScreen 
          && storeScreen == ScreensManager.Instance.CurrentScreen 
          && !storeScreen.GetSelectedGroupId().Equals( "gifts" ) )
      {
        return;
      }
      foreach ( var donate in _donates )
      {
        if ( !donate.alreadyDonated )
        {
          ShopConfigItem shopConfigItem = Singleton.ShopConfig.FindItemById( donate.shopItemId );
          InventoryShopItem donateShopItem = shopConfigItem as InventoryShopItem;
          // Matches by NameId and marks only the first undonated gift with that name.
          if ( donateShopItem != null && donateShopItem.NameId.Equals( item.NameId ) )
          {
            donate.SetDonated( true );
            SaveDonatesToSaveFile();
            RefreshGIFTSShopGroup();
            CheckGiftsStoreScreenAfterGiftPurchasing();
            break;
          }
        }
      }
    }
  }

  private void RecheckState( bool needCheckTutorialFinish = true )
  {
    CheckInit();
    if ( countOfNewDonates > 0 )
    {
      // True while a tutorial runs and the check is requested; the popup and count reset then wait
      // for a later call.
      bool isTutorialFinish = TutorialSequence.TutorialInProgress && needCheckTutorialFinish;
      if ( GUIUtils.IsInGUI && !isTutorialFinish ) 
      {
        CreateNewGiftsInformPopup();
        countOfNewDonates = 0;
      }
    }
  }

  private bool IsDonatesContainsItem( string giftsCroupItemId )
  {
    foreach ( var item in _donates )
    {
      if ( item.giftsGroupItemId.Equals( giftsCroupItemId ) )
      {
        return true;
      }
    }
    return false;
  }

  private void CheckInit()
  {
    if ( _state == States.NotInited )
    {
      Init();
    }
  }

  private void Init()
  {
    LoadDonatesFromSaveFile();
    // Counting before and after the merge gives the number of newly available gifts, e.g. 3 before
    // and 5 after gives 2.
    int prevCountOfAvailDonates = GetAvailDonatesCount();
    MergeNewDonates();
    FilterGameIDDuplicatesForWeapons();
    int currCountOfAvailDonates = GetAvailDonatesCount();
    _state = States.Active;
    countOfNewDonates = currCountOfAvailDonates- prevCountOfAvailDonates;
    if ( countOfNewDonates < 0 )
    {
      countOfNewDonates = 0;
    }
  }

  private void ClearDonatesSaves()
  {
    StorageManagerCached.WriteCached( OBJECTNAME + "_AllDonates", string.Empty );
  }

  private void SaveDonatesToSaveFile()
  {
    string dataString = string.Empty;
    for ( int i = 0; i < _donates.Count; ++i )
    {
      // Each entry is stored as giftsGroupItemId*shopItemId*flag, with entries joined by '|', e.g.
      // 'g1*item1*1|g2*item2*0'.
      dataString += ( i == 0 ? string.Empty : "|" )
        + _donates[ i ].giftsGroupItemId + '*' 
        + _donates[ i ].shopItemId + "*" 
        + ( _donates[ i ].alreadyDonated ? "1" : "0" );
    }
    StorageManagerCached.WriteCached( OBJECTNAME + "_AllDonates", dataString );
  }

  private void LoadDonatesFromSaveFile()
  {
    _donates.Clear();
    string dataString       = StorageHelper.ReadString( OBJECTNAME + "_AllDonates", string.Empty );
    string[] donatesStrings = dataString.Split( new char[]{ '|' } );
    foreach ( var donateStr in donatesStrings )
    {
      // Empty segments are skipped, so an empty save gives an empty list; each other segment is
      // read as three '*' fields.
      if ( !donateStr.Equals( string.Empty ) )
      {
        string[] donateData   = donateStr.Split( new char[]{ '*' } );
        string giftsGroupItem = donateData[0];
        string shopItem       = donateData[1];
        bool alreadyDonated   = "1" == donateData[2];
        _donates.Add( new DonateItem( giftsGroupItem, shopItem, alreadyDonated ) );
      }
    }
  }

  /// <summary>
  /// Keeps the first donate for each weapon gameId and removes later ones; i is decremented after a
  /// removal so the shifted next entry is not skipped. Non-weapon and unknown items are kept.
  /// </summary>
  private void FilterGameIDDuplicatesForWeapons()
  {
    HashSet<string> weaponGameIdsSet = new HashSet<string>();
    for ( int i = 0; i < _donates.Count; ++i )
    {
      ShopConfigItem shopItem = Singleton.ShopConfig.FindItemById( _donates[ i ].shopItemId );
      if ( shopItem != null )
      {
        WeaponShopItem weaponItem = shopItem as WeaponShopItem;
        if ( weaponItem != null )
        {
          if ( !weaponGameIdsSet.Contains( weaponItem.gameId ) )
          {
            weaponGameIdsSet.Add( weaponItem.gameId );
          }
          else
          {
            _donates.Remove( _donates[ i ] );
            --i;
          }
        }
      }
    }
  }

  private void MergeNewDonates()
  {
    ShopConfigGroup giftsGroup = Singleton.ShopConfig.FindGroup( "gifts" );
    if ( giftsGroup == null )
    {
      return;
    }

    if ( giftsGroup.itemRefs == null )
    {
      return;
    }

    foreach ( ShopConfigGroup.Reference itemRef in giftsGroup.itemRefs )
    {
      // Adds only gift ids not already listed, so saved donated flags survive; the full list is
      // then saved.
      if ( !IsDonatesContainsItem( itemRef.id ) )
      {
        _donates.Add( new DonateItem( itemRef.id, itemRef.itemId, false ) );
      }
    }
    SaveDonatesToSaveFile(); 
  }

  /// <summary>
  /// Counts gifts that are not donated and not already-purchased weapons; items missing from the
  /// shop config count as available.
  /// </summary>
  private int GetAvailDonatesCount()
  {
    int result = 0;
    foreach ( var donate in _donates )
    {
      if ( donate.alreadyDonated )
      {
        continue;
      }
      ShopConfigItem shopItem = Singleton.ShopConfig.FindItemById( donate.shopItemId );
      if ( shopItem is WeaponShopItem )
      {
        if ( ( shopItem as WeaponShopItem ).Weapon.Purchased )
        {
          continue;
        }
      }
      ++result;
    }
    return result;
  }

  /// <summary>
  /// Creates the gifts group if the config lacks it, then rebuilds its item refs with the same
  /// filter as GetAvailDonatesCount; an empty result hides the group.
  /// </summary>
  private void RefreshGIFTSShopGroup()
  {
    ShopConfigGroup giftsGroup = Singleton.ShopConfig.FindGroup( "gifts" );
    if ( giftsGroup == null )
    {
      giftsGroup = new ShopConfigGroup();
      giftsGroup.id = "gifts";
      giftsGroup.nameId = "GIFTS";
      giftsGroup.prefab = "Assets/GUI/Prefabs/Store/GroupButton.prefab";
      giftsGroup.visible = true;
      giftsGroup.rawItemRefs = new List<ShopConfigGroup.Reference>();
      Singleton.ShopConfig.rawGroups.Add( giftsGroup );
      giftsGroup = Singleton.ShopConfig.FindGroup( "gifts" );
    }
    if ( giftsGroup.rawItemRefs == null )
    {
      giftsGroup.rawItemRefs = new List<ShopConfigGroup.Reference>();
    }

    giftsGroup.rawItemRefs.Clear();
    foreach ( var donateNode in _donates )
    {
      if ( donateNode.alreadyDonated )
      {
        continue;
      }

      ShopConfigItem item = Singleton.ShopConfig.FindItemById( donateNode.shopItemId );
      if ( item is WeaponShopItem )
      {
        if ( ( item as WeaponShopItem ).Weapon.Purchased )
        {
          continue;
        }
      }

      ShopConfigGroup.Reference refNode = new ShopConfigGroup.Reference();
      refNode.id    = donateNode.giftsGroupItemId;
      refNode.itemId= donateNode.shopItemId;
      refNode.item  = item;
      refNode.visible = true;
      refNode.order   = 1;
      giftsGroup.rawItemRefs.Add( refNode );
    }
    if ( giftsGroup.rawItemRefs.Count == 0 )
    {
      giftsGroup.visible = false;
    }
  }

  private void CheckGiftsStoreScreenAfterGiftPurchasing()
  {
    StoreScreen screen = ScreensManager.Instance.FindScreen<StoreScreen>();
    if ( null != screen && screen.GetSelectedGroupId().Equals( "gifts" ) )
    {
      // Updates the first item container found in the scene so the gifts view drops donated items.
      CK2DVStoreFrontItemContainer container = UnityEngine.Object.FindObjectOfType( typeof( CK2DVStoreFrontItemContainer ) ) as CK2DVStoreFrontItemContainer;
      container.UpdateGroup();
    }
  }

  private void CreateNewGiftsInformPopup()
  {
    string titleStr = Zenmetor.Localization.Strings.GetString( "TITLE: YOU_HAVE_A_NEW_GIFTS" );
    // The localized format string receives the count, e.g. 2 for two new gifts.
    string textStr  = string.Format( Zenmetor.Localization.Strings.GetString( "TEXT: YOU_HAVE_A_NEW_{0}_GIFTS" ), countOfNewDonates );

    PopupsManager.CreateOKPopupWindow( titleStr, textStr, null, false );
  }
}
