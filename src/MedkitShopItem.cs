/// <summary>
/// Consumable shop entry whose purchase adds the bought count of medkits to the player.
/// </summary>
public class MedkitShopItem : ConsumableShopItem
{
    protected override string DefaultShortClassName
    {
        get { return "Medkits"; }
    }

    protected override void Grant()
    {
        Singleton.Player.AddMedkits(count);
    }
}
