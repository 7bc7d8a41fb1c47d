/*
 * Fills a bundle offer dialog. The title comes from the bundle's name. For each item, an icon goes
 * under child ItemOffset<i> and a label goes in ItemName<i>. Finally the buy button is set up with
 * the bundle.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.Localization;

public class BundlePackDialog : MonoBehaviour
{
    private BundleShopItem _bundle;

    public void Init(BundleShopItem bundle)
    {
        _bundle = bundle;

        SpriteText title = Utils.FindComponent<SpriteText>(transform, "Name");
        if (title != null)
        {
            title.Text = Strings.GetString(bundle.NameId);
        }

        List<InventoryShopItem> items = bundle.Items;
        for (int i = 0; i < items.Count; ++i)
        {
            // Stops at the first missing offset slot, so items beyond the dialog's slots are not
            // shown.
            Transform offset = Utils.FindTransform(transform, "ItemOffset" + i);
            if (offset == null)
            {
                break;
            }
            GameObject icon = Utils.LoadAndInstantiateFromAssetBundles(items[i].ReducedPrefab);
            if (icon != null)
            {
                icon.transform.parent = offset;
                icon.transform.localPosition = Vector3.zero;
            }
            SpriteText label = Utils.FindComponent<SpriteText>(transform, "ItemName" + i);
            if (label != null)
            {
                ConsumableShopItem consumable = items[i] as ConsumableShopItem;
                // Consumables get their count appended, for example " x3".
                label.Text = Strings.GetString(items[i].ShortNameId) + (consumable != null ? " x" + consumable.count : string.Empty);
            }
        }

        BuyEquipEquippedHandler buyButton = Utils.FindComponent<BuyEquipEquippedHandler>(transform, "BuyButton");
        if (buyButton != null)
        {
            buyButton.Init(bundle, null, true);
        }
    }
}
