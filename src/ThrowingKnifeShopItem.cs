/// <summary>
/// Consumable shop item that adds its count to the player's throwing knives.
/// </summary>
public class ThrowingKnifeShopItem : ConsumableShopItem
{
    protected override string DefaultShortClassName
    {
        get { return "Knives"; }
    }

    protected override void Grant()
    {
        Singleton.Player.ThrowingKnivesAmount += count;
    }
}
