/// <summary>
/// Categories a mission can belong to, from story to choke-point missions.
/// </summary>
public enum MissionType
{
    Story,
    TryBeforeBuy,
    Bonus,
    Optional,
    ChokePoint
}
