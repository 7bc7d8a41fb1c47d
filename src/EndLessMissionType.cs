/// <summary>
/// Kinds of endless mission; None is first, so it is the default value.
/// </summary>
public enum EndLessMissionType
{
    None,
    Ground,
    Sniper,
    Combined,
    Special
}
