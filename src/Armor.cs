/*
 * Armor definition read from an XML node's attributes, with a use counter that starts full at the
 * usesCount value.
 */
using System.Xml;

public class Armor
{
    public string Id { get; private set; }
    public string NameId { get; private set; }
    public float Resist { get; private set; }
    public int MaxUsesCount { get; private set; }
    /// <summary>
    /// Remaining uses; ArmorShopItem.Grant refills this to the maximum.
    /// </summary>
    public int UsesCount { get; set; }

    public Armor(XmlNode node)
    {
        Id = XmlHelper.GetStringAttribute(node, "id");
        NameId = XmlHelper.GetStringAttribute(node, "nameId");
        Resist = XmlHelper.GetFloatAttribute(node, "resist");
        MaxUsesCount = XmlHelper.GetIntAttribute(node, "usesCount");
        UsesCount = MaxUsesCount;
    }
}
