/// <summary>
/// Lifecycle stages of an objective, from none through ended.
/// </summary>
public enum ObjectiveState
{
    None,
    InGame,
    ResultWithDelay,
    Ended
}
