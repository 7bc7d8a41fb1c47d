/*
 * Shop entry base that reads its id and name id from XML attributes and reports the time left
 * until an optional override end. The static Read helpers let overriding Load methods treat an
 * absent or empty attribute as a default or as null, and parse it only when a value is present.
 */
using System;
using System.Xml;

public class ShopConfigItem
{
    public string id = string.Empty;
    public string nameId = string.Empty;
    public DateTime? overrideEnd;

    public TimeSpan overrideTimeLeft
    {
        get
        {
            if (!overrideEnd.HasValue)
            {
                return TimeSpan.Zero;
            }
            // The remaining time goes negative once the end has passed. It is clamped to zero, so
            // callers never see a negative span.
            TimeSpan left = overrideEnd.Value - Utils.GetCurrentUTCDateTime();
            return left > TimeSpan.Zero ? left : TimeSpan.Zero;
        }
    }

    public virtual void Load(XmlNode node)
    {
        id = ReadString(node, "id", string.Empty);
        nameId = ReadString(node, "nameId", string.Empty);
    }

    public virtual bool IsResolved()
    {
        return true;
    }

    public static string ReadString(XmlNode node, string name, string def)
    {
        string value = XmlHelper.GetStringAttribute(node, name);
        // An empty attribute value counts as missing. With def null, the result is null.
        return value.Length == 0 ? def : value;
    }

    public static int ReadInt(XmlNode node, string name, int def)
    {
        return ReadNullableInt(node, name) ?? def;
    }

    public static int? ReadNullableInt(XmlNode node, string name)
    {
        // A null default makes ReadString return null for an empty attribute, so only present
        // values reach the typed parser. ReadInt then applies its own default through the null
        // result.
        return ReadString(node, name, null) == null ? (int?)null : XmlHelper.GetIntAttribute(node, name);
    }

    public static float? ReadNullableFloat(XmlNode node, string name)
    {
        return ReadString(node, name, null) == null ? (float?)null : XmlHelper.GetFloatAttribute(node, name);
    }

    public static bool ReadBool(XmlNode node, string name, bool def)
    {
        return ReadNullableBool(node, name) ?? def;
    }

    public static bool? ReadNullableBool(XmlNode node, string name)
    {
        return ReadString(node, name, null) == null ? (bool?)null : XmlHelper.GetBoolAttribute(node, name);
    }
}
