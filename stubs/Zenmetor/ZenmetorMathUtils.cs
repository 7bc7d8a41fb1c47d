// Stand-in for ZenmetorMathUtils: small random helpers on UnityEngine.Random.
public static class ZenmetorMathUtils
{
    public static bool GetRandomBool()
    {
        return UnityEngine.Random.Range(0, 2) == 1;
    }
}
