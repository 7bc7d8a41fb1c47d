/*
 * Shows the call dialog for the active mission. Start instantiates the dialog prefab and reads the
 * mission's XML config for the voice clip list and the other party's name, image and initial UV
 * rectangle. It hands these to AnimatedSkype.InitAndStart. IsComplete turns true once the dialog's
 * finish callback has run, and SetData ignores its arguments.
 */
using System.Globalization;
using System.Xml;
using UnityEngine;

public class SkypeDialogExample : SkypeScene
{
	private GameObject SkypeDialog;
	private bool _skypeComplete = false;
	
	// Use this for initialization
	void Start() 
	{
		SkypeDialog = Utils.LoadAndInstantiateFromAssetBundles("Assets/SkypeDialog/Prefabs/SkypeDialod.prefab");

		XmlDocument xmlDoc = Utils.LoadXMLConfigFromAssetBundleAsXML(Singleton.MissionManager.ActiveMission.Skype);
		
		XmlNodeList xmlSkypeFiles = xmlDoc.SelectNodes("intro/sequence/item");

		// One clip path per intro/sequence/item node, taken from its sound attribute, in document
		// order.
		string[] voicefiles = new string[xmlSkypeFiles.Count];
		int iSkypeSounds = 0;
		foreach(XmlNode xmlNodeItem in xmlSkypeFiles)
		{			
			voicefiles[iSkypeSounds] = XmlHelper.GetStringAttribute(xmlNodeItem, "sound");
			iSkypeSounds++;
		}

		AnimatedSkype.EnemyParameters eneparams = new AnimatedSkype.EnemyParameters();

		eneparams.Name = XmlHelper.GetStringAttribute(xmlDoc.SelectNodes("intro/sequence/EnemyName")[0], "value");
		eneparams.PictureName = XmlHelper.GetStringAttribute(xmlDoc.SelectNodes("intro/sequence/EnemyPhotoName")[0], "value");
		// Each field reads the first matching node. Invariant culture makes a value such as 0.25
		// parse with a dot separator whatever the device locale.
		eneparams.Inituvw_left = float.Parse(XmlHelper.GetStringAttribute(xmlDoc.SelectNodes("intro/sequence/InitUVW_Left")[0], "value"), CultureInfo.InvariantCulture);
		eneparams.Inituvw_top = float.Parse(XmlHelper.GetStringAttribute(xmlDoc.SelectNodes("intro/sequence/InitUVW_Top")[0], "value"), CultureInfo.InvariantCulture);
		eneparams.Inituvw_width = float.Parse(XmlHelper.GetStringAttribute(xmlDoc.SelectNodes("intro/sequence/InitUVW_Width")[0], "value"), CultureInfo.InvariantCulture);
		eneparams.Inituvw_height = float.Parse(XmlHelper.GetStringAttribute(xmlDoc.SelectNodes("intro/sequence/InitUVW_Height")[0], "value"), CultureInfo.InvariantCulture);
		
		AnimatedSkype _animskype = SkypeDialog.GetComponent<AnimatedSkype>();
		_animskype.InitAndStart(voicefiles, 
						"Jack Griffin",
						eneparams, 
						OnSkypeFinished);
	}

	void OnSkypeFinished()
	{
		_skypeComplete = true;
	}
	
	public override void SetData(SkypeData data, bool canAbort)
	{
	}
	
	public override bool IsComplete()
	{
		return _skypeComplete;
	}
}
