/// <summary>
/// Outcomes an objective can end with, including no result yet.
/// </summary>
public enum ObjectiveResult
{
    NONE,
    WIN,
    FORFEITED,
    TIME_UP,
    COVER_TIME_UP,
    PLAYER_KILLED,
    PLAYER_DETECTED,
    UNABLE_TO_DEFUSE
}
