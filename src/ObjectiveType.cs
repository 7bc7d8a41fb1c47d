/// <summary>
/// Kinds of goal a mission objective can be built around.
/// </summary>
public enum ObjectiveType
{
    Assassinate,
    KillAll,
    Bomber,
    Survival,
    Ghost,
    Terrorize,
    Defuse,
    Script,
    EndLess
}
