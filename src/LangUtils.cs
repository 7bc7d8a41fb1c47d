/*
 * Generic helpers that append an array or any sequence to the end of an existing list.
 */
using System.Collections.Generic;

public static class LangUtils
{
    public static void AddArray<T>(List<T> list, T[] items)
    {
        list.AddRange(items);
    }

    public static void AddCollection<T>(List<T> list, IEnumerable<T> items)
    {
        list.AddRange(items);
    }
}
