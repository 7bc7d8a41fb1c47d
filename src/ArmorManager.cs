/*
 * Loads armor definitions from the "Armor" XML config when the component wakes and keeps them in a
 * dictionary keyed by Id, so GetArmorById returns null for an unknown id.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class ArmorManager : MonoBehaviour
{
	private Dictionary<string, Armor> _armor = new Dictionary<string, Armor>();

	private void ParseConfig()
	{
		XmlDocument xml = Utils.LoadXMLConfigFromAssetBundleAsXML("Armor");
		
		XmlNode armor = xml["armors"];

		var nodeList = armor.SelectNodes("armor");
		
		foreach (XmlNode node in nodeList)
		{
			Armor a = new Armor(node);
			// Dictionary.Add throws on a repeated key, so two armor nodes sharing an Id stop
			// parsing at the second one.
			_armor.Add(a.Id, a);
		}		
	}
	
	public void Awake()
	{
		ParseConfig();
	}
	
	public Armor GetArmorById(string id)
	{
		if (_armor.ContainsKey(id))
		{
			return _armor[id];
		}
		
		return null;
	}
}
