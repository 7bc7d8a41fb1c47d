/*
 * Opens a popup during a mission that offers up to three shop items from one category. FindOffers
 * maps known category names to an item class and collects visible, purchasable items of that class
 * from every shop group. For an unknown name, it takes items from the group whose id equals the
 * category. Instantiate fills the prefab's Offer0 to Offer2 slots and hides any unused ones. It
 * pauses the world while the popup is open and unpauses it on close, and each offer's buy button
 * logs an analytics event when pressed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.Localization;

public static class InMissionItemsStore
{
    private const int OFFERS_COUNT = 3;
    private const string PREFAB = "Assets/GUI/Prefabs/Common/InMissionStore.prefab";

    /// <summary>
    /// Null means the category names no item class, so matching falls back to the group id.
    /// </summary>
    private static Type GetItemType(string category)
    {
        switch (category)
        {
            case "meleeweapon":
                return typeof(MeleeWeaponItem);
            case "armor":
                return typeof(ArmorShopItem);
            case "knives":
                return typeof(ThrowingKnifeShopItem);
            case "grenades":
                return typeof(GrenadeShopItem);
            case "medkits":
                return typeof(MedkitShopItem);
            case "reactix":
                return typeof(ReactixShopItem);
        }
        return null;
    }

    private static List<InventoryShopItem> FindOffers(string category)
    {
        Type type = GetItemType(category);
        List<InventoryShopItem> offers = new List<InventoryShopItem>();
        foreach (ShopConfigGroup group in Singleton.ShopConfig.groups)
        {
            if (group.itemRefs == null)
            {
                continue;
            }
            foreach (ShopConfigGroup.Reference reference in group.itemRefs)
            {
                InventoryShopItem item = reference.item as InventoryShopItem;
                // An item listed in several groups is offered once. A reference with visible set
                // to false is skipped, while an unset visible counts as shown.
                if (item == null || offers.Contains(item) || (reference.visible.HasValue && !reference.visible.Value))
                {
                    continue;
                }
                // The type must match exactly, so subclasses of the mapped class are not offered.
                if (type != null ? item.GetType() != type : group.id != category)
                {
                    continue;
                }
                if (item.IsAvailableForPurchase())
                {
                    offers.Add(item);
                }
            }
        }
        return offers;
    }

    public static void Instantiate(string category)
    {
        List<InventoryShopItem> offers = FindOffers(category);
        if (offers.Count == 0)
        {
            // When nothing qualifies, no popup opens and the world is not paused.
            Debug.Log("In-mission store: nothing to offer in " + category);
            return;
        }

        GameObject content = Utils.LoadAndInstantiateFromAssetBundles(PREFAB);
        InMissionStore consumableStore = content.GetComponent<InMissionStore>();
        // Removes the prefab's store component, leaving only the layout that is filled here.
        if (consumableStore != null)
        {
            UnityEngine.Object.Destroy(consumableStore);
        }
        content.name = "InMissionItemsStore";

        World.IsPaused = true;

        // Offers beyond three are ignored; with only two offers, slot Offer2 is hidden.
        for (int i = 0; i < OFFERS_COUNT; i++)
        {
            GameObject offerObject = Utils.FindObject(content, string.Format("Offer{0}", i));
            if (offerObject == null)
            {
                continue;
            }
            if (i >= offers.Count)
            {
                offerObject.SetActiveRecursively(false);
                continue;
            }
            InitOffer(offers[i], offerObject);
        }

        // The title uses the first offer's class name, for example "Grenade" for grenade items.
        string title = string.Format(Strings.GetString("BUY {0}"), Strings.GetString(offers[0].ShortClassName));
        PopupWindow popup = PopupsManager.CreatePopupWindow(title, content, false);
        popup.RemoveOKButton();
        popup.AddOnCloseDelegate(() => World.IsPaused = false);
    }

    private static void InitOffer(InventoryShopItem item, GameObject offerObject)
    {
        SpriteText nameLabel = Utils.FindComponent<SpriteText>(offerObject, "Name");
        if (nameLabel != null)
        {
            nameLabel.Text = Strings.GetString(item.ShortNameId);
        }

        // An icon is added only when the slot has an IconOffset child and the item has a prefab
        // path.
        Transform iconOffset = offerObject.transform.FindChild("IconOffset");
        if (iconOffset != null && !string.IsNullOrEmpty(item.FullPrefab))
        {
            GameObject icon = Utils.LoadAndInstantiateFromAssetBundles(item.FullPrefab);
            icon.transform.parent = iconOffset;
            icon.transform.localPosition = Vector3.zero;
        }

        BuyEquipEquippedHandler buyButton = Utils.FindComponent<BuyEquipEquippedHandler>(offerObject, "BuyButton");
        if (buyButton != null)
        {
            buyButton.Init(item, null, false);
            buyButton.BuyButtonDelegate += () =>
            {
                // The second argument records whether the player lacked funds for the item when
                // the button was pressed.
                Analytics.LogIngameStoreMeleePurchased(item, !Singleton.Player.HaveFunds(item));
            };
        }
    }
}
