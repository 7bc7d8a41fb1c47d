/// <summary>
/// Four states from Safe to Blocked, with values 0 to 3.
/// </summary>
public enum TagState
{
    Safe,
    Unsafe,
    Danger,
    Blocked
}
