/*
 * Loads every magazine definition from the Magazines config in Awake, keyed by its id attribute,
 * and keeps the largest capacity seen; GetMagazine looks one up.
 */
using System.Xml;
using UnityEngine;
using System.Collections.Generic;

public class MagazineManager : MonoBehaviour
{
	private Dictionary<int, Magazine> _magazines = new Dictionary<int, Magazine>();
	
	public float MaxCapacity { get; private set; }
	
	private void Awake()
	{
		MaxCapacity = 0f;
		XmlDocument xmlDoc = Utils.LoadXMLConfigFromAssetBundleAsXML( "Magazines" );
		XmlNode nodeData = (XmlNode)xmlDoc["magazines"];
		XmlNodeList magazineNodeList = nodeData.SelectNodes("magazine");
		foreach(XmlNode magNode in magazineNodeList)
		{
			int id = XmlHelper.GetIntAttribute(magNode, "id");
			Magazine mag = new Magazine(magNode);
			// A duplicate id makes Add throw.
			_magazines.Add(id, mag);
			//Calculate max capacity
			if(mag.Capacity > MaxCapacity)
			{
				MaxCapacity = mag.Capacity;
			}
		}
	}
	
	public Magazine GetMagazine(int id)
	{
		// An unknown id returns null rather than throwing.
		if(!_magazines.ContainsKey(id)) return null;
		return _magazines[id];
	}
}
