/*
 * Store front container that fills itself with the items of one shop group.
 */
using System.Collections.Generic;

public class CK2DVStoreFrontItemContainer : SVStoreFrontItemContainer
{
    public string GroupId { get; set; }

    public void UpdateGroup()
    {
        // With no group set, it takes the store screen's selected group and keeps it for later
        // calls.
        if (string.IsNullOrEmpty(GroupId))
        {
            StoreScreen store = ScreensManager.Instance.FindScreen<StoreScreen>();
            if (store != null)
            {
                GroupId = store.GetSelectedGroupId();
            }
        }

        List<ShopConfigItem> items = new List<ShopConfigItem>();
        ShopConfigGroup group = Singleton.ShopConfig != null ? Singleton.ShopConfig.FindGroup(GroupId) : null;
        if (group != null && group.itemRefs != null)
        {
            foreach (ShopConfigGroup.Reference reference in group.itemRefs)
            {
                // A reference is hidden only when visible is explicitly false; an unset value
                // counts as visible.
                if (reference.visible.HasValue && !reference.visible.Value)
                {
                    continue;
                }
                items.Add(reference.item);
            }
        }
        // Fill runs even when the group is missing, with an empty list.
        Fill(items);
    }
}
