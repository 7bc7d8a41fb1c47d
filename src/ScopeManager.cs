/*
 * Loads scope definitions from the Scopes config in Awake. Each raw XML node is kept by id so
 * CreateScope can build a new Scope on every call. MaxAccuracy and MaxRangeModifier are derived
 * over all scopes.
 */
using System.Xml;
using UnityEngine;
using System.Collections.Generic;

public class ScopeManager : MonoBehaviour
{
	private Dictionary<int, XmlNode> _scopesDesc = new Dictionary<int, XmlNode>();
	
	public int MaxAccuracy { get; private set; }
	public float MaxRangeModifier { get; private set; }
	
	private void Awake()
	{
		MaxAccuracy = 0;
		int maxRange = 0;
		XmlDocument xmlDoc = Utils.LoadXMLConfigFromAssetBundleAsXML( "Scopes" );
		XmlNode nodeData = (XmlNode)xmlDoc["scopes"];
		XmlNodeList scopesXMLList = nodeData.SelectNodes("scope");
		foreach(XmlNode node in scopesXMLList)
		{
			int id = XmlHelper.GetIntAttribute(node, "id");
			_scopesDesc.Add(id, node);
			Scope scope = new Scope(node);
			int accuracy = int.Parse( scope.AccuracyParam );
			if( accuracy > MaxAccuracy )
			{
				MaxAccuracy = accuracy;
			}
			int range = int.Parse( scope.RangeParam );
			if( range > maxRange )
			{
				maxRange = range;
			}
			// Recomputed from the running maximum on every pass; a max range of 25 gives 1.25.
			// With no scopes it keeps its default of 0.
			MaxRangeModifier = 1f + maxRange/100.0f;
		}
	}
	
	public Scope CreateScope(int id)
	{
		// An id that was not loaded in Awake makes the indexer throw KeyNotFoundException.
		XmlNode scopeDescription = _scopesDesc[id];
		if(scopeDescription == null) 
		{
			return null;
		}
		return new Scope(scopeDescription);
	}
}
