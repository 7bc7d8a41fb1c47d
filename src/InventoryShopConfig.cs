/// <summary>
/// Shop config whose Clone copies the item references into its own list and clones each raw group.
/// </summary>
public class InventoryShopConfig : ShopConfig
{
    public InventoryShopConfig Clone()
    {
        InventoryShopConfig clone = new InventoryShopConfig();
        clone.items.AddRange(items);
        foreach (ShopConfigGroup group in rawGroups)
        {
            clone.rawGroups.Add(group.Clone());
        }
        return clone;
    }
}
