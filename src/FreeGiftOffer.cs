/// <summary>
/// Holds RewardedItem, an immutable record of a store item id plus localization keys for its name
/// and bottom text, set once by the constructor.
/// </summary>
public class FreeGiftOffer
{
    public class RewardedItem
    {
        public readonly string InStoreId;
        public readonly string LocalizationNameId;
        public readonly string LocalizationBottomTextId;

        public RewardedItem(string inStoreId, string localizationNameId, string localizationBottomTextId)
        {
            InStoreId = inStoreId;
            LocalizationNameId = localizationNameId;
            LocalizationBottomTextId = localizationBottomTextId;
        }
    }
}
