/// <summary>
/// Lists the difficulty levels and maps each one to its display name.
/// </summary>
public static class Difficulty
{
    public enum Type
    {
        Easy,
        Veteran,
        Expert
    }

    public static string ToString(Type difficultyType)
    {
        string output = null;
        switch (difficultyType)
        {
            case Type.Easy:
                output = "Easy";
                break;
            case Type.Veteran:
                output = "Veteran";
                break;
            case Type.Expert:
                // Expert is shown as "Elite"; an undefined value returns null.
                output = "Elite";
                break;
        }
        return output;
    }
}
