/*
 * Builds the full template list from two XML sources: bundled mission templates and dynamic
 * try-before-buy content. It keeps the chapterless regular templates as the story subset, and it
 * creates a Mission per template on request.
 */
using System.Xml;
using System.Collections.Generic;

/**
	Loads mission templates from XML.
*/
public class MissionTemplateManager
{
	private const string AI_NAME = "[AI NAME]";

	private List<MissionTemplate> _template = new List<MissionTemplate>();
	private List<MissionTemplate> _story = new List<MissionTemplate>();
	
	public List<MissionTemplate> Template
	{
		get
		{
			return _template;
		}
	}

	public List<MissionTemplate> Story
	{
		get { return _story; }
	}

	//load templates from XML
	public void Init(TryBeforeBuyManager tryBeforeBuyManager)
	{
		// Clearing prevents duplicates when Init runs again.
		_template.Clear();
		_story.Clear();
		
		XmlDocument document = Utils.LoadXMLConfigFromAssetBundleAsXML("missionTemplates");
		XmlNodeList nodes = document.SelectNodes("missionTemplates/missionTemplate");
		foreach (XmlNode node in nodes)
		{
			MissionTemplate mt = new MissionTemplate(node, false);
			_template.Add(mt);
		}

		foreach (MissionTemplate missionTemplate in _template)
		{
			// Try-before-buy templates are appended after this filter, so they never enter the
			// story list.
			if (missionTemplate.chapterID == -1 && missionTemplate.missionType != MissionType.TryBeforeBuy)
			{
				_story.Add(missionTemplate);
			}
		}

		//try before buy
		document = Utils.LoadDynamicContentXmlDocument("TryBeforeBuy");
		nodes = document.SelectNodes("data/missionTemplate");
		foreach (XmlNode node in nodes)
		{
			MissionTemplate mt = new MissionTemplate(node, true);
			// Each try-before-buy template is registered with the manager and also added to the
			// full list.
			tryBeforeBuyManager.AddInfo(mt);
			_template.Add(mt);
		}
	}

	public void UnlockAll(List<Mission> container, LocationInfo[] locationInfo)
	{
		// Refills the caller's list and uses the MissionManager reached through Singleton, not a
		// passed-in instance.
		container.Clear();
		foreach (MissionTemplate template in _template)
		{
			Mission mission = new Mission();
			mission.InitByTemplate(Singleton.MissionManager, template, string.Empty, 0);
			container.Add(mission);
		}
	}
}
