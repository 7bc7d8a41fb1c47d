/// <summary>
/// Consumable shop item whose purchase adds its count to the player's Reactix count.
/// </summary>
public class ReactixShopItem : ConsumableShopItem
{
    protected override string DefaultShortClassName
    {
        get { return "Reactix"; }
    }

    protected override void Grant()
    {
        Singleton.Player.ChangeReactixCount(count);
    }
}
