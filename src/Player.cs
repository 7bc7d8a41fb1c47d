/*
 * Holds and persists the player's progression and inventory: level and XP, soft and hard currency,
 * primary, secondary and melee weapons, armor, grenades, knives, medkits, reactix slow motion and
 * HP. Awake loads saved values through StorageHelper; each change is written back through
 * StorageManagerCached and then raises the matching event or delegate so listeners can refresh.
 * Weapons, melee weapon and armor are resolved from their managers on first access and cached.
 * Update only counts down active reactix time in real seconds, and HP lives in memory only.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class Player : MonoBehaviour
{
    /// <summary>
    /// Reason attached to a currency change; logged, and passed to analytics for additions.
    /// </summary>
    public enum CurrencySource
    {
        None,
        MissionReward,
        LevelUpReward,
        Challenge,
        KillingSpree,
        DailyBonus,
        Facebook,
        FrequentKillerClub,
        Tutorial,
        MeleeKill,
        RateTheGame
    }

    /// <summary>
    /// Pairs a consumable id with its NameId text; looked up by FindConsumableInfo.
    /// </summary>
    public class ConsumableInfo
    {
        public string Id;
        public string NameId;

        public ConsumableInfo(string id, string nameId)
        {
            Id = id;
            NameId = nameId;
        }
    }

    /// <summary>
    /// Result of FindCurrencyInfo: the resolved currency id, soft or hard, and the prefab path that
    /// goes with it.
    /// </summary>
    public class CurrencyInfo
    {
        public string Id;
        public string FullPrefab;

        public CurrencyInfo(string id, string fullPrefab)
        {
            Id = id;
            FullPrefab = fullPrefab;
        }
    }

    public const float MAX_HP = 100.0f;
    /// <summary>
    /// SetDangerousHP sets HP to MAX_HP times this factor: 100 * 0.25 = 25.
    /// </summary>
    public const float DANGEROUS_HP_FACTOR = 0.25f;
    public const int TUTORIAL_MEDKITS_COUNT = 1;
    public const int DEFAULT_PRIMARY_WEAPON_ID = 0;
    public const int DEFAULT_SECONDARY_WEAPON_ID = 999;
    /// <summary>
    /// Time.timeScale while reactix is active, so the game runs at one fifth speed.
    /// </summary>
    public const float REACTIX_TIME_SCALE = 0.2f;

    public const string CURRENCY_SOFT = "soft";
    public const string CURRENCY_HARD = "hard";

    private const string SOFT_CURRENCY_PREFAB = "Assets/Inventory/Currency/Cash1/Prefabs/Cash1Full.prefab";
    private const string HARD_CURRENCY_PREFAB = "Assets/Inventory/Currency/Credits1/Prefabs/Credits1Full.prefab";

    private const string KEY_LEVEL = "Player.Level";
    private const string KEY_XP = "Player.XP";
    private const string KEY_SOFT_CURRENCY = "Player.SoftCurrency";
    private const string KEY_HARD_CURRENCY = "Player.HardCurrency";
    private const string KEY_PRIMARY_WEAPON = "Player.PrimaryWeaponId";
    private const string KEY_SECONDARY_WEAPON = "Player.SecondaryWeaponId";
    private const string KEY_MELEE_WEAPON = "Player.MeleeWeaponId";
    /// <summary>
    /// Keys ending in a dot are prefixes; an item id or mission type is appended to form one key
    /// per item.
    /// </summary>
    private const string KEY_MELEE_USES = "Player.MeleeUses.";
    private const string KEY_ARMOR = "Player.ArmorId";
    private const string KEY_ARMOR_USES = "Player.ArmorUses";
    private const string KEY_GRENADE = "Player.GrenadeId";
    private const string KEY_GRENADES_COUNT = "Player.Grenades.";
    private const string KEY_KNIVES = "Player.ThrowingKnives";
    private const string KEY_MEDKITS = "Player.Medkits";
    private const string KEY_REACTIX = "Player.Reactix";
    private const string KEY_SCORE = "Player.Score.";
    private const string KEY_BEST_SCORE = "Player.BestScore.";

    /// <summary>
    /// Fixed list searched by FindConsumableInfo; lookups match the Id field exactly.
    /// </summary>
    private static readonly ConsumableInfo[] CONSUMABLES = new ConsumableInfo[]
    {
        new ConsumableInfo("knives", "THROWING KNIVES"),
        new ConsumableInfo("grenades", "GRENADES"),
        new ConsumableInfo("medkits", "MEDKITS"),
        new ConsumableInfo("reactix", "REACTIX")
    };

    private int _level;
    private int _xp;
    private int _softCurrency;
    private int _hardCurrency;

    private int _primaryWeaponId;
    private int _secondaryWeaponId;
    /// <summary>
    /// Weapon objects cached from the stored ids; null until first getter access, and retried on
    /// each access while unresolved.
    /// </summary>
    private Weapon _primaryWeapon;
    private Weapon _secondaryWeapon;

    private string _meleeWeaponId;
    private MeleeKillWeapon _meleeWeapon;
    /// <summary>
    /// In-memory cache of per-weapon melee uses, filled from storage on first read of each id.
    /// </summary>
    private readonly Dictionary<string, int> _meleeUses = new Dictionary<string, int>();

    private string _armorId;
    private int _armorUses;
    private Armor _armor;
    private ArmorManager _armorManager;

    private string _grenadeId;
    /// <summary>
    /// Per-type grenade counts cached the same way, keyed by grenade id.
    /// </summary>
    private readonly Dictionary<string, int> _grenades = new Dictionary<string, int>();

    private int _throwingKnives;
    private int _medkits;
    private int _reactix;

    /// <summary>
    /// HP is not saved; Load resets it to full.
    /// </summary>
    private float _hp = MAX_HP;
    private bool _isReactixMode;
    private float _reactixTimeLeft;

    /// <summary>
    /// Listener chains managed by the Add and Remove methods below, raised after the related value
    /// is saved.
    /// </summary>
    private Action _currencyChanged;
    private Action _armorCountChanged;
    private Action _grenadesAmountChanged;
    private Action _knivesAmountChanged;
    private Action _medkitsAmountChanged;
    private Action _reactixAmountChanged;
    private Action _stopUsingReactix;

    public event Action OnPrimaryWeaponChanged;
    public event Action OnSecondaryWeaponChanged;
    public event Action OnMeleeWeaponChanged;
    public event Action<string> OnMeleeEquipStateChanged;

    /// <summary>
    /// Reading PrimaryWeapon and SecondaryWeapon here resolves, equips and if needed purchases
    /// them; the error is logged when either comes back null, including when WeaponManager is not
    /// yet available.
    /// </summary>
    public void Awake()
    {
        Load();
        if (PrimaryWeapon == null || SecondaryWeapon == null)
        {
            Debug.LogError("Player: unknown loadout weapon " + _primaryWeaponId + "/" + _secondaryWeaponId);
        }
    }

    public void Update()
    {
        // Nothing counts down while reactix is off or the game is paused at time scale 0, which
        // would also make the division below invalid.
        if (!_isReactixMode || Time.timeScale <= 0.0f)
        {
            return;
        }

        // deltaTime is scaled, so dividing by timeScale recovers real seconds: at 0.2, a 0.01 s
        // scaled frame removes 0.05 s.
        _reactixTimeLeft -= Time.deltaTime / Time.timeScale;
        if (_reactixTimeLeft <= 0.0f)
        {
            // Normal time is restored before the stop listeners run.
            StopUsingReactix();
            if (_stopUsingReactix != null)
            {
                _stopUsingReactix();
            }
        }
    }

    private void Load()
    {
        // Level is at least 1 and XP at least 0 whatever storage holds; OldLevel starts equal to
        // the loaded level.
        _level = Mathf.Max(1, StorageHelper.ReadInt(KEY_LEVEL, 1));
        _xp = Mathf.Max(0, StorageHelper.ReadInt(KEY_XP, 0));
        OldLevel = _level;
        _softCurrency = StorageHelper.ReadInt(KEY_SOFT_CURRENCY, 0);
        _hardCurrency = StorageHelper.ReadInt(KEY_HARD_CURRENCY, 0);

        _primaryWeaponId = StorageHelper.ReadInt(KEY_PRIMARY_WEAPON, DEFAULT_PRIMARY_WEAPON_ID);
        _secondaryWeaponId = StorageHelper.ReadInt(KEY_SECONDARY_WEAPON, DEFAULT_SECONDARY_WEAPON_ID);
        // Null when nothing is stored; melee weapon and armor are then resolved or left empty by
        // their getters.
        _meleeWeaponId = StorageHelper.ReadString(KEY_MELEE_WEAPON, null);
        _armorId = StorageHelper.ReadString(KEY_ARMOR, null);
        _armorUses = StorageHelper.ReadInt(KEY_ARMOR_USES, 0);
        _grenadeId = StorageHelper.ReadString(KEY_GRENADE, GrenadeType.GRENADE_ID_DEFAULT);

        _throwingKnives = StorageHelper.ReadInt(KEY_KNIVES, 0);
        _medkits = StorageHelper.ReadInt(KEY_MEDKITS, 0);
        _reactix = StorageHelper.ReadInt(KEY_REACTIX, 0);

        // Every load starts at full HP.
        _hp = MAX_HP;
    }

    #region Level and XP

    public int Level
    {
        get { return _level; }
    }

    /// <summary>
    /// Not saved, and AddXp never changes it; only Load, ResetProgress and outside setters do.
    /// </summary>
    public int OldLevel { get; set; }

    public int XP
    {
        get { return _xp; }
    }

    /// <summary>
    /// Adds XP, or removes it for a negative value with a floor of 0, then maps XP to a level
    /// through Progress, capped at the level count when that is positive. Level only rises here: XP
    /// that maps lower keeps the current level, and without Progress the level stays put. At level
    /// 3 with XP mapping to level 7 and 5 levels in total, the new level is 5.
    /// </summary>
    public void AddXp(int xp)
    {
        _xp = Mathf.Max(0, _xp + xp);
        // XP is saved even when the level does not change.
        StorageManagerCached.WriteCached(KEY_XP, _xp);

        int level = _level;
        if (Singleton.Progress != null)
        {
            level = Singleton.Progress.GetLevelForXP(_xp);
            int maxLevel = Singleton.Progress.GetLevelCount();
            if (maxLevel > 0)
            {
                level = Mathf.Min(level, maxLevel);
            }
        }

        // A jump of several levels logs and reports once, for the final level only.
        if (level > _level)
        {
            _level = level;
            StorageManagerCached.WriteCached(KEY_LEVEL, _level);
            Debug.Log("Player reached level " + _level);

            Analytics.LogLevelAchieved();
            SocialHelper.LevelReached(_level);
        }
    }

    /// <summary>
    /// Currency, inventory and scores are left untouched.
    /// </summary>
    public void ResetProgress()
    {
        _level = 1;
        _xp = 0;
        OldLevel = 1;
        StorageManagerCached.WriteCached(KEY_LEVEL, _level);
        StorageManagerCached.WriteCached(KEY_XP, _xp);
    }

    #endregion

    #region Currency

    public int SoftCurrency
    {
        get { return _softCurrency; }
    }

    public int HardCurrency
    {
        get { return _hardCurrency; }
    }

    /// <summary>
    /// No clamp is applied, so a negative amount can take the balance below zero, unlike
    /// ReduceSoftCurrency. Only positive amounts reach stats, social and analytics; the changed
    /// delegate fires either way.
    /// </summary>
    public void AddSoftCurrency(int amount, CurrencySource source, string name, string type, object sender)
    {
        _softCurrency += amount;
        // The format prints an explicit sign: 50 shows as +50, -20 as -20, 0 as 0.
        Debug.Log(string.Format("SC {0:+#;-#;0} ({1}, {2}, {3}) = {4}", amount, source, name, type, _softCurrency));
        StorageManagerCached.Write(KEY_SOFT_CURRENCY, _softCurrency);

        if (amount > 0)
        {
            if (Singleton.Stats != null)
            {
                Singleton.Stats.RegisterCashAdding(amount);
            }
            SocialHelper.CashEarned(amount);
            Analytics.LogSoftCurrencyAdded(source, amount, sender);
        }

        RaiseCurrencyChanged();
    }

    /// <summary>
    /// Parameter order is type then name, the reverse of AddSoftCurrency; only positive amounts are
    /// sent to analytics.
    /// </summary>
    public void AddHardCurrency(int amount, CurrencySource source, string type, string name, object sender = null)
    {
        _hardCurrency += amount;
        Debug.Log(string.Format("HC {0:+#;-#;0} ({1}, {2}, {3}) = {4}", amount, source, type, name, _hardCurrency));
        StorageManagerCached.Write(KEY_HARD_CURRENCY, _hardCurrency);

        if (amount > 0)
        {
            Analytics.LogHardCurrencyAdded(source, amount, sender);
        }

        RaiseCurrencyChanged();
    }

    public void ReduceHardCurrency(int amount, string name, string type)
    {
        // Clamps at zero without checking funds first: taking 30 from 20 leaves 0. Use HaveFunds
        // to check beforehand.
        _hardCurrency = Mathf.Max(0, _hardCurrency - amount);
        Debug.Log(string.Format("HC -{0} ({1}, {2}) = {3}", amount, name, type, _hardCurrency));
        StorageManagerCached.Write(KEY_HARD_CURRENCY, _hardCurrency);

        RaiseCurrencyChanged();
    }

    public void ReduceSoftCurrency(int amount, string name, string type)
    {
        _softCurrency = Mathf.Max(0, _softCurrency - amount);
        Debug.Log(string.Format("SC -{0} ({1}, {2}) = {3}", amount, name, type, _softCurrency));
        StorageManagerCached.Write(KEY_SOFT_CURRENCY, _softCurrency);

        RaiseCurrencyChanged();
    }

    /// <summary>
    /// Any currency other than exactly hard is checked against soft currency; a null item never has
    /// funds.
    /// </summary>
    public bool HaveFunds(InventoryShopItem item)
    {
        if (item == null)
        {
            return false;
        }
        int funds = CURRENCY_HARD.Equals(item.currency) ? _hardCurrency : _softCurrency;
        return funds >= item.price;
    }

    public void AddCurrencyChangedDelegate(Action action)
    {
        _currencyChanged += action;
    }

    public void RemoveCurrencyChangedDelegate(Action action)
    {
        _currencyChanged -= action;
    }

    private void RaiseCurrencyChanged()
    {
        if (_currencyChanged != null)
        {
            _currencyChanged();
        }
    }

    /// <summary>
    /// Accepts a currency id or a shop item id: when ShopConfig finds a CurrencyShopItem with that
    /// id, its currency is used. Anything not equal to hard resolves to soft, including null.
    /// </summary>
    public CurrencyInfo FindCurrencyInfo(string id)
    {
        string currency = id;
        if (Singleton.ShopConfig != null)
        {
            CurrencyShopItem item = Singleton.ShopConfig.FindItemById(id) as CurrencyShopItem;
            if (item != null)
            {
                currency = item.currency;
            }
        }
        bool isHard = CURRENCY_HARD.Equals(currency);
        return new CurrencyInfo(isHard ? CURRENCY_HARD : CURRENCY_SOFT, isHard ? HARD_CURRENCY_PREFAB : SOFT_CURRENCY_PREFAB);
    }

    #endregion

    #region Weapons

    /// <summary>
    /// Resolves from the stored id, marks the weapon equipped and purchases it if it was not bought
    /// yet. Stays null, and is retried next time, when WeaponManager is missing or the id is
    /// unknown.
    /// </summary>
    public Weapon PrimaryWeapon
    {
        get
        {
            if (_primaryWeapon == null && Singleton.WeaponManager != null)
            {
                _primaryWeapon = Singleton.WeaponManager.GetWeaponById(_primaryWeaponId);
                if (_primaryWeapon != null)
                {
                    _primaryWeapon.SetEquiped(true);
                    if (!_primaryWeapon.Purchased)
                    {
                        _primaryWeapon.Purchase();
                    }
                }
            }
            return _primaryWeapon;
        }
        // Assigning the weapon currently in the secondary slot swaps the two slots; otherwise the
        // old primary is unequipped. Null or the current primary is ignored.
        set
        {
            // Reading both getters first forces lazy resolution, so the comparisons see the real
            // equipped weapons.
            Weapon oldPrimary = PrimaryWeapon;
            Weapon oldSecondary = SecondaryWeapon;
            if (value == null || value == oldPrimary)
            {
                return;
            }

            if (value == oldSecondary)
            {
                SetSecondary(oldPrimary);
            }
            else if (oldPrimary != null)
            {
                oldPrimary.SetEquiped(false);
            }

            SetPrimary(value);
        }
    }

    public Weapon SecondaryWeapon
    {
        get
        {
            if (_secondaryWeapon == null && Singleton.WeaponManager != null)
            {
                _secondaryWeapon = Singleton.WeaponManager.GetWeaponById(_secondaryWeaponId);
                if (_secondaryWeapon != null)
                {
                    _secondaryWeapon.SetEquiped(true);
                    if (!_secondaryWeapon.Purchased)
                    {
                        _secondaryWeapon.Purchase();
                    }
                }
            }
            return _secondaryWeapon;
        }
        set
        {
            // Mirror of the primary setter: assigning the current primary swaps the slots.
            Weapon oldPrimary = PrimaryWeapon;
            Weapon oldSecondary = SecondaryWeapon;
            if (value == null || value == oldSecondary)
            {
                return;
            }

            if (value == oldPrimary)
            {
                SetPrimary(oldSecondary);
            }
            else if (oldSecondary != null)
            {
                oldSecondary.SetEquiped(false);
            }

            SetSecondary(value);
        }
    }

    /// <summary>
    /// Caches, equips, saves the id and raises the change event. With null only the cached
    /// reference is cleared and the stored id stays, so the next getter call resolves it again.
    /// </summary>
    private void SetPrimary(Weapon weapon)
    {
        _primaryWeapon = weapon;
        if (weapon == null)
        {
            return;
        }
        _primaryWeaponId = weapon.Id;
        weapon.SetEquiped(true);
        StorageManagerCached.WriteCached(KEY_PRIMARY_WEAPON, _primaryWeaponId);
        if (OnPrimaryWeaponChanged != null)
        {
            OnPrimaryWeaponChanged();
        }
    }

    /// <summary>
    /// Same steps as SetPrimary, for the secondary slot.
    /// </summary>
    private void SetSecondary(Weapon weapon)
    {
        _secondaryWeapon = weapon;
        if (weapon == null)
        {
            return;
        }
        _secondaryWeaponId = weapon.Id;
        weapon.SetEquiped(true);
        StorageManagerCached.WriteCached(KEY_SECONDARY_WEAPON, _secondaryWeaponId);
        if (OnSecondaryWeaponChanged != null)
        {
            OnSecondaryWeaponChanged();
        }
    }

    #endregion

    #region Melee

    /// <summary>
    /// Resolves the stored id first, then falls back to the first melee weapon from WeaponManager.
    /// </summary>
    public MeleeKillWeapon CurrMeleeKillWeapon
    {
        get
        {
            if (_meleeWeapon == null && Singleton.WeaponManager != null)
            {
                if (!string.IsNullOrEmpty(_meleeWeaponId))
                {
                    _meleeWeapon = Singleton.WeaponManager.GetMeleeWeaponById(_meleeWeaponId);
                }
                if (_meleeWeapon == null)
                {
                    _meleeWeapon = Singleton.WeaponManager.FirstMeleeKillWeapon();
                    // The fallback id is kept in memory only; KEY_MELEE_WEAPON is written only by
                    // SetMeleeWeapon.
                    _meleeWeaponId = _meleeWeapon.Id;
                    // A limited weapon (MaxUsesCount not -1) gets its full uses only when no count
                    // is cached or stored; the -1 default tells never-stored apart from a stored
                    // 0, so a used-up weapon is not refilled.
                    if (_meleeWeapon.MaxUsesCount != -1 && !_meleeUses.ContainsKey(_meleeWeaponId)
                        && StorageHelper.ReadInt(KEY_MELEE_USES + _meleeWeaponId, -1) < 0)
                    {
                        SetMeleeUses(_meleeWeaponId, _meleeWeapon.MaxUsesCount);
                    }
                }
            }
            return _meleeWeapon;
        }
    }

    /// <summary>
    /// 0 when no melee weapon resolves.
    /// </summary>
    public int MeleePower
    {
        get
        {
            MeleeKillWeapon weapon = CurrMeleeKillWeapon;
            return weapon != null ? weapon.Power : 0;
        }
    }

    /// <summary>
    /// Unknown ids are logged and leave the equipped weapon unchanged.
    /// </summary>
    public void SetMeleeKillWeaponId(string id)
    {
        MeleeKillWeapon weapon = Singleton.WeaponManager.GetMeleeWeaponById(id);
        if (weapon == null)
        {
            Debug.LogError("Unknown melee weapon " + id);
            return;
        }
        SetMeleeWeapon(weapon);
    }

    /// <summary>
    /// First lookup per id loads from storage, with missing or negative values read as 0, and
    /// caches it; a null id gives 0.
    /// </summary>
    public int GetMeleeWeaponUsesCount(string id)
    {
        if (id == null)
        {
            return 0;
        }
        int count;
        if (!_meleeUses.TryGetValue(id, out count))
        {
            count = Mathf.Max(0, StorageHelper.ReadInt(KEY_MELEE_USES + id, 0));
            _meleeUses[id] = count;
        }
        return count;
    }

    /// <summary>
    /// Saves the count, with negatives stored as 0. If this empties the equipped limited weapon,
    /// the strongest other usable weapon is equipped, and SetMeleeWeapon raises the events. If
    /// nothing else is usable, the empty weapon stays equipped and only the equip-state event fires
    /// for it.
    /// </summary>
    public void SetMeleeWeaponsCount(string id, int count)
    {
        if (id == null)
        {
            return;
        }
        SetMeleeUses(id, Mathf.Max(0, count));

        MeleeKillWeapon current = CurrMeleeKillWeapon;
        if (current != null && current.Id == id && current.MaxUsesCount != -1 && count <= 0)
        {
            MeleeKillWeapon replacement = FindBestMeleeWeapon();
            if (replacement != null && replacement != current)
            {
                SetMeleeWeapon(replacement);
                return;
            }
        }

        if (OnMeleeEquipStateChanged != null && current != null && current.Id == id)
        {
            OnMeleeEquipStateChanged(id);
        }
    }

    /// <summary>
    /// Stores the value as given; callers clamp it first.
    /// </summary>
    private void SetMeleeUses(string id, int count)
    {
        _meleeUses[id] = count;
        StorageManagerCached.WriteCached(KEY_MELEE_USES + id, count);
    }

    private void SetMeleeWeapon(MeleeKillWeapon weapon)
    {
        _meleeWeapon = weapon;
        _meleeWeaponId = weapon.Id;
        StorageManagerCached.WriteCached(KEY_MELEE_WEAPON, _meleeWeaponId);

        if (OnMeleeWeaponChanged != null)
        {
            OnMeleeWeaponChanged();
        }
        if (OnMeleeEquipStateChanged != null)
        {
            OnMeleeEquipStateChanged(_meleeWeaponId);
        }
    }

    /// <summary>
    /// Walks the melee list with NextMeleeWeapon until it returns null and keeps the highest-Power
    /// weapon that is unlimited or has uses left. On equal power the earlier weapon stays; returns
    /// null when none is usable.
    /// </summary>
    private MeleeKillWeapon FindBestMeleeWeapon()
    {
        MeleeKillWeapon best = null;
        MeleeKillWeapon weapon = Singleton.WeaponManager.FirstMeleeKillWeapon();
        while (weapon != null)
        {
            bool usable = weapon.MaxUsesCount == -1 || GetMeleeWeaponUsesCount(weapon.Id) > 0;
            if (usable && (best == null || weapon.Power > best.Power))
            {
                best = weapon;
            }
            weapon = Singleton.WeaponManager.NextMeleeWeapon(weapon.Id);
        }
        return best;
    }

    #endregion

    #region Armor

    /// <summary>
    /// Resolved only when an armor id is stored with uses left, and the resolved Armor is given the
    /// stored uses count; otherwise returns null.
    /// </summary>
    public Armor CurrArmor
    {
        get
        {
            if (_armor == null && !string.IsNullOrEmpty(_armorId) && _armorUses > 0)
            {
                ArmorManager manager = GetArmorManager();
                _armor = manager != null ? manager.GetArmorById(_armorId) : null;
                if (_armor != null)
                {
                    _armor.UsesCount = _armorUses;
                }
            }
            return _armor;
        }
        // Equipping armor with no uses left refills it to MaxUsesCount; null clears the slot.
        // Saves and notifies either way.
        set
        {
            _armor = value;
            if (value != null && value.UsesCount <= 0)
            {
                value.UsesCount = value.MaxUsesCount;
            }
            SaveArmor();
            RaiseArmorCountChanged();
        }
    }

    /// <summary>
    /// Clamps to 0..MaxUsesCount: 1 use with delta -3 gives 0, which unequips the armor and saves
    /// an empty id with 0 uses.
    /// </summary>
    public void ChangeCurrentArmorCount(int delta)
    {
        Armor armor = CurrArmor;
        if (armor == null)
        {
            return;
        }

        armor.UsesCount = Mathf.Clamp(armor.UsesCount + delta, 0, armor.MaxUsesCount);
        if (armor.UsesCount <= 0)
        {
            _armor = null;
        }
        SaveArmor();
        RaiseArmorCountChanged();
    }

    public void AddOnArmorCountChangeDelegate(Action action)
    {
        _armorCountChanged += action;
    }

    public void RemoveOnArmorCountChangedDelegate(Action action)
    {
        _armorCountChanged -= action;
    }

    /// <summary>
    /// Empty armor is saved as an empty string rather than null; the getter treats both as no
    /// armor.
    /// </summary>
    private void SaveArmor()
    {
        _armorId = _armor != null ? _armor.Id : string.Empty;
        _armorUses = _armor != null ? _armor.UsesCount : 0;
        StorageManagerCached.WriteCached(KEY_ARMOR, _armorId);
        StorageManagerCached.WriteCached(KEY_ARMOR_USES, _armorUses);
    }

    private void RaiseArmorCountChanged()
    {
        if (_armorCountChanged != null)
        {
            _armorCountChanged();
        }
    }

    /// <summary>
    /// Looks on this object, then anywhere in the scene, then adds one here, caching the result so
    /// later calls skip the search.
    /// </summary>
    private ArmorManager GetArmorManager()
    {
        if (_armorManager == null)
        {
            _armorManager = GetComponent<ArmorManager>();
        }
        if (_armorManager == null)
        {
            _armorManager = FindObjectOfType(typeof(ArmorManager)) as ArmorManager;
        }
        if (_armorManager == null)
        {
            _armorManager = gameObject.AddComponent<ArmorManager>();
        }
        return _armorManager;
    }

    #endregion

    #region Grenades

    /// <summary>
    /// An unknown stored id falls back to the default type without changing the stored id; null
    /// without a GrenadesManager.
    /// </summary>
    public GrenadeType CurrentGrenade
    {
        get
        {
            GrenadeType grenade = null;
            if (Singleton.GrenadesManager != null)
            {
                grenade = Singleton.GrenadesManager.GetGrenadeTypeByID(_grenadeId);
                if (grenade == null)
                {
                    grenade = Singleton.GrenadesManager.GetGrenadeTypeByID(GrenadeType.GRENADE_ID_DEFAULT);
                }
            }
            return grenade;
        }
        // Null or the already selected type is ignored; a change fires the amount delegate because
        // the current count changes with it.
        set
        {
            if (value == null || value.ID == _grenadeId)
            {
                return;
            }
            _grenadeId = value.ID;
            StorageManagerCached.WriteCached(KEY_GRENADE, _grenadeId);
            RaiseGrenadesAmountChanged();
        }
    }

    public int GetCurrentGrenadesCount()
    {
        return GetGrenadesCount(_grenadeId);
    }

    /// <summary>
    /// Switches to the added type only when the selected type has none left and the added type now
    /// has some: with the current type at 0, adding 2 of another type selects that type.
    /// </summary>
    public void AddGrenades(string id, int count)
    {
        SetGrenadesCount(id, GetGrenadesCount(id) + count);
        if (id != _grenadeId && GetCurrentGrenadesCount() == 0 && GetGrenadesCount(id) > 0)
        {
            _grenadeId = id;
            StorageManagerCached.WriteCached(KEY_GRENADE, _grenadeId);
        }
        RaiseGrenadesAmountChanged();
    }

    /// <summary>
    /// Does nothing when the selected type is empty. After the last one is used, selects the first
    /// type with stock in the order fragmentation, flashbang; if neither has any, the empty type
    /// stays selected.
    /// </summary>
    public void GrenadeUsed()
    {
        int count = GetCurrentGrenadesCount();
        if (count <= 0)
        {
            return;
        }
        SetGrenadesCount(_grenadeId, count - 1);
        Analytics.LogConsumableUsed("grenade", "consumable");

        if (count - 1 == 0)
        {
            foreach (string id in new string[] { GrenadeType.GRENADE_ID_FRAGMENTATION, GrenadeType.GRENADE_ID_FLASHBANG })
            {
                if (GetGrenadesCount(id) > 0)
                {
                    _grenadeId = id;
                    StorageManagerCached.WriteCached(KEY_GRENADE, _grenadeId);
                    break;
                }
            }
        }
        RaiseGrenadesAmountChanged();
    }

    public void AddGrenadesAmountChangedDelegate(Action action)
    {
        _grenadesAmountChanged += action;
    }

    public void RemoveGrenadesAmountChangedDelegate(Action action)
    {
        _grenadesAmountChanged -= action;
    }

    /// <summary>
    /// Read-through cache like the melee uses; missing or negative stored counts read as 0, and a
    /// null id gives 0.
    /// </summary>
    private int GetGrenadesCount(string id)
    {
        if (id == null)
        {
            return 0;
        }
        int count;
        if (!_grenades.TryGetValue(id, out count))
        {
            count = Mathf.Max(0, StorageHelper.ReadInt(KEY_GRENADES_COUNT + id, 0));
            _grenades[id] = count;
        }
        return count;
    }

    /// <summary>
    /// Negative counts are stored as 0.
    /// </summary>
    private void SetGrenadesCount(string id, int count)
    {
        _grenades[id] = Mathf.Max(0, count);
        StorageManagerCached.WriteCached(KEY_GRENADES_COUNT + id, _grenades[id]);
    }

    private void RaiseGrenadesAmountChanged()
    {
        if (_grenadesAmountChanged != null)
        {
            _grenadesAmountChanged();
        }
    }

    #endregion

    #region Throwing knives

    public int ThrowingKnivesAmount
    {
        get { return _throwingKnives; }
        // Clamps at 0, saves and notifies on every set, even when the value is unchanged.
        set
        {
            _throwingKnives = Mathf.Max(0, value);
            StorageManagerCached.WriteCached(KEY_KNIVES, _throwingKnives);
            if (_knivesAmountChanged != null)
            {
                _knivesAmountChanged();
            }
        }
    }

    public void AddThrowingKnivesAmountChangedDelegate(Action action)
    {
        _knivesAmountChanged += action;
    }

    public void RemoveThrowingKnivesAmountChangedDelegate(Action action)
    {
        _knivesAmountChanged -= action;
    }

    #endregion

    #region Medkits

    public int MedkitsAmount
    {
        get { return _medkits; }
    }

    public void AddMedkits(int count)
    {
        SetMedkits(_medkits + count);
    }

    /// <summary>
    /// Does nothing without medkits; otherwise spends one, heals to full and reports to stats and
    /// analytics.
    /// </summary>
    public void UseMedkit()
    {
        if (_medkits <= 0)
        {
            return;
        }

        // Taken before RestoreHP sets full HP; without CommonConfig the use never counts as low
        // HP.
        bool isLowHP = Singleton.CommonConfig != null && HPNormalized <= Singleton.CommonConfig.PlayerHitPointThreshold;
        SetMedkits(_medkits - 1);
        RestoreHP();

        if (Singleton.Stats != null)
        {
            Singleton.Stats.RegisterMedkitUsage(isLowHP);
        }
        Analytics.LogConsumableUsed("medkit", "consumable");
    }

    /// <summary>
    /// Raises the count to at least the tutorial amount and never lowers it.
    /// </summary>
    public void SetMedkitCountForTutorial()
    {
        if (_medkits < TUTORIAL_MEDKITS_COUNT)
        {
            SetMedkits(TUTORIAL_MEDKITS_COUNT);
        }
    }

    public void AddMedkitsAmountChangeDelegate(Action action)
    {
        _medkitsAmountChanged += action;
    }

    public void RemoveMedkitsAmountChangedDelegate(Action action)
    {
        _medkitsAmountChanged -= action;
    }

    /// <summary>
    /// Negative counts are stored as 0.
    /// </summary>
    private void SetMedkits(int count)
    {
        _medkits = Mathf.Max(0, count);
        StorageManagerCached.WriteCached(KEY_MEDKITS, _medkits);
        if (_medkitsAmountChanged != null)
        {
            _medkitsAmountChanged();
        }
    }

    #endregion

    #region Reactix

    public bool IsReactixMode
    {
        get { return _isReactixMode; }
    }

    public int GetReactixAmount()
    {
        return _reactix;
    }

    /// <summary>
    /// Clamps at 0, saves and notifies.
    /// </summary>
    public void ChangeReactixCount(int delta)
    {
        _reactix = Mathf.Max(0, _reactix + delta);
        StorageManagerCached.WriteCached(KEY_REACTIX, _reactix);
        if (_reactixAmountChanged != null)
        {
            _reactixAmountChanged();
        }
    }

    /// <summary>
    /// A bonus start costs nothing; otherwise one reactix is spent, and nothing happens when none
    /// are left. Time scale and stats change only on the switch into reactix mode.
    /// </summary>
    public void StartUsingReactix(int seconds, bool isBonus)
    {
        if (!isBonus)
        {
            if (_reactix <= 0)
            {
                return;
            }
            ChangeReactixCount(-1);
            Analytics.LogConsumableUsed("reactix", "consumable");
        }

        // Starting while already active extends the remaining time rather than resetting it: 3 s
        // left plus 5 gives 8.
        _reactixTimeLeft = _isReactixMode ? _reactixTimeLeft + seconds : seconds;
        if (!_isReactixMode)
        {
            _isReactixMode = true;
            Time.timeScale = REACTIX_TIME_SCALE;
            if (Singleton.Stats != null)
            {
                Singleton.Stats.RegisterReactixUsage(true);
            }
        }
    }

    /// <summary>
    /// Does not raise the stop delegates; Update does that when time runs out.
    /// </summary>
    public void StopUsingReactix()
    {
        if (!_isReactixMode)
        {
            return;
        }
        _isReactixMode = false;
        _reactixTimeLeft = 0.0f;
        // A paused game at time scale 0 stays paused rather than jumping back to 1.
        if (Time.timeScale > 0.0f)
        {
            Time.timeScale = 1.0f;
        }
        if (Singleton.Stats != null)
        {
            Singleton.Stats.RegisterReactixUsage(false);
        }
    }

    public void AddReactixAmountChangedDelegate(Action action)
    {
        _reactixAmountChanged += action;
    }

    public void RemoveReactixAmountChangedDelegate(Action action)
    {
        _reactixAmountChanged -= action;
    }

    public void AddOnStopUsingReactixDelegate(Action action)
    {
        _stopUsingReactix += action;
    }

    public void RemoveOnStopUsingReactixDelegate(Action action)
    {
        _stopUsingReactix -= action;
    }

    #endregion

    #region HP

    /// <summary>
    /// The setter clamps to 0..MAX_HP; RestoreHP and SetDangerousHP write the field directly.
    /// </summary>
    public float HP
    {
        get { return _hp; }
        set { _hp = Mathf.Clamp(value, 0.0f, MAX_HP); }
    }

    /// <summary>
    /// 25 HP gives 0.25.
    /// </summary>
    public float HPNormalized
    {
        get { return _hp / MAX_HP; }
    }

    public void RestoreHP()
    {
        _hp = MAX_HP;
    }

    public void SetDangerousHP()
    {
        _hp = MAX_HP * DANGEROUS_HP_FACTOR;
    }

    #endregion

    #region Killing Spree scores

    /// <summary>
    /// Adds to the running total for the mission type and saves a new best only when the total
    /// exceeds the stored best; the social update fires only then.
    /// </summary>
    public void AddScore(EndLessMissionType type, int score)
    {
        int total = GetScore(type) + score;
        // The enum value's name is appended to the prefix, giving one key per mission type.
        StorageManagerCached.WriteCached(KEY_SCORE + type, total);
        if (total > GetBestScore(type))
        {
            StorageManagerCached.WriteCached(KEY_BEST_SCORE + type, total);
            SocialHelper_KillingSpree.ScoreChanged();
        }
    }

    public int GetScore(EndLessMissionType type)
    {
        return StorageHelper.ReadInt(KEY_SCORE + type, 0);
    }

    public int GetBestScore(EndLessMissionType type)
    {
        return StorageHelper.ReadInt(KEY_BEST_SCORE + type, 0);
    }

    /// <summary>
    /// Clears the running total only; the best score is kept.
    /// </summary>
    public void ResetScore(EndLessMissionType type)
    {
        StorageManagerCached.WriteCached(KEY_SCORE + type, 0);
    }

    /// <summary>
    /// Highest best score across the Ground, Sniper and Combined types.
    /// </summary>
    public int GetTheBestScore()
    {
        return Mathf.Max(GetBestScore(EndLessMissionType.Ground),
                         Mathf.Max(GetBestScore(EndLessMissionType.Sniper), GetBestScore(EndLessMissionType.Combined)));
    }

    /// <summary>
    /// Fills best scores, not running totals; Ground is reported as the assault score.
    /// </summary>
    public void GetScores(ref int assaultScore, ref int sniperScore, ref int combinedScore)
    {
        assaultScore = GetBestScore(EndLessMissionType.Ground);
        sniperScore = GetBestScore(EndLessMissionType.Sniper);
        combinedScore = GetBestScore(EndLessMissionType.Combined);
    }

    #endregion

    #region Consumables

    /// <summary>
    /// Linear search with exact string match; null when the id is not listed.
    /// </summary>
    public ConsumableInfo FindConsumableInfo(string id)
    {
        foreach (ConsumableInfo info in CONSUMABLES)
        {
            if (info.Id == id)
            {
                return info;
            }
        }
        return null;
    }

    /// <summary>
    /// The grenades count covers the selected type only, giving for example knives:3, grenades:2,
    /// medkits:1, reactix:0.
    /// </summary>
    public string GetConsumableString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("knives:").Append(_throwingKnives);
        builder.Append(", grenades:").Append(GetCurrentGrenadesCount());
        builder.Append(", medkits:").Append(_medkits);
        builder.Append(", reactix:").Append(_reactix);
        return builder.ToString();
    }

    #endregion
}
