using System;
using System.Globalization;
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
        XmlAttribute attr = node.Attributes == null ? null : node.Attributes[name];
        return attr == null ? def : attr.Value;
    }

    public static int ReadInt(XmlNode node, string name, int def)
    {
        string value = ReadString(node, name, null);
        return string.IsNullOrEmpty(value) ? def : int.Parse(value, CultureInfo.InvariantCulture);
    }

    public static int? ReadNullableInt(XmlNode node, string name)
    {
        string value = ReadString(node, name, null);
        return string.IsNullOrEmpty(value) ? (int?)null : int.Parse(value, CultureInfo.InvariantCulture);
    }

    public static float? ReadNullableFloat(XmlNode node, string name)
    {
        string value = ReadString(node, name, null);
        return string.IsNullOrEmpty(value) ? (float?)null : float.Parse(value, CultureInfo.InvariantCulture);
    }

    public static bool ReadBool(XmlNode node, string name, bool def)
    {
        string value = ReadString(node, name, null);
        return string.IsNullOrEmpty(value) ? def : bool.Parse(value);
    }

    public static bool? ReadNullableBool(XmlNode node, string name)
    {
        string value = ReadString(node, name, null);
        return string.IsNullOrEmpty(value) ? (bool?)null : bool.Parse(value);
    }
}
