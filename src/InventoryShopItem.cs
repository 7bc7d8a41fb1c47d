/*
 * Base class for inventory items sold for soft or hard in-game currency. Load reads price, sale,
 * unlock and display fields from XML. Display properties fall back from configured values to
 * virtual defaults that subclasses override. Purchase checks availability and funds, charges the
 * currency, grants the item, equips it if the subclass asks, then notifies purchase listeners.
 * Give does the same without the checks or the charge, and equip-state listeners are hooked to
 * whatever the subclass watches when the first one is added.
 */
using System;
using System.Xml;
using UnityEngine;

public class InventoryShopItem : ShopConfigItem
{
    public const string CURRENCY_SOFT = "soft";
    public const string CURRENCY_HARD = "hard";

    public string gameId = string.Empty;
    public int price;
    public string currency = CURRENCY_SOFT;
    public int? oldPrice;
    public string oldCurrency = string.Empty;
    public bool isOnSale;
    public string badgeType = string.Empty;
    public string saleText = string.Empty;
    public int unlockLevel;
    public bool dailyBonusOnly;
    public bool endlessModeOnly;
    public string infoFromItem = string.Empty;

    private string _shortNameId = string.Empty;
    private string _fullPrefab = string.Empty;
    private string _reducedPrefab = string.Empty;
    private string _shortClassName = string.Empty;
    private int? _power;

    /// <summary>
    /// Receives the item id on each Purchase or Give.
    /// </summary>
    private Action<string> _onPurchase;
    private Action _onEquipStateChanged;
    /// <summary>
    /// Set once HookEquipState succeeds; Clone resets it so a copy hooks for itself.
    /// </summary>
    private bool _equipHooked;

    public override void Load(XmlNode node)
    {
        base.Load(node);
        gameId = ReadString(node, "gameId", string.Empty);
        price = ReadInt(node, "price", 0);
        currency = ReadString(node, "currency", CURRENCY_SOFT);
        oldPrice = ReadNullableInt(node, "oldPrice");
        oldCurrency = ReadString(node, "oldCurrency", string.Empty);
        // isOnSale defaults to true when an oldPrice is configured, unless the node sets it
        // explicitly.
        isOnSale = ReadBool(node, "isOnSale", oldPrice.HasValue);
        badgeType = ReadString(node, "badgeType", string.Empty);
        saleText = ReadString(node, "saleText", string.Empty);
        unlockLevel = ReadInt(node, "unlockLevel", 0);
        dailyBonusOnly = ReadBool(node, "dailyBonusOnly", false);
        endlessModeOnly = ReadBool(node, "endlessModeOnly", false);
        infoFromItem = ReadString(node, "infoFromItem", string.Empty);
        _shortNameId = ReadString(node, "shortNameId", string.Empty);
        _fullPrefab = ReadString(node, "fullPrefab", string.Empty);
        _reducedPrefab = ReadString(node, "reducedPrefab", string.Empty);
        _shortClassName = ReadString(node, "shortClassName", string.Empty);
        _power = ReadNullableInt(node, "power");
    }

    public string NameId
    {
        get { return string.IsNullOrEmpty(nameId) ? DefaultNameId : nameId; }
    }

    /// <summary>
    /// Fallback chains: ShortNameId goes to NameId, then DefaultNameId, then id. ReducedPrefab goes
    /// to FullPrefab, then DefaultFullPrefab.
    /// </summary>
    public string ShortNameId
    {
        get { return string.IsNullOrEmpty(_shortNameId) ? NameId : _shortNameId; }
    }

    public string FullPrefab
    {
        get { return string.IsNullOrEmpty(_fullPrefab) ? DefaultFullPrefab : _fullPrefab; }
    }

    public string ReducedPrefab
    {
        get { return string.IsNullOrEmpty(_reducedPrefab) ? FullPrefab : _reducedPrefab; }
    }

    public string ShortClassName
    {
        get { return string.IsNullOrEmpty(_shortClassName) ? DefaultShortClassName : _shortClassName; }
    }

    public int Power
    {
        get { return _power.HasValue ? _power.Value : DefaultPower; }
    }

    protected virtual string DefaultNameId
    {
        get { return id; }
    }

    protected virtual string DefaultFullPrefab
    {
        get { return string.Empty; }
    }

    protected virtual string DefaultShortClassName
    {
        get
        {
            string name = GetType().Name;
            // "GrenadeShopItem" gives "Grenade", while "MeleeWeaponItem" lacks the suffix and is
            // returned whole.
            return name.EndsWith("ShopItem") ? name.Substring(0, name.Length - "ShopItem".Length) : name;
        }
    }

    protected virtual int DefaultPower
    {
        get { return 0; }
    }

    public virtual InventoryShopItem Clone()
    {
        // The shallow copy shares the config values. Listeners and the hook flag are cleared, so
        // the clone's events don't reach the original's subscribers.
        InventoryShopItem clone = (InventoryShopItem)MemberwiseClone();
        clone._onPurchase = null;
        clone._onEquipStateChanged = null;
        clone._equipHooked = false;
        clone.OnCloned();
        return clone;
    }

    protected virtual void OnCloned()
    {
    }

    public void AddOnPurchaseAction(Action<string> action)
    {
        _onPurchase += action;
    }

    public void RemoveOnPurchaseAction(Action<string> action)
    {
        _onPurchase -= action;
    }

    public void AddEquipStateChangedAction(Action action)
    {
        // If hooking fails, for example with no player yet, it is retried on each later add; the
        // action is stored either way.
        if (!_equipHooked)
        {
            _equipHooked = HookEquipState();
        }
        _onEquipStateChanged += action;
    }

    public void RemoveEquipStateChangedAction(Action action)
    {
        _onEquipStateChanged -= action;
    }

    // Subscribes the item to what changes its equip state; true once it is subscribed for good.
    protected virtual bool HookEquipState()
    {
        return false;
    }

    protected void RaiseEquipStateChanged()
    {
        if (_onEquipStateChanged != null)
        {
            _onEquipStateChanged();
        }
    }

    protected void RaisePurchased()
    {
        if (_onPurchase != null)
        {
            _onPurchase(id);
        }
    }

    public virtual bool IsPurchaised()
    {
        return false;
    }

    public virtual bool IsEquipped()
    {
        return false;
    }

    public virtual bool IsAvailableForEquipment()
    {
        return false;
    }

    public virtual bool IsCountableEquipedItem()
    {
        return false;
    }

    public virtual bool ShouldEquipOnPurchase()
    {
        return false;
    }

    public virtual bool IsAvailableForPurchase()
    {
        // Daily-bonus and endless-mode items are never offered, nor anything already purchased.
        // With no player, the level check is skipped.
        if (dailyBonusOnly || endlessModeOnly || IsPurchaised())
        {
            return false;
        }
        return Singleton.Player == null || unlockLevel <= Singleton.Player.Level;
    }

    public virtual void Equip()
    {
    }

    protected virtual void Grant()
    {
    }

    public void Give()
    {
        // Unlike Purchase, there is no availability check, no charge and no purchase logging.
        Grant();
        if (ShouldEquipOnPurchase())
        {
            Equip();
        }
        RaisePurchased();
    }

    public void Purchase()
    {
        if (!IsAvailableForPurchase())
        {
            Debug.Log("Store: " + id + " is not available for purchase");
            return;
        }

        Player player = Singleton.Player;
        // With too little currency, a popup opens and nothing is charged.
        if (!player.HaveFunds(this))
        {
            ShowInsufficientFunds();
            return;
        }

        // Items priced at zero or less skip the charge and the currency-sink log.
        if (price > 0)
        {
            // Any currency other than "hard" is charged as soft currency.
            if (CURRENCY_HARD.Equals(currency))
            {
                player.ReduceHardCurrency(price, NameId, "DEBIT_IN_GAME_PURCHASE");
            }
            else
            {
                player.ReduceSoftCurrency(price, NameId, "DEBIT_SC");
            }
            AnalyticsKontagent.LogCurrencySink(this);
        }

        // The order is charge, grant, log, optional equip, then listeners, so listeners see the
        // item already granted and equipped.
        Grant();
        LogPurchase();
        if (ShouldEquipOnPurchase())
        {
            Equip();
        }
        RaisePurchased();
        OtOffer.RaiseInventoryItemPurchased(this);
    }

    protected virtual void LogPurchase()
    {
        AnalyticsFlurry.LogConsumablePurchased(this);
        AnalyticsKontagent.LogConsumableItemPurchased(this);
    }

    private void ShowInsufficientFunds()
    {
        bool inMission = GUIUtils.IsInMission;
        GameObject content = Utils.LoadAndInstantiateFromAssetBundles(inMission
            ? "Assets/GUI/Prefabs/Common/InMissionInsufficientFunds.prefab"
            : "Assets/GUI/Prefabs/Store/InsufficientFunds.prefab");
        // If the prefab or its InsufficientFunds component is missing, a warning is logged and any
        // instantiated object is destroyed.
        InsufficientFunds popup = content != null ? content.GetComponent<InsufficientFunds>() : null;
        if (popup == null)
        {
            Debug.LogWarning("Store: not enough " + currency + " currency for " + id);
            if (content != null)
            {
                UnityEngine.Object.Destroy(content);
            }
            return;
        }
        // During a mission, no item prefab is passed to the popup.
        popup.Init(NameId, price, currency, inMission ? string.Empty : FullPrefab, null);
    }
}
