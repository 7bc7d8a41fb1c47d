/*
 * Loads enemy unit definitions from the "Units" dynamic-content XML and answers lookups on them.
 * Load reads every weapons/weapon node into a table keyed by name first, then builds each unit
 * node with that table, so units can refer to weapons by name. Both collections are cleared at the
 * start, so calling Load again replaces the old data.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Random = UnityEngine.Random;

public class EnemiesConfig
{
    private const string CONFIG_NAME = "Units";

    private readonly Hashtable _weaponProps = new Hashtable();
    private readonly List<UnitProp> _props = new List<UnitProp>();

    public EnemiesConfig()
    {
    }

    public void Load()
    {
        _weaponProps.Clear();
        _props.Clear();

        XmlDocument document = Utils.LoadDynamicContentXmlDocument(CONFIG_NAME);
        XmlNode root = document["units"];

        foreach (XmlNode weaponNode in root.SelectNodes("weapons/weapon"))
        {
            UnitWeaponProp weaponProp = new UnitWeaponProp();
            weaponProp.FromNode(weaponNode);
            // A repeated weapon name replaces the earlier entry.
            _weaponProps[weaponProp.Name] = weaponProp;
        }

        foreach (XmlNode unitNode in root.SelectNodes("unit"))
        {
            UnitProp prop = new UnitProp();
            prop.FromNode(unitNode, _weaponProps);
            _props.Add(prop);
        }
    }

    public ICollection GetAllProps()
    {
        return _props;
    }

    public UnitProp GetUnitPropByName(string name)
    {
        return _props.Find(prop => prop.Name == name);
    }

    public UnitProp GetRandomPropWithMindType(UnitMindType mindType)
    {
        List<UnitProp> props = _props.FindAll(prop => prop.MindType == mindType);
        if (props.Count == 0)
            return null;

        // The int overload of Random.Range excludes its upper bound, so each index from 0 to
        // Count−1 is equally likely.
        return props[Random.Range(0, props.Count)];
    }
}
