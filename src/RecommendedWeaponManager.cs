/*
 * Chooses one shop item to recommend before a mission and, in some cases, discounts it. Init reads
 * the RecommendedWeapon XML into per-mode lists with one dictionary per chapter or endless stage,
 * mapping an objective or endless type name to weapon ids, a consumable id and sale fractions.
 * GetIndexes maps a mission to a mode, index and type. The recommendation is the mission's
 * predefined item, else (with a configured chance) a weapon the player lacks, else the listed
 * consumable, else the default consumable.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zenmetor.Localization;
using UnityEngine;

public class RecommendedWeaponManager
{
    private const string DEFAULT_CONSUMABLE = "medkits_5";
    
    private enum Mode
    {
        Ground,
        Sniper,
        Endless,
    };

    private struct RecommendedInfo
    {
        public List<string> weapons;
        public string consumable;
        public float weaponSale;
        public float consumableSale;
    };
    
    /// <summary>
    /// Keyed by mode, then list position, then type name. The list position is the lookup index, so
    /// chapter and stage entries must appear in document order.
    /// </summary>
    private Dictionary<Mode, List<Dictionary<string, RecommendedInfo>>> _items;

    public void Init()
    {
        _items = new Dictionary<Mode, List<Dictionary<string, RecommendedInfo>>>();

        XmlDocument document = Utils.LoadXMLConfigFromAssetBundleAsXML("RecommendedWeapon");
        XmlNode root = document["RecommendedWeapon"];

        XmlNode groundNode = root["Ground"];
        // These names must match attribute names on the XML nodes and the mission's objective
        // string or endless type name.
        string[] groundObjectives = new string[]{"Eliminate", "Assassinate", "Survival", "Bomber", "Defuse", "Ghostbusters"};
        InitPart(groundObjectives, groundNode, Mode.Ground, "chapter");

        XmlNode sniperNode = root["Sniper"];
        string[] sniperObjectives = new string[]{"Eliminate", "Assassinate", "Terrorize"};
        InitPart(sniperObjectives, sniperNode, Mode.Sniper, "chapter");

        XmlNode endlessNode = root["Endless"];
        string[] endlessObjectives = new string[]{"Ground", "Sniper", "Combined"};
        InitPart(endlessObjectives, endlessNode, Mode.Endless, "stage");
    }

    private void InitPart(string[] objectives, XmlNode root, Mode mode, string indexName)
    {
        _items[mode] = new List<Dictionary<string, RecommendedInfo>>();
        List<Dictionary<string, RecommendedInfo>> part = _items[mode];

        XmlNodeList weaponNodes = root.SelectNodes("weapons");
        XmlNodeList consumableNodes = root.SelectNodes("consumable");
        // The n-th weapons node is paired with the n-th consumable node, so both lists need the
        // same order.
        for(int i = 0; i < weaponNodes.Count; i++)
        {
            XmlNode currentWeaponNode = weaponNodes.Item(i);
            XmlNode currentConsumableNode = consumableNodes.Item(i);
            int index = XmlHelper.GetIntAttribute(currentWeaponNode, indexName);

            Dictionary<string, RecommendedInfo> currentContainer = new Dictionary<string, RecommendedInfo>();
            for(int j = 0; j < objectives.Length; j++)
            {
                FillRecommendedData(objectives[j], currentWeaponNode, currentConsumableNode, ref currentContainer);
            }
            part.Add(currentContainer);
        }
        _items[mode] = part;
    }

    private void FillRecommendedData(string type, XmlNode weaponNode, XmlNode consumableNode, ref Dictionary<string, RecommendedInfo> container)
    {
        string weapons = XmlHelper.GetStringAttribute(weaponNode, type);
        // Weapon ids are a comma-separated list and the consumable is a single id; both Sale
        // values are shared by every type in the node.
        string[] weaponsArray = weapons.Split(',');
        string consumable = XmlHelper.GetStringAttribute(consumableNode, type);
        float weaponSale = XmlHelper.GetFloatAttribute(weaponNode, "Sale");
        float consumableSale = XmlHelper.GetFloatAttribute(consumableNode, "Sale");

        RecommendedInfo info = new RecommendedInfo();
        info.weapons = new List<string>();
        LangUtils.AddArray(info.weapons, weaponsArray);
        info.consumable = consumable;
        info.weaponSale = weaponSale;
        info.consumableSale = consumableSale;

        // Dictionary.Add throws on a repeated type name, which the fixed objective arrays avoid.
        container.Add(type, info);
    }

    /// <summary>
    /// Wrapper that resolves the mission's indexes before the lookup.
    /// </summary>
    private RecommendedInfo GetInfo(Mission mission)
    {
        Mode mode = Mode.Ground;
        int index = 0;
        string type = string.Empty;
        GetIndexes(mission, ref mode, ref index, ref type);
        return GetInfo(mode, index, type);
    }

    private void GetIndexes(Mission mission, ref Mode mode, ref int index, ref string type)
    {
        if (mission.IsEndless)
        {
            EndLessMissionType endlessType = mission.EndlessType;
            // Endless missions are indexed by the player's progress in that endless type and
            // looked up by the type's enum name.
            index = Singleton.MissionManager.EndLessManager.GetProgress(endlessType);
            type = endlessType.ToString();
            mode = Mode.Endless;
        }
        else
        {
            index = mission.ChapterID;
            type = mission.Objective;
            mode = mission.IsSniper() ? Mode.Sniper : Mode.Ground;
        }
    }

    private RecommendedInfo GetInfo(Mode mode, int index, string type)
    {
        List<Dictionary<string, RecommendedInfo>> part = _items[mode];
        // An out-of-range index or unknown type yields a default RecommendedInfo with null weapons
        // and consumable and zero sales. Example: with four entries, index 4 gives Count 4 < 5, so
        // the empty info is returned.
        if (part.Count < index + 1)
        {
            return new RecommendedInfo();
        }

        if (part[index].ContainsKey(type))
        {
            return part[index][type];
        }

        return new RecommendedInfo();
    }

    public InventoryShopItem GetRecommendedItem(Mission mission)
    {
        InventoryShopItem item = GetRecommendedItemPure(mission).Clone() as InventoryShopItem;
        if (mission.IsEndless)
        {
            return item;
        }

        // A discount applies only to a non-endless mission whose current objective has its result
        // set and which has failed exactly twice.
        if (false == Singleton.ObjectiveManager.Objective.WasMissionResultSetted)
        {
            return item;
        }

        if (Singleton.Stats.GetMissionsFailsCount(mission.ID) != 2)
        {
            return item;
        }

        Mode mode = Mode.Ground;
        int index = 0;
        string type = string.Empty;
        GetIndexes(mission, ref mode, ref index, ref type);
        RecommendedInfo info = GetInfo(mode, index, type);
        
        float sale = info.consumableSale;
        // Weapons use the node's weapon sale; anything else uses its consumable sale.
        if ((item is WeaponShopItem) || (item is MeleeWeaponItem))
        {
            sale = info.weaponSale;
        }
        
        // Example: price 200 and sale 0.25 give price 150, oldPrice 200 and the text 25% OFF.
        // Sales outside the range 0 to 1, exclusive, leave the item unchanged.
        if (sale > 0f && sale < 1f)
        {
            item.oldPrice   = item.price;
            item.price      = Mathf.RoundToInt(item.price * (1f - sale));
            item.isOnSale   = true;
            item.badgeType  = "red";
            item.saleText   = string.Format(Strings.GetString("{0}% OFF"), Mathf.RoundToInt(sale * 100f));
        }
         
        return item;
    }
    
    public InventoryShopItem TryToRecommendPredifinedItem(Mission mission)
    {
        if (mission.IsEndless)
        {
            return null;
        }

        // A mission's own recommended id wins over everything, followed by the tutorial's default
        // consumable.
        string missionRecommendedWeapon = mission.RecommendedWeaponId;
        if (missionRecommendedWeapon != null && missionRecommendedWeapon.Length > 0)
        {
            return RecommendPredifinedItem(missionRecommendedWeapon);
        }
        
        if (Singleton.Tutorial.InProgress)
        {
            return RecommendPredifinedItem(DEFAULT_CONSUMABLE);
        }

        return null;
    }

    public InventoryShopItem GetRecommendedItemPure(Mission mission)
    {
        InventoryShopItem predifinedItem = TryToRecommendPredifinedItem(mission);
        if (predifinedItem != null)
        {
            return predifinedItem;
        }
        
        Mode mode = Mode.Ground;
        int index = 0;
        string type = string.Empty;
        GetIndexes(mission, ref mode, ref index, ref type);

        // Example: with a chance of 0.3, about three missions in ten try a weapon first; if that
        // fails, they still fall through to the consumable.
        bool needRecommendWeapon = UnityEngine.Random.Range(0f,1f) < Singleton.CommonConfig.RecommendedWeaponChance;
        if (needRecommendWeapon)
        {
            InventoryShopItem item = RecommendWeapon(mode, index, type);
            if (item != null)
            {
                return item;
            }
        }

        InventoryShopItem consumable = RecommendConsumable(mode, index, type);
        if (consumable != null)
        {
            return consumable;
        }

        // Last resort when neither a weapon nor the listed consumable resolves to a shop item.
        return RecommendPredifinedItem(DEFAULT_CONSUMABLE);
    }

    private InventoryShopItem RecommendPredifinedItem(string itemId)
    {
        InventoryShopConfig config = Singleton.ShopConfig;
        InventoryShopItem foundedItem = config.FindItemById(itemId) as InventoryShopItem;
        WeaponShopItem weapon = foundedItem as WeaponShopItem;
        MeleeWeaponItem meleeWeapon = foundedItem as MeleeWeaponItem;
        // Predefined weapons still go through the ownership checks, so an owned or outclassed
        // weapon gives null here and the caller falls back to the normal choice.
        if(weapon != null || meleeWeapon != null)
        {
            return RecommendWeapon(itemId);
        }
        return foundedItem;
    }

    private InventoryShopItem RecommendConsumable(Mode mode, int index, string type)
    {
        RecommendedInfo info = GetInfo(mode, index, type);
        InventoryShopConfig config = Singleton.ShopConfig;
        InventoryShopItem item = config.FindItemById(info.consumable) as InventoryShopItem;
        return item;
    }

    private InventoryShopItem RecommendWeapon(Mode mode, int index, string type)
    {
        int maxIndex = _items[mode].Count;

        // Walks forward from the mission's chapter or stage to later ones until some list yields a
        // weapon; indexes past the end give empty info, which yields nothing.
        for (; index <= maxIndex; ++index)
        {
            RecommendedInfo info = GetInfo(mode, index, type);
            InventoryShopItem item = RecommendWeaponFromList(info.weapons);
            if (item != null)
            {
                return item;
            }
        }

        return null;
    }
    
    private InventoryShopItem RecommendWeaponFromList(List<string> weapons)
    {
        // Null or empty lists, such as those from a missing entry, give null at once.
        if (weapons == null || weapons.Count < 1)
        {
            return null;
        }

        List<string> possibleRemmendations = new List<string>();
        LangUtils.AddCollection(possibleRemmendations, weapons);

        // Tries the ids in random order without repeats until one passes the checks.
        while (possibleRemmendations.Count > 0)
        {
            int randomIndex = UnityEngine.Random.Range(0, possibleRemmendations.Count);
            InventoryShopItem item = RecommendWeapon(possibleRemmendations[randomIndex]);
            if (item != null)
            {
                return item;
            }
            
            possibleRemmendations.RemoveAt(randomIndex);
        }

        return null;
    }

    private InventoryShopItem RecommendWeapon(string weapon)
    {
        if (weapon == null || weapon.Length < 1)
        {
            return null;
        }

        InventoryShopConfig config = Singleton.ShopConfig;
        InventoryShopItem item = config.FindItemById(weapon) as InventoryShopItem;

        // An id that is neither a firearm nor a melee item fails both checks and gives null.
        if (TryRecommendFirearmsWeapon(item) || TryRecommendMeleeWeapon(item))
        {
            return item;
        }
        return null;
    }

    private bool TryRecommendFirearmsWeapon(InventoryShopItem weapon)
    {
        WeaponShopItem item = weapon as WeaponShopItem;
        if (item == null)
        {
            return false;
        }

        // Firearms already bought are never recommended.
        if(item.IsPurchaised())
        {
            return false;
        }

        // Rejected if the player already owns a weapon of the same sniper or non-sniper kind with
        // at least this power.
        Predicate<Weapon> pred = (w) => (w.Power >= item.Power) && (w.IsSniper == item.Weapon.IsSniper);
        List<Weapon> obtainedWeapons = Singleton.WeaponManager.GetObtainedWeaponsList().FindAll(pred);
        if (obtainedWeapons != null && obtainedWeapons.Count > 0)
        {
            return false;
        }
        return true;
    }

    private bool TryRecommendMeleeWeapon(InventoryShopItem weapon)
    {
        MeleeWeaponItem item = weapon as MeleeWeaponItem;
        if (item == null)
        {
            return false;
        }

        // Melee items that are not available for purchase are skipped.
        if (item.IsAvailableForPurchase() == false)
        {
            return false;
        }

        // Melee compares power only, against owned melee kill weapons.
        Predicate<MeleeKillWeapon> pred = (w) => (w.Power >= item.Power);
        List<MeleeKillWeapon> obtainedWeapons = Singleton.WeaponManager.GetObtainedMeleeKillWeaponsList().FindAll(pred);
        if (obtainedWeapons != null && obtainedWeapons.Count > 0)
        {
            return false;
        }
        return true;
    }
}
