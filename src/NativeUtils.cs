/*
 * Reports the process working set in bytes, capped at int.MaxValue.
 */
using System;

public static class NativeUtils
{
    public static int GetCurrentMemoryBytes()
    {
        return (int)Math.Min(int.MaxValue, Environment.WorkingSet);
    }
}
