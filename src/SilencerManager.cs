/*
 * Loads silencer nodes from the Silencers config in Awake, keyed by id; CreateSilencer builds a
 * new Silencer from the stored node on each call.
 */
using System.Xml;
using UnityEngine;
using System.Collections.Generic;

public class SilencerManager : MonoBehaviour
{
	private Dictionary<int, XmlNode> _silencersDesc = new Dictionary<int, XmlNode>();
	
	private void Awake()
	{
		XmlDocument xmlDoc = Utils.LoadXMLConfigFromAssetBundleAsXML( "Silencers" );
		XmlNode nodeData = (XmlNode)xmlDoc["silencers"];
		XmlNodeList silencersXMLList = nodeData.SelectNodes("silencer");
		foreach(XmlNode node in silencersXMLList)
		{
			int id = XmlHelper.GetIntAttribute(node, "id");
			_silencersDesc.Add(id, node);
		}
	}
	
	public Silencer CreateSilencer(int id)
	{
		// An id that was not loaded in Awake makes the indexer throw KeyNotFoundException.
		XmlNode silencerDescription = _silencersDesc[id];
		if(silencerDescription == null) 
		{
			return null;
		}
		return new Silencer(silencerDescription);
	}
}
