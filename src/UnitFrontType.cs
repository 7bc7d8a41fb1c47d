/// <summary>
/// Three front distances with explicit values 0, 1 and 2, from Near to Far.
/// </summary>
public enum UnitFrontType
{
    Near = 0,
    Middle = 1,
    Far = 2
}
