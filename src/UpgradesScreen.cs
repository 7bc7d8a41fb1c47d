/*
 * Screen that lists the weapon upgrades of one shop category for a chosen weapon. Awake finds or
 * creates the item container and builds one button per category. Init and SelectCategory store the
 * weapon and category and refresh only while the screen is shown; otherwise OnShow does the
 * refresh. Hiding the screen clears the container.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.Localization;

public class UpgradesScreen : ScreenBase
{
    /// <summary>
    /// The order sets the button order, and the first entry is the default category.
    /// </summary>
    public static readonly string[] CATEGORIES = { "scopes", "silencers", "magazines" };

    private Weapon _weapon;
    private string _category = CATEGORIES[0];
    private bool _showCategories = true;
    private SVStoreFrontItemContainer _container;
    private Transform _categoryButtons;

    public override string Name
    {
        get { return Strings.GetString("UPGRADES"); }
    }

    private void Awake()
    {
        _container = GetComponentInChildren<SVStoreFrontItemContainer>();
        if (_container == null)
        {
            GameObject containerObject = new GameObject("UpgradesContainer");
            containerObject.transform.parent = transform;
            containerObject.transform.localPosition = Vector3.zero;
            _container = containerObject.AddComponent<SVStoreFrontItemContainer>();
        }
        _categoryButtons = new GameObject("CategoryButtons").transform;
        _categoryButtons.parent = transform;
        _categoryButtons.localPosition = Vector3.zero;
        foreach (string category in CATEGORIES)
        {
            // Each button's callback selects the category from its own loop iteration.
            GUIUtils.CreateGroupButton(Singleton.ShopConfig.FindGroup(category), _categoryButtons, () => SelectCategory(category));
        }
    }

    public void Init(Weapon weapon)
    {
        Init(weapon, CATEGORIES[0], true);
    }

    public void Init(Weapon weapon, string category, bool showCategories)
    {
        _weapon = weapon;
        // A null or empty category falls back to the first category; SelectCategory applies no
        // such fallback.
        _category = string.IsNullOrEmpty(category) ? CATEGORIES[0] : category;
        _showCategories = showCategories;
        if (IsShown)
        {
            Refresh();
        }
    }

    public void SelectCategory(string category)
    {
        _category = category;
        if (IsShown)
        {
            Refresh();
        }
    }

    private void Refresh()
    {
        _categoryButtons.gameObject.SetActive(_showCategories);
        List<ShopConfigItem> items = new List<ShopConfigItem>();
        ShopConfigGroup group = Singleton.ShopConfig != null ? Singleton.ShopConfig.FindGroup(_category) : null;
        if (_weapon != null && group != null && group.itemRefs != null)
        {
            foreach (ShopConfigGroup.Reference reference in group.itemRefs)
            {
                WeaponUpgradeShopItem upgrade = reference.item as WeaponUpgradeShopItem;
                // Skips items that are not upgrades, that are explicitly marked invisible, or that
                // do not fit the weapon; a missing visibility value counts as visible.
                if (upgrade == null || (reference.visible.HasValue && !reference.visible.Value) || !upgrade.FitsWeapon(_weapon))
                {
                    continue;
                }
                // The weapon is set on the shop item itself before the item is passed to the
                // container.
                upgrade.Weapon = _weapon;
                items.Add(upgrade);
            }
        }
        // With no weapon or no matching group, the container is filled with an empty list.
        _container.Fill(items);
    }

    protected override void OnShow()
    {
        Refresh();
    }

    protected override void OnHide()
    {
        _container.Clear();
    }
}
