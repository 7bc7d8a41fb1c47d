/// <summary>
/// Static holder for one global boolean flag that any code may read or set.
/// </summary>
public static class UIButtonMover
{
    public static bool _needAnimation;
}
