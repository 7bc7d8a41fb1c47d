/*
 * Returns increasing integer ids. The atomic increment gives concurrent callers distinct values,
 * and the first id is 1.
 */
using System.Threading;

public static class TinyGUID
{
    private static int _last;

    public static int Get()
    {
        return Interlocked.Increment(ref _last);
    }
}
