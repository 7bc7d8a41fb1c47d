/*
 * Drives the buy and equip controls of one store item plate. An Init overload prepares it from one
 * of three sources: an inventory shop item, a real-money direct or currency item, or an owned
 * weapon. Init decides which child groups ("Regular", "Sale", "Other") survive and which is the
 * buy button. Setting the price and currency properties redraws that button at once, placing the
 * price text and currency icon side by side. Purchase and equip-state callbacks subscribed during
 * Init hide the buy controls, play sounds and toggle the "Equipped" marker or equip button spawned
 * through the parent plate. OnDestroy removes those subscriptions.
 */
using System;
using System.Text;
using UnityEngine;
using Zenmetor.Localization;

public class BuyEquipEquippedHandler : MonoBehaviour
{
    /// <summary>
    /// Multicast callback raised by OnPurchase after the buy sound. Callers attach and detach
    /// handlers through the two methods below.
    /// </summary>
    private System.Action _onItemPurchaised;

    private string _priceText = string.Empty;
    private string _oldPriceText = string.Empty;
    /// <summary>
    /// Currency codes. The icon logic recognises only "soft" and "hard".
    /// </summary>
    private string _currency = string.Empty;
    private string _oldCurrency = string.Empty;
    
    /// <summary>
    /// Set only by the Weapon overload of Init. When non-null, its Equiped flag takes precedence
    /// over the shop item in every equip check.
    /// </summary>
    private Weapon                  _weapon;
    /// <summary>
    /// Set by BaseInit. Each typed field below is a cast of this object and stays null unless the
    /// item is of that type.
    /// </summary>
    private InventoryShopItem       _inventoryShopItem;
    private CurrencyShopItem        _currencyShopItem;
    private DirectShopItem          _directShopItem;
    private WeaponShopItem          _weaponShopItem;
    private MeleeWeaponItem         _meleeWeaponItem;
    private ArmorShopItem           _armorShopItem;
    private GrenadeShopItem         _grenadeShopItem;
    private ScopeShopItem           _scopeShopItem;
    private SilencerShopItem        _silencerShopItem;
    private MagazineShopItem        _magazineShopItem;
    /// <summary>
    /// Looked up only while in a mission. OnPurchase uses its buy sound when not in the GUI.
    /// </summary>
    private HUD_Controls            _hudControls;
    /// <summary>
    /// Owning plate, used to spawn the Equipped and EquipButton parts and to find ItemCenter.
    /// Without it, ShowEquipEquipped does nothing.
    /// </summary>
    private InventoryStoreFrontItemPlate _parent;
    
    /// <summary>
    /// Both equip parts are created by CreateEquipEquipped and toggled by ShowEquipEquipped. Either
    /// stays null if the parent spawns no such part.
    /// </summary>
    private UIButton                _equipButton;
    private Transform               _equipped;
        
    /// <summary>
    /// True only when a sale is allowed and the item has an old price. It selects the Sale group
    /// and enables drawing of the old price and currency. OnSaleEnded clears it.
    /// </summary>
    private bool    _isOnSale;
    
    /// <summary>
    /// Icon chosen for the current price. While it is null, the price text is centred with no icon.
    /// </summary>
    private PackedSprite _activeCurrencyIcon;
    private PackedSprite _oldActiveCurrencyIcon;

    private System.Action _buyButtonDelegate;
    
    /// <summary>
    /// Ensures the equip parts are spawned from the parent only once per handler.
    /// </summary>
    private bool _wasEquipEquippedCreated;

    public void AddItemPurchaisedAction(System.Action action)
    {
        _onItemPurchaised += action;
    }
    
    public void RemoveItemPurchaisedAction(System.Action action)
    {
        _onItemPurchaised -= action;
    }
    
    /// <summary>
    /// Null until an Init assigns it. The Weapon Init never does, so every redraw method returns
    /// early for that case.
    /// </summary>
    public UIButton   BuyButton { get; private set; }
    
    /// <summary>
    /// Setting this or OldPriceText redraws immediately. The redraw does nothing while BuyButton is
    /// null.
    /// </summary>
    public string PriceText
    {
        get
        {
            return _priceText;
        }
        set
        {
            _priceText = value;
            ApplyPriceTextToBuyButton();
        }
    }
    
    public string OldPriceText
    {
        get
        {
            return _oldPriceText;
        }
        set
        {
            _oldPriceText = value;
            ApplyPriceTextToBuyButton();
        }
    }
    
    public string Currency
    {
        get
        {
            return _currency;
        }
        set
        {
            _currency = value;
            ApplyCurrencyToBuyButton();
        }
    }
    
    public string OldCurrency
    {
        get
        {
            // Falls back to the current currency when no separate old currency was set, so a sale
            // in the same currency still gets its old-price icon.
            return string.IsNullOrEmpty(_oldCurrency) ? _currency : _oldCurrency;
        }
        set
        {
            _oldCurrency = value;
            ApplyCurrencyToBuyButton();
        }
    }
    
    public System.Action BuyButtonDelegate
    {
        get
        {
            return _buyButtonDelegate;
        }
        set
        {
            // Before BuyButton exists, the delegate is only stored. ShowBuy hooks it later.
            _buyButtonDelegate = value;            
            if (BuyButton != null)
            {
                GUIUtils.HookButton(BuyButton, _buyButtonDelegate, true);
            }
        }
    }
    
    /// <summary>
    /// Shared setup for inventory items. It binds Purchase as the buy action, fills the price and
    /// sale fields, keeps Regular or Sale as BuyButton and hides the other, then subscribes to
    /// purchase and equip-state callbacks. The sale decision must come before the button choice,
    /// and Currency is set after it so its setter draws on the chosen button.
    /// </summary>
    private void BaseInit(InventoryShopItem item, InventoryStoreFrontItemPlate parent, bool isSaleAllowed)
    {        
        _inventoryShopItem = item;
        
        BuyButtonDelegate   = new System.Action(_inventoryShopItem.Purchase);

        // On a fresh handler BuyButton is still null here, so the setter only stores the text.
        // ShowBuy draws it later.
        PriceText = Utils.SplitWithCommas(_inventoryShopItem.price);
        
        _isOnSale = isSaleAllowed && _inventoryShopItem.oldPrice.HasValue;
        if (_isOnSale)
        {            
            // Assigned to the fields directly, skipping the setters' redraw, because no button has
            // been chosen yet.
            _oldPriceText = Utils.SplitWithCommas(_inventoryShopItem.oldPrice.Value);
            _oldCurrency = _inventoryShopItem.oldCurrency;
        }
        
        if (GUIUtils.IsInMission)
        {
            _hudControls = FindObjectOfType(typeof(HUD_Controls)) as HUD_Controls;
        }
        
        var regularObject   = transform.FindChild("Regular").gameObject;        
        var saleObject      = transform.FindChild("Sale").gameObject;
        
        // Example: sale allowed and oldPrice set gives Sale as BuyButton and Regular is made
        // invisible. Otherwise Regular is the button and Sale is hidden.
        BuyButton = (_isOnSale ? saleObject : regularObject).GetComponent<UIButton>();
        GUIUtils.MakeInvisible(_isOnSale ? regularObject : saleObject);

        _parent         = parent;
        
        // Set after BuyButton so icons can be drawn. When on sale, the old-price icon is drawn
        // too.
        Currency            = _inventoryShopItem.currency;
        
        _weaponShopItem     = _inventoryShopItem as WeaponShopItem;
        _meleeWeaponItem    = _inventoryShopItem as MeleeWeaponItem;
        _armorShopItem      = _inventoryShopItem as ArmorShopItem;
        _grenadeShopItem    = _inventoryShopItem as GrenadeShopItem;
        _scopeShopItem      = _inventoryShopItem as ScopeShopItem;
        _silencerShopItem   = _inventoryShopItem as SilencerShopItem;
        _magazineShopItem   = _inventoryShopItem as MagazineShopItem;
        
        _inventoryShopItem.AddOnPurchaseAction(OnPurchase);
        
        // Only the first matching type is subscribed. OnDestroy tests the types in the same order,
        // so it removes that same subscription.
        if (_weaponShopItem != null)
        {
            _weaponShopItem.AddEquipStateChangedAction(OnEquipStateChanged);
        }
        else if (_meleeWeaponItem != null)
        {
            _meleeWeaponItem.AddEquipStateChangedAction(OnEquipStateChanged);
        }
        else if (_armorShopItem != null)
        {
            _armorShopItem.AddEquipStateChangedAction(OnEquipStateChanged);
        }
        else if (_grenadeShopItem != null)
        {
            _grenadeShopItem.AddEquipStateChangedAction(OnEquipStateChanged);
        }
        else if (_scopeShopItem != null)
        {
            _scopeShopItem.AddEquipStateChangedAction(OnEquipStateChanged);
        }
        else if (_silencerShopItem != null)
        {
            _silencerShopItem.AddEquipStateChangedAction(OnEquipStateChanged);
        }
        else if (_magazineShopItem != null)
        {
            _magazineShopItem.AddEquipStateChangedAction(OnEquipStateChanged);
        }
    }
    
    /// <summary>
    /// Decides which controls the plate shows. Equipped or equippable items outside the gifts group
    /// get the equip parts and lose Other. Other items turn Other into a daily-bonus, endless or
    /// free button with the buy button destroyed. Ordinary items keep the buy button and drop
    /// Other.
    /// </summary>
    public void Init (InventoryShopItem item, InventoryStoreFrontItemPlate parent, bool isSaleAllowed)
    {
        BaseInit(item, parent, isSaleAllowed);
        
        var otherTransform = transform.FindChild("Other");
        var otherObject = otherTransform == null ? null : otherTransform.gameObject;

        // Gift items skip this block even when equippable and fall through to the branches below.
        if (item.IsEquipped() || item.IsAvailableForEquipment())
        {
            if (!IsItemFromGiftsGroup( item ))
            {
                ShowEquipEquipped ();

                // Countable items keep their buy button alongside the equip parts.
                if (item.IsCountableEquipedItem())
                {
                    ShowBuy();
                }
                else
                {
                    HideBuy();
                }

                if (otherObject != null)
                {
                    // Detached before Destroy, which Unity defers to the end of the frame, so
                    // later FindChild("Other") lookups such as HideButtonOther's no longer find
                    // it.
                    otherTransform.parent = null;
                    Destroy(otherObject);                    
                }
                
                return;
            }            
        }
        // Daily-bonus items keep Other as a button that opens the daily bonus info popup instead
        // of buying.
        if (_inventoryShopItem.dailyBonusOnly)
        {            
            HideBuy();            

            otherTransform.FindChild("BuyLabel").gameObject.GetComponent<SpriteText>().Text = Strings.GetString("DAILY BONUS");
            if (otherObject != null)
            {
                GUIUtils.HookButton(otherObject.GetComponent<UIButton>(), ShowDailyBonusInfoPanel, true);
            }

        }
        else if (_inventoryShopItem.endlessModeOnly)
        {
            HideBuy();

            otherTransform.FindChild("BuyLabel").gameObject.GetComponent<SpriteText>().Text = Strings.GetString("ENDLESS");
            if (otherObject != null)
            {
                // Endless-mode items keep Other as a button that switches to the endless screen.
                GUIUtils.HookScreenSwitchButton<EndlessScreen>(otherObject.GetComponent<UIButton>(), null);
            }
        }
        else if (_inventoryShopItem.price == 0 && IsItemFromGiftsGroup ( item ))
        {
            // Free gift items reuse Other as the buy control, hooked to the purchase delegate set
            // in BaseInit.
            HideBuy();            

            GUIUtils.HookButton(otherObject.GetComponent<UIButton>(), _buyButtonDelegate, true);
            otherTransform.FindChild("BuyLabel").gameObject.GetComponent<SpriteText>().Text = Strings.GetString("FREE");
        }
        else
        {
            ShowBuy ();
            
            if (otherObject != null)
            {
                otherTransform.parent = null;
                Destroy(otherObject);     
            }
        }
    }

    /// <summary>
    /// True when the shop config's "gifts" group holds a reference to this item's id.
    /// </summary>
    private bool IsItemFromGiftsGroup( ShopConfigItem item )
    {
        var giftsGroup = Singleton.ShopConfig.FindGroup( "gifts" );
        return FindReference( giftsGroup, item.id ) != null;
    }

    /// <summary>
    /// Returns the first reference whose item id matches under case-sensitive string Equals.
    /// Returns null when the group has no raw references or none match.
    /// </summary>
    public ShopConfigGroup.Reference FindReference( ShopConfigGroup scg, string itemId )
    {
        return scg.rawItemRefs != null ?
                scg.rawItemRefs.Find( x => x.itemId.Equals( itemId ) ) :
                null;        
    }

    private void ShowDailyBonusInfoPanel()
    {
        DailyBonusManager.ShowInfoPopUpForcibly();
    }
        
    /// <summary>
    /// Tutorial variant: same base setup, but it always removes Other and shows the buy button. It
    /// ignores equip state, gift membership and the daily-bonus and endless flags.
    /// </summary>
    public void InitForTutorial(InventoryShopItem item, InventoryStoreFrontItemPlate parent, bool isSaleAllowed)
    {
        BaseInit(item, parent, isSaleAllowed);
        
        var otherTransform = transform.FindChild("Other");
        var otherObject = otherTransform == null ? null : otherTransform.gameObject;
        if (otherObject != null)
        {
            otherObject.transform.parent = null;
            Destroy(otherObject);    
        }
        
        ShowBuy();
    }
    
    /// <summary>
    /// Acts only on items in the AvailableForPurchase state: starts the purchase and opens the
    /// transaction dialog. Other states do nothing.
    /// </summary>
    public static void BuyItem(IAPShopConfigItem item)
    {
        if (item.state == IAPShopConfigItem.State.AvailableForPurchase)
        {
            item.Buy();
            Singleton.IAPLoading.CreateTransactionDialog(item);
        }
    }
    
    public void Init(DirectShopItem item)
    {
        _directShopItem = item;
 
        InitImpl(item);
    }

    public void Init(CurrencyShopItem item)
    {
        _currencyShopItem = item;
 
        InitImpl(item);
    }
        
    /// <summary>
    /// Setup for real-money items: no sale, Regular as the buy button, and both Sale and Other
    /// destroyed. The delegate buys the item. For a currency item bought on a store screen whose
    /// WasAddTapped flag is set, it also logs an analytics event and clears the flag, so one tap is
    /// logged once.
    /// </summary>
    private void InitImpl(IAPShopConfigItem item)
    {        
        BuyButtonDelegate = () =>
        {
            BuyItem(item);  
            var currencyShopItem = item as CurrencyShopItem;
            var screen = ScreensManager.Instance.CurrentScreen as StoreScreen;
            if (currencyShopItem != null && screen != null && screen.WasAddTapped)
            {
                AnalyticsKontagent.LogPlayerBoughtIAPAfterAdd(screen.PreviousScreenName, currencyShopItem);
                screen.WasAddTapped = false;
            }
        };
        
        // An empty price makes ApplyPriceTextToBuyButton hide the price and move the buy label
        // halfway toward the price position.
        PriceText       = string.Empty;
        _isOnSale       = false;
        
        if (GUIUtils.IsInMission)
        {
            _hudControls = FindObjectOfType(typeof(HUD_Controls)) as HUD_Controls;
        }
        
        var regular     = transform.FindChild("Regular").gameObject;        
        var sale        = transform.FindChild("Sale").gameObject;
        
        var otherTransform = transform.FindChild("Other");
        var other = otherTransform == null ? null : otherTransform.gameObject;
        
        BuyButton       = regular.GetComponent<UIButton>();
        Destroy(sale);
        
        if (other != null)
        {
            other.transform.parent = null;
            Destroy(other);    
        }
        
        ShowBuy();
    }
    
    /// <summary>
    /// Used for an owned weapon. Both buy groups are deactivated, Other is destroyed, and only the
    /// equip parts show, refreshed by the weapon's equip-state event.
    /// </summary>
    public void Init(Weapon weapon, InventoryStoreFrontItemPlate parent)
    {
        if (GUIUtils.IsInMission)
        {
            _hudControls = FindObjectOfType(typeof(HUD_Controls)) as HUD_Controls;
        }
        
        _parent = parent;
        
        _weapon = weapon;
        _weapon.OnEquipStateChanged += OnEquipStateChanged;

        transform.FindChild("Regular").gameObject.SetActiveRecursively(false);
        transform.FindChild("Sale").gameObject.SetActiveRecursively(false);
        
        ShowEquipEquipped ();

        var otherTransform = transform.FindChild("Other");
        
        var otherObject = otherTransform == null ? null : otherTransform.gameObject;
        
        if (otherObject != null)
        {
            otherObject.transform.parent = null;
            Destroy(otherObject);    
        }
    }
       
    /// <summary>
    /// Hooks the stored delegate and redraws price and currency. It relies on an earlier Init
    /// having assigned BuyButton.
    /// </summary>
    public void ShowBuy()
    {        
        GUIUtils.HookButton(BuyButton, _buyButtonDelegate, true);
        
        ApplyPriceTextToBuyButton();
        ApplyCurrencyToBuyButton();
    }
    
    /// <summary>
    /// Detaches and destroys the buy button object. The BuyButton property keeps its reference.
    /// </summary>
    public void HideBuy()
    {
        if (BuyButton == null)
        {
            return;
        }
        
        BuyButton.transform.parent = null;
        Destroy(BuyButton.gameObject);
    }
    
    /// <summary>
    /// A second call finds nothing because the group was detached from this transform.
    /// </summary>
    public void HideButtonOther()
    {
        var buyTransform = transform.FindChild("Other");

        if ( buyTransform == null )
        {
            return;
        }

        buyTransform.parent = null;
        Destroy( buyTransform.gameObject );
    }

    /// <summary>
    /// Spawns the Equipped marker and EquipButton through the parent, both hidden until
    /// ShowEquipEquipped shows them. The weapon is captured now. When present, the button opens the
    /// weapon select popup; otherwise it equips the shop item directly.
    /// </summary>
    private void CreateEquipEquipped ()
    {
        _equipped = _parent.SpawnPart("Equipped");
        
        if (_equipped != null)
        {
            _equipped.gameObject.SetActiveRecursively(false);
        }
                
        var equipButton = _parent.SpawnPart("EquipButton");
        
        if (equipButton != null)
        {
            _equipButton = equipButton.FindChild("Button").GetComponent<UIButton>();
            
            var weapon = _weaponShopItem != null ? _weaponShopItem.Weapon : _weapon;
            
            GUIUtils.HookButton(_equipButton, 
                delegate 
                { 
                    if (weapon != null)
                    {
                        PopupsManager.CreateWeaponSelectPopup (weapon);
                    }
                    else
                    {
                        _inventoryShopItem.Equip();
                    }
                });
            
            _equipButton.gameObject.SetActiveRecursively(false);
        }
    }
    
    /// <summary>
    /// Returns with no change when there is neither an item nor a parent. The marker shows when
    /// equipped. The equip button shows only when not equipped and either a weapon is set or the
    /// item reports it is available. Example: Weapon Init with Equiped false hides the marker and
    /// shows the button.
    /// </summary>
    private void ShowEquipEquipped()
    {
        if (_weapon == null && _inventoryShopItem == null)
        {
            return;
        }
        
        if (_parent == null)
        {
            return;
        }
        
        if (!_wasEquipEquippedCreated)
        {
            CreateEquipEquipped();
            _wasEquipEquippedCreated = true;
        }

        var equiped = _weapon != null ? _weapon.Equiped : _inventoryShopItem.IsEquipped();
        var availableForEquipment = !equiped && (_weapon != null || _inventoryShopItem.IsAvailableForEquipment());

        if (_equipped != null)
        {
            _equipped.gameObject.SetActiveRecursively(equiped);
        }

        if (_equipButton != null)
        {
            _equipButton.gameObject.SetActiveRecursively(availableForEquipment);
        }
    }

    /// <summary>
    /// Removes the callbacks added by the Init methods so the items stop calling into this
    /// destroyed handler.
    /// </summary>
    private void OnDestroy()
    {
        if (_weapon != null)
        {
            _weapon.OnEquipStateChanged -= OnEquipStateChanged;
        }
        
        if (_inventoryShopItem != null)
        {
            _inventoryShopItem.RemoveOnPurchaseAction(OnPurchase);
            
            if (_weaponShopItem != null)
            {
                _weaponShopItem.RemoveEquipStateChangedAction(OnEquipStateChanged);
            }
            else if (_meleeWeaponItem != null)
            {
                _meleeWeaponItem.RemoveEquipStateChangedAction(OnEquipStateChanged);
            }
            else if (_armorShopItem != null)
            {
                _armorShopItem.RemoveEquipStateChangedAction(OnEquipStateChanged);
            }
            else if (_grenadeShopItem != null)
            {
                _grenadeShopItem.RemoveEquipStateChangedAction(OnEquipStateChanged);
            }
            else if (_scopeShopItem != null)
            {
                _scopeShopItem.RemoveEquipStateChangedAction(OnEquipStateChanged);
            }
            else if (_silencerShopItem != null)
            {
                _silencerShopItem.RemoveEquipStateChangedAction(OnEquipStateChanged);
            }
            else if (_magazineShopItem != null)
            {
                _magazineShopItem.RemoveEquipStateChangedAction(OnEquipStateChanged);
            }
        }
    }

     
    /// <summary>
    /// With an empty price, the price text is deactivated and the label is recentred. Otherwise the
    /// text is written. The old price is filled only on sale, and then both pairs are realigned.
    /// </summary>
    private void ApplyPriceTextToBuyButton()
    {
        if (BuyButton == null)
        {
            return;
        }
        
        var priceTextSpriteText = BuyButton.transform.FindChild("PriceParent/Price").GetComponent<SpriteText>();
        
        if (string.IsNullOrEmpty(PriceText))
        {
            var buyLabel = BuyButton.transform.FindChild("BuyLabel");
            var newLocalPosition = buyLabel.localPosition;
            var priceLocalPosition = priceTextSpriteText.transform.parent.transform.localPosition;
            
            // Example: label y 10 and price parent y -10 give a new label y of 0.
            newLocalPosition.y = (newLocalPosition.y + priceLocalPosition.y) / 2;
            buyLabel.localPosition = newLocalPosition;
        
            priceTextSpriteText.gameObject.SetActiveRecursively(false);
        }
        else
        {
            priceTextSpriteText.Text = PriceText;
        }
        
        if (_isOnSale)
        {
            var oldPriceText = BuyButton.transform.FindChild("OldPriceParent/Price").GetComponent<SpriteText>();
            
            oldPriceText.Text = OldPriceText;
        }
 
        AlignPriceAndCurrency();
    }
    
    private void ApplyCurrencyToBuyButton()
    {
        if (BuyButton == null)
        {
            return;
        }
        
        // After this call, OldCurrency is non-empty whenever Currency is, because of its fallback,
        // so the sale branch below normally runs when on sale.
        ApplyCurrencyToBuyButton(_currency, BuyButton.transform.FindChild("PriceParent"), ref _activeCurrencyIcon);
        
        if (_isOnSale
            && !string.IsNullOrEmpty(OldCurrency))
        {
            ApplyCurrencyToBuyButton(OldCurrency, BuyButton.transform.FindChild("OldPriceParent"), ref _oldActiveCurrencyIcon);
        }

    }
    
    /// <summary>
    /// For "soft" or "hard", returns that icon through iconControl and deactivates the other icon.
    /// An unrecognised currency leaves iconControl unchanged. Realignment runs at the end in every
    /// case.
    /// </summary>
    private void ApplyCurrencyToBuyButton(string currency, Transform parent, ref PackedSprite iconControl)
    {
        var soft        = parent.FindChild("SoftCurrencyIcon").gameObject;        
        var hard        = parent.FindChild("HardCurrencyIcon").gameObject;
        
        if ("soft".Equals(currency))
        {
            iconControl = soft.GetComponent<PackedSprite>();
            hard.active = false;
        }
        else if ("hard".Equals(currency))
        {
            iconControl = hard.GetComponent<PackedSprite>();
            soft.active = false;
        }

        // Tests the main-price icon, not iconControl. While no main icon has been chosen, both
        // icons under this parent are hidden.
        if (_activeCurrencyIcon == null)
        {
            soft.active = false;            
            hard.active = false;
        }
        
        AlignPriceAndCurrency();
    }
    
    private void AlignPriceAndCurrency()
    {
        if (BuyButton == null)
        {
            return;
        }
        // Realigns the main price with its icon and, only on sale, the old price with its own
        // icon.
        AlignPriceAndCurrency(BuyButton.transform.FindChild("PriceParent/Price"), _activeCurrencyIcon);
        
        if (_isOnSale)
        {
            AlignPriceAndCurrency(BuyButton.transform.FindChild("OldPriceParent/Price"), _oldActiveCurrencyIcon);
        }
    }

    /// <summary>
    /// The parent argument is the Price transform itself, with Spacing found beneath it. Without an
    /// icon, the text is centre-anchored and left in place. With an icon, the text is left-anchored
    /// from zero and both positions are set from the widths. Example: text width 40, icon width 20,
    /// Spacing x -10 gives icon x -(10+40-20)/2 = -15 and text x -(40-20-10)/2 = -5.
    /// </summary>
    private void AlignPriceAndCurrency(Transform parent, PackedSprite icon)
    {        
        var priceTextSpriteText = parent.GetComponent<SpriteText>();        
        
        if (icon == null)
        {
            priceTextSpriteText.SetAnchor(SpriteText.Anchor_Pos.Middle_Center);
            return;
        }
        priceTextSpriteText.SetAnchor(SpriteText.Anchor_Pos.Middle_Left);
        priceTextSpriteText.transform.localPosition = Vector3.zero;
        
        float currencyIconWidth = icon.width;
        float priceTextWidth = priceTextSpriteText.GetWidth(priceTextSpriteText.Text);
        
        var spacing = Utils.FindTransform(parent, "Spacing");

        var spacingOffsetX = - spacing.localPosition.x;
           
        var offset = icon.transform.localPosition;
        var offsetOfText = priceTextSpriteText.transform.localPosition;

        offset.x = -(spacingOffsetX + priceTextWidth - currencyIconWidth) / 2;
        offsetOfText.x = -(priceTextWidth - currencyIconWidth - spacingOffsetX) / 2;
        
        icon.transform.localPosition = offset;
        priceTextSpriteText.transform.localPosition = offsetOfText;
    }

    /// <summary>
    /// Plays the buy sound from the GUI manager in the GUI, or else from the HUD if one was found.
    /// It then notifies listeners, removes the buy controls except for the listed types, refreshes
    /// the equip parts and shows a "BOUGHT" message at ItemCenter.
    /// </summary>
    private void OnPurchase(string id)
    {
        if (GUIUtils.IsInGUI)
        {
            var sound = GUIManager.Instance.OnBuySound;
            if (sound != null)
            {
                Singleton.Sound.Play(sound);
            }
        }
        else if (_hudControls != null)
        {
            var sound = _hudControls.OnBuySound;
            if (sound != null)
            {
                Singleton.Sound.Play(sound);
            }
        }
        
        
        
        if (_onItemPurchaised != null)
        {
            _onItemPurchaised();
        }

        // Some items are the exception and should not be removed from list and equiped
        if
        (
               !(_inventoryShopItem is ThrowingKnifeShopItem)
            && !(_inventoryShopItem is GrenadeShopItem)
            && !(_inventoryShopItem is MedkitShopItem)
            && !(_inventoryShopItem is ReactixShopItem)
            && !(_inventoryShopItem is BundleShopItem)
        )
        {
            HideBuy();
            HideButtonOther();
        }
        
        // Refreshes the equip parts when the item is not equipped on purchase, and always for
        // weapon shop items.
        if (!_inventoryShopItem.ShouldEquipOnPurchase() || _weaponShopItem != null)
        {
            ShowEquipEquipped ();
        }
        
        if (_parent != null)
        {
            var itemCenter = _parent.transform.FindChild("ItemCenter");
            
            if (itemCenter != null)
            {
                GhostMessageManager.AddGhostMessage(itemCenter.gameObject, "BOUGHT");
            }
        }        
    }
    
    /// <summary>
    /// For an unpurchased inventory item still on sale, destroys the Sale button, makes Regular
    /// visible and rebinds it as the buy button. The flag is cleared first, so ShowBuy draws no old
    /// price. Purchased or non-inventory items only have the flag cleared.
    /// </summary>
    public void OnSaleEnded()
    {
        if (!_isOnSale)
        {
            return;
        }
        
        _isOnSale = false;
        
        if (_inventoryShopItem == null || _inventoryShopItem.IsPurchaised())
        {        
            return;
        }        
        
        HideBuy();
        
        var regular = transform.FindChild("Regular").gameObject;        
        
        GUIUtils.MakeVisible(regular);        
        
        BuyButton = regular.GetComponent<UIButton>();
        
        ShowBuy();
    }

    /// <summary>
    /// Plays the equip sound only for a change to equipped while in the GUI. It always refreshes
    /// the marker and button.
    /// </summary>
    private void OnEquipStateChanged()
    {
        var equipped = (_weapon != null ? _weapon.Equiped : _inventoryShopItem.IsEquipped());

        if (equipped && GUIUtils.IsInGUI)
        {
            var sound = GUIManager.Instance.OnEquipSound;
            if (sound != null)
            {
                Singleton.Sound.Play(sound);
            }
        }
        
        ShowEquipEquipped();
    }

    /// <summary>
    /// Detaches, then destroys the object. Returns false only for a null transform.
    /// </summary>
    private bool RemoveTransform(Transform trans)
    {
        if (trans == null)
        {
            return false;
        }

        trans.parent = null;
        DestroyObject(trans.gameObject);

        return true;
    }
}
