/*
 * Reads grenade definitions from the Grenades XML into GrenadeType objects when the manager wakes
 * and looks them up by ID. Each grenade tag becomes one GrenadeType, whose constructor copies that
 * tag's attributes into read-only properties. Lookups before Awake find nothing.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class GrenadeType
{
	public const string GRENADE_ID_FLASHBANG = "0";
	public const string GRENADE_ID_FRAGMENTATION = "1";
	/// <summary>
	/// The default grenade is the fragmentation grenade, ID "1".
	/// </summary>
	public const string GRENADE_ID_DEFAULT = GRENADE_ID_FRAGMENTATION;

    public string ID { get; private set; }
    public string NameID { get; private set; }
    public string Type { get; private set; }
    public string FullPrefab { get; private set; }
    public string ReducedPrefab { get; private set; }
    public string StorePrefab { get; private set; }
    public string ZeroPrefab { get; private set; }
    public string HUDIconName { get; private set; }
    public float Damage { get; private set; }
    public float ExplosionRadius { get; private set; }
	/// <summary>
	/// Reads all values from attributes of one grenade tag. The radius attribute is spelled
	/// explosion_radius, unlike the camelCase names of the other attributes.
	/// </summary>
	public GrenadeType(XmlNode node)
    {
        ID = XmlHelper.GetStringAttribute(node, "id");
        NameID = XmlHelper.GetStringAttribute(node, "nameId");
        Type = XmlHelper.GetStringAttribute (node, "type");
        FullPrefab = XmlHelper.GetStringAttribute (node, "fullPrefab");
        ReducedPrefab = XmlHelper.GetStringAttribute (node, "reducedPrefab");
		StorePrefab = XmlHelper.GetStringAttribute(node, "storePrefab");
		ZeroPrefab = XmlHelper.GetStringAttribute(node, "zeroPrefab");
        Damage = XmlHelper.GetFloatAttribute (node, "damage");
        ExplosionRadius = XmlHelper.GetFloatAttribute (node, "explosion_radius");
        HUDIconName = XmlHelper.GetStringAttribute (node, "hudIconName");
    }
}

public class GrenadesManager : MonoBehaviour
{
    List<GrenadeType> _grenades = new List<GrenadeType>();

    /// <summary>
    /// List.Find returns null when no grenade has this ID. With duplicate IDs, the first one in XML
    /// order wins.
    /// </summary>
    public GrenadeType GetGrenadeTypeByID(string id)
    {
        return _grenades.Find(g => g.ID.Equals(id));
    }

    private void Awake()
    {
        ParseConfig();
    }

    private void ParseConfig()
    {
        XmlDocument doc = Utils.LoadXMLConfigFromAssetBundleAsXML("Grenades");
        var root = doc["grenades"];
        XmlNodeList grenadesNodes = ((XmlNode)root).SelectNodes("grenade");
        
        foreach (XmlNode node in grenadesNodes)
        {
			_grenades.Add(new GrenadeType(node));
        }
    }
}
