/*
 * On construction, loads every visualCharacter node from the VisualCharacters config and
 * initialises one VisualCharacter per node, in config order; characters are then found by name.
 */
using System.Collections.Generic;
using System.Xml;
public class VisualCharacterManager
{
	private List< VisualCharacter > _visualCharacter = new List< VisualCharacter >();
	
	public VisualCharacterManager()
	{
		LoadConfig();
	}
	
	private void LoadConfig()
	{
		XmlDocument xmlDoc = Utils.LoadXMLConfigFromAssetBundleAsXML( "VisualCharacters" );
		XmlNode weaponsClipsRoot = (XmlNode)xmlDoc["visualCharacters"];
		XmlNodeList visualCharacterList = weaponsClipsRoot.SelectNodes("visualCharacter");
		foreach(XmlNode characterNode in visualCharacterList)
		{
			VisualCharacter visualCharacter = new VisualCharacter();
			visualCharacter.Init( characterNode );
			_visualCharacter.Add( visualCharacter );
		}
	}
	
	public VisualCharacter GetByName( string name )
	{
		// Linear search: with duplicate names the first one in config order wins, and no match
		// returns null.
		foreach ( VisualCharacter v in _visualCharacter )
		{
			if( v.Name == name )
			{
				return v;
			}
		}
		
		return null;
	}
}
