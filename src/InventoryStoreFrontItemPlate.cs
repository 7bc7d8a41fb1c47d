/*
 * Fills a store plate for one item: name, icon, buy button, sale badge and power, plus durability,
 * stats and upgrade parts where they apply. Three Init overloads handle plain shop config items
 * (currency or direct purchases), inventory items and bare weapons. The non-inventory and weapon
 * overloads start with Cleanup, and the first hands inventory items to the second, so a plate can
 * be reused. Parts are prefabs loaded by name and attached under the matching "<name>Offset"
 * child. Every spawned part and icon is recorded in _spawned so Cleanup can remove it.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.Localization;

public class InventoryStoreFrontItemPlate : MonoBehaviour
{
    private const string PARTS_PATH = "Assets/GUI/Prefabs/Store/ItemPlates/Parts/{0}.prefab";

    /// <summary>
    /// Everything this plate has instantiated; Cleanup destroys the entries and clears the list.
    /// </summary>
    private readonly List<GameObject> _spawned = new List<GameObject>();
    private ShopConfigItem _configItem;
    private Weapon _weapon;

    public InventoryShopItem Item { get; private set; }

    /// <summary>
    /// A configured item answers with its id. A weapon-only plate searches the shop items for the
    /// WeaponShopItem wrapping the same weapon. Otherwise the result is empty.
    /// </summary>
    public string GetItemId()
    {
        if (_configItem != null)
        {
            return _configItem.id;
        }
        if (_weapon != null && Singleton.ShopConfig != null)
        {
            foreach (ShopConfigItem item in Singleton.ShopConfig.items)
            {
                WeaponShopItem weaponItem = item as WeaponShopItem;
                if (weaponItem != null && weaponItem.Weapon == _weapon)
                {
                    return weaponItem.id;
                }
            }
        }
        return string.Empty;
    }

    public void Init(ShopConfigItem item, bool inStore, bool forTutorial)
    {
        // Inventory items go to their own overload, which runs its own cleanup.
        InventoryShopItem inventoryItem = item as InventoryShopItem;
        if (inventoryItem != null)
        {
            Init(inventoryItem, inStore, forTutorial);
            return;
        }

        Cleanup();
        _configItem = item;

        CurrencyShopItem currencyItem = item as CurrencyShopItem;
        DirectShopItem directItem = item as DirectShopItem;
        // Direct items supply their name directly; other items have their nameId localized.
        SetText("ShopPlateName", directItem != null ? directItem.Name : Strings.GetString(item.nameId));
        SetText("ShopPlatePrice", currencyItem.GetPriceAsString());
        if (directItem != null)
        {
            SpawnIcon(directItem.FullPrefab);
        }
        else if (Singleton.Player != null)
        {
            // A currency item's icon comes from the player's currency info, matched by item id.
            SpawnIcon(Singleton.Player.FindCurrencyInfo(currencyItem.id).FullPrefab);
        }

        BuyEquipEquippedHandler buyButton = SpawnBuyButton();
        if (buyButton != null)
        {
            if (directItem != null)
            {
                buyButton.Init(directItem);
            }
            else
            {
                buyButton.Init(currencyItem);
            }
        }
        // A badge is shown only when the currency item has a badge type.
        SpawnSaleBadge(item, !string.IsNullOrEmpty(currencyItem.badgeType));
    }

    public void Init(InventoryShopItem item, bool inStore, bool forTutorial)
    {
        Cleanup();
        _configItem = item;
        Item = item;

        SetName(item.ShortNameId);
        SpawnIcon(item.FullPrefab);

        BuyEquipEquippedHandler buyButton = SpawnBuyButton();
        if (buyButton != null)
        {
            if (forTutorial)
            {
                buyButton.InitForTutorial(item, this, item.isOnSale);
            }
            else
            {
                buyButton.Init(item, this, item.isOnSale);
            }
        }

        // "New" means unlocked exactly at the player's current level: unlockLevel 5 counts at
        // level 5 but not at 6.
        bool isNew = Singleton.Player != null && item.unlockLevel == Singleton.Player.Level;
        SpawnSaleBadge(item, item.isOnSale || !string.IsNullOrEmpty(item.badgeType) || isNew);

        InitPower(item);

        if (item is MeleeWeaponItem || item is ArmorShopItem)
        {
            DurabilityHandler durability = SpawnPartComponent<DurabilityHandler>("Durability");
            if (durability != null)
            {
                durability.Init(item);
            }
        }

        if (inStore)
        {
            StatsButtonHandler stats = SpawnPartComponent<StatsButtonHandler>("StatsButton");
            if (stats != null)
            {
                stats.Init(item);
            }
            WeaponShopItem weaponItem = item as WeaponShopItem;
            if (weaponItem != null && weaponItem.Weapon != null)
            {
                SpawnUpgradeButton(weaponItem.Weapon);
                if (buyButton != null)
                {
                    // Adds an upgrade button after a purchase as well; the new part is tracked
                    // like the others.
                    buyButton.AddItemPurchaisedAction(() => SpawnUpgradeButton(weaponItem.Weapon));
                }
            }
        }
    }

    public void Init(Weapon weapon, bool inStore, bool forTutorial)
    {
        Cleanup();
        _weapon = weapon;
        // A null weapon leaves the plate empty after Cleanup.
        if (weapon == null)
        {
            return;
        }

        SetName(weapon.NameId);
        SpawnIcon(weapon.FullPrefab);

        BuyEquipEquippedHandler buyButton = SpawnBuyButton();
        if (buyButton != null)
        {
            buyButton.Init(weapon, this);
        }

        // Power is an existing child of the plate, not a spawned part.
        PowerHandler power = Utils.FindComponent<PowerHandler>(transform, "Power");
        if (power != null)
        {
            power.Init(weapon);
        }

        StatsButtonHandler stats = SpawnPartComponent<StatsButtonHandler>("StatsButton");
        if (stats != null)
        {
            stats.Init(weapon);
        }
        SpawnUpgradeButton(weapon);
    }

    private void SpawnUpgradeButton(Weapon weapon)
    {
        UpgradeButtonHandler upgrade = SpawnPartComponent<UpgradeButtonHandler>("UpgradeButton");
        if (upgrade != null)
        {
            upgrade.Init(weapon);
        }
    }

    public void Cleanup()
    {
        foreach (GameObject part in _spawned)
        {
            if (part != null)
            {
                // Detached before Destroy, so lookups under the plate in the same frame no longer
                // find it.
                part.transform.parent = null;
                Destroy(part);
            }
        }
        _spawned.Clear();
        _configItem = null;
        _weapon = null;
        Item = null;
    }

    public Transform SpawnPart(string partName)
    {
        // Returns null when there is no "<partName>Offset" child or the prefab fails to load. For
        // example, "SaleBadge" needs "SaleBadgeOffset" and loads SaleBadge.prefab from the parts
        // folder.
        Transform offset = Utils.FindTransform(transform, partName + "Offset");
        if (offset == null)
        {
            return null;
        }
        GameObject part = Utils.LoadAndInstantiateFromAssetBundles(string.Format(PARTS_PATH, partName));
        if (part == null)
        {
            return null;
        }
        part.name = partName;
        part.transform.parent = offset;
        part.transform.localPosition = Vector3.zero;
        _spawned.Add(part);
        return part.transform;
    }

    private T SpawnPartComponent<T>(string partName) where T : Component
    {
        Transform part = SpawnPart(partName);
        return part != null ? part.GetComponent<T>() : null;
    }

    private BuyEquipEquippedHandler SpawnBuyButton()
    {
        return SpawnPartComponent<BuyEquipEquippedHandler>("BuyButton");
    }

    private void SpawnSaleBadge(ShopConfigItem item, bool needBadge)
    {
        if (!needBadge)
        {
            return;
        }
        SaleBadgeHandler badge = SpawnPartComponent<SaleBadgeHandler>("SaleBadge");
        if (badge != null)
        {
            badge.Init(item, transform);
        }
    }

    private void InitPower(InventoryShopItem item)
    {
        PowerHandler power = Utils.FindComponent<PowerHandler>(transform, "Power");
        if (power == null)
        {
            return;
        }
        WeaponShopItem weaponItem = item as WeaponShopItem;
        MeleeWeaponItem meleeItem = item as MeleeWeaponItem;
        // Power comes from the ranged weapon first, then the melee weapon, and otherwise from the
        // item's numeric Power.
        if (weaponItem != null && weaponItem.Weapon != null)
        {
            power.Init(weaponItem.Weapon);
        }
        else if (meleeItem != null && meleeItem.MeleeWeapon != null)
        {
            power.Init(meleeItem.MeleeWeapon);
        }
        else
        {
            power.Init(item.Power);
        }
    }

    private void SetName(string nameId)
    {
        SetText("ShopPlateName", Strings.GetString(nameId));
    }

    private void SetText(string part, string text)
    {
        SpriteText sprite = Utils.FindComponent<SpriteText>(transform, part);
        if (sprite != null)
        {
            sprite.Text = text;
        }
    }

    private void SpawnIcon(string prefab)
    {
        if (string.IsNullOrEmpty(prefab))
        {
            return;
        }
        // Falls back to a direct "ItemCenter" child when no IconOffset is found.
        Transform offset = Utils.FindTransform(transform, "IconOffset");
        if (offset == null)
        {
            offset = transform.FindChild("ItemCenter");
        }
        if (offset == null)
        {
            return;
        }
        GameObject icon = Utils.LoadAndInstantiateFromAssetBundles(prefab);
        if (icon == null)
        {
            return;
        }
        icon.transform.parent = offset;
        icon.transform.localPosition = Vector3.zero;
        _spawned.Add(icon);
    }
}
