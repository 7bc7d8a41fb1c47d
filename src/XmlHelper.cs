/*
 * Lenient XML readers: a missing node, attribute or tag, or text that does not parse, gives an
 * empty string, zero or false instead of an error. The Value getters read the "value" attribute of
 * a child found by a slash-separated path.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

public static class XmlHelper
{
    public static string GetStringAttribute(XmlNode node, string name)
    {
        XmlAttribute attribute = node != null && node.Attributes != null ? node.Attributes[name] : null;
        return attribute != null ? attribute.Value : string.Empty;
    }

    public static int GetIntAttribute(XmlNode node, string name)
    {
        int value;
        int.TryParse(GetStringAttribute(node, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        return value;
    }

    public static float GetFloatAttribute(XmlNode node, string name)
    {
        float value;
        float.TryParse(GetStringAttribute(node, name), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        return value;
    }

    /// <summary>
    /// Accepts "1" or "true" in any letter case, with surrounding spaces trimmed; anything else,
    /// including "yes", is false.
    /// </summary>
    public static bool GetBoolAttribute(XmlNode node, string name)
    {
        string value = GetStringAttribute(node, name).Trim();
        return value == "1" || value.ToLowerInvariant() == "true";
    }

    public static string GetStringValue(XmlNode node, string tag)
    {
        return GetStringAttribute(FindTag(node, tag), "value");
    }

    public static int GetIntValue(XmlNode node, string tag)
    {
        return GetIntAttribute(FindTag(node, tag), "value");
    }

    public static float GetFloatValue(XmlNode node, string tag)
    {
        return GetFloatAttribute(FindTag(node, tag), "value");
    }

    /// <summary>
    /// Appends to the given list and skips entries that are not integers, so "3, x,5" adds 3 and 5.
    /// </summary>
    public static void GetIntList(XmlNode node, string name, List<int> list)
    {
        foreach (string item in GetStringAttribute(node, name).Split(','))
        {
            int value;
            if (int.TryParse(item.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                list.Add(value);
            }
        }
    }

    /// <summary>
    /// Empty segments are skipped, so "a//b" and "/a" act like "a/b" and "a". node[tag] takes the
    /// first child element with that name. A missing tag gives null, and the loop then stops and
    /// returns that null.
    /// </summary>
    public static XmlNode FindTag(XmlNode node, string path)
    {
        foreach (string tag in path.Split('/'))
        {
            if (node == null)
            {
                break;
            }
            node = tag.Length > 0 ? node[tag] : node;
        }
        return node;
    }
}
