/// <summary>
/// Enumerates nine unit mind types, Dummy first, BonusTarget last.
/// </summary>
public enum UnitMindType
{
    Dummy,
    Grunt,
    Commando,
    Sergeant,
    SergeantSniper,
    Heli,
    Special,
    Boss,
    BonusTarget
}
