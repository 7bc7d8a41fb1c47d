/*
 * Reads typed values from the cached storage and falls back to a default.
 */
using System;

public static class StorageHelper
{
    public static int ReadInt(string key, int defaultValue = 0)
    {
        return ReadXml<int>(key, defaultValue);
    }

    public static bool ReadBool(string key, bool defaultValue)
    {
        return ReadXml<bool>(key, defaultValue);
    }

    public static string ReadString(string key, string defaultValue)
    {
        return ReadXml<string>(key, defaultValue);
    }

    public static T ReadXml<T>(string key, T defaultValue = default(T))
    {
        object data = StorageManagerCached.Read<T>(key);
        if (data is T)
        {
            return (T)data;
        }
        // A stored value of another convertible type is converted to T, or to T's underlying type
        // when T is nullable. For example, a stored long 5 read as int? yields 5.
        if (data is IConvertible)
        {
            return (T)Convert.ChangeType(data, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        }
        // Reached for null data and for values that are neither T nor convertible.
        return defaultValue;
    }
}
