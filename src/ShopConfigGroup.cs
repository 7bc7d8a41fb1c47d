/*
 * Store group data loaded from config: id, name key, prefab, visibility and a raw list of item
 * references.
 */
using System.Collections.Generic;
using System.Linq;

public class ShopConfigGroup
{
    public class Reference
    {
        public string id = string.Empty;
        public string itemId = string.Empty;
        public ShopConfigItem item;
        public int order;
        public bool? visible;

        public Reference Clone()
        {
            return (Reference)MemberwiseClone();
        }
    }

    public string id = string.Empty;
    public string nameId = string.Empty;
    public string prefab = string.Empty;
    public bool visible = true;
    public List<Reference> rawItemRefs = new List<Reference>();

    public List<Reference> itemRefs
    {
        get
        {
            if (rawItemRefs == null)
            {
                return null;
            }
            // Returns a new list on each read, dropping unresolved references and sorting by
            // order. LINQ's stable sort keeps ties in config order.
            return rawItemRefs.Where(r => r.item != null).OrderBy(r => r.order).ToList();
        }
    }

    public ShopConfigGroup Clone()
    {
        ShopConfigGroup clone = (ShopConfigGroup)MemberwiseClone();
        // The reference list and each Reference are copied, so a clone's references can change
        // independently, but the referenced ShopConfigItem objects stay shared.
        clone.rawItemRefs = rawItemRefs == null ? null : rawItemRefs.Select(r => r.Clone()).ToList();
        return clone;
    }
}
