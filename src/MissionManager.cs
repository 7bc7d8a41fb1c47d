/*
 * A Unity component that loads mission data at startup and tracks which mission is active. Awake
 * reads location entries from XML, builds the regular, endless and try-before-buy templates, and
 * turns every story template into a Mission. It then reconciles chapter and endless state and
 * picks an active mission. SelectActiveMission looks in the unlocked list first (only when
 * UnlockAll has filled it), then in the story missions, and finally hands the choice to the
 * chapter manager. If nothing is chosen, the previous mission is kept and the no-more-missions
 * flag is raised.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;


/**
 * MissionManager manage all missions.
*/

public class MissionManager : MonoBehaviour
{
	private const string STORAGE_ID = "StoryMissions";
	/// <summary>
	/// Null means chapter mode. UnlockAll fills it with one mission per template and
	/// BackToChapterSystem sets it back to null.
	/// </summary>
	private List<Mission> _allUnlockedMission = null;
	public LocationInfo[] LocationsInfo { get; private set; }
	private Mission _activeMission = null;
	/// <summary>
	/// The ActiveMission setter updates this only for non-null values, so it still holds the last
	/// real mission ID after ActiveMission is cleared.
	/// </summary>
	private string _activeMissionID = null;
	/// <summary>
	/// Set by SelectActiveMission when neither the lists nor the chapter manager yield a mission.
	/// </summary>
	private bool _noMoreMissions = false;

	private MissionTemplateManager _templateManager = new MissionTemplateManager();
	private EndLessMissionTemplateManager _endLessTemplateManager = new EndLessMissionTemplateManager();
	private ChapterManager _chapterManager = new ChapterManager();
	private TryBeforeBuyManager _tryBeforeBuy = new TryBeforeBuyManager();


	public List<Mission> AllUnlockedMission
	{
		get { return _allUnlockedMission; }
	}
	
	private List<Mission> _storyMission = new List<Mission>();
	
	public List<Mission> Story
	{
		get { return _storyMission; }
	}

	public string LastCompletedMissionId { get; set; }
	public ObjectiveResult LastMissionObjectiveResult { get; set; }
	public EndLessMissionType LastMissionEndlessType { get; set; }

	private LoadingScreenPathManager _loadingScreenPathManager = new LoadingScreenPathManager();
	private RecommendedWeaponManager _recommendedWeaponManager = new RecommendedWeaponManager();
	private UnitName _unitNames = new UnitName();

	public RecommendedWeaponManager RecommendedWeaponManager
	{
		get { return _recommendedWeaponManager; }
	}

	public TryBeforeBuyManager TryBeforeBuy
	{
		get { return _tryBeforeBuy; }
	}

	public UnitName UnitNames
	{
		get { return _unitNames; }
	}

	public EndLessMissionTemplateManager EndLessManager
	{
		get { return _endLessTemplateManager; }
		set { _endLessTemplateManager = value; }
	}

	public Mission ActiveMission
	{
		get
		{
			return _activeMission;
		}
		set
		{
			_activeMission = value;
			if (_activeMission != null)
			{
				_activeMissionID = _activeMission.ID;
			}
		}
	}

	public bool IsNoMoreMissions()
	{
		return _noMoreMissions;
	}

	// Use this for initialization
	public void Awake()
	{
		// The order matters. Templates must exist before CreateStoryMissions reads the story list,
		// and MakeConsistent must come after it because SelectActiveMission searches the story
		// missions.
		LoadLocationInfo();
		InitRegularTemplates();
		InitEndlessTemplates();
		CreateStoryMissions();
		MakeConsistent();
		_recommendedWeaponManager.Init();
	}

	private void InitEndlessTemplates()
	{
		_endLessTemplateManager.Init();
	}

	public void InitRegularTemplates()
	{
		_tryBeforeBuy.Init();
		// The try-before-buy manager is initialised first because template loading calls AddInfo
		// on it for each try-before-buy entry.
		_templateManager.Init(_tryBeforeBuy);
		_loadingScreenPathManager.Init(_templateManager.Template);
		_chapterManager.Init(this, _templateManager.Template);
	}

	public Chapter ActiveChapter
	{
		get
		{
			return _chapterManager.ActiveChapter;
		}
	}

	public List<Chapter> AllChapters
	{
		get
		{
			return _chapterManager.AllChapters;
		}
	}

	public void MakeConsistent()
	{
		// SelectActiveMission clears ActiveMission before searching, so the previous ID is
		// captured here to find the same mission again.
		string oldActiveMission = _activeMissionID;
		_chapterManager.MakeConsistent(this);
		_endLessTemplateManager.MakeConsistent();
		SelectActiveMission(oldActiveMission);
		ScrollToActiveMission();

		// Writes out the storage changes made during reconciliation.
		StorageManagerCached.Flush();
	}

	public Mission GetTutorialMission(int tutorialMissionID)
	{
		// For example, 3 gives "tutorial_3". Only story templates, those with chapterID -1, are
		// searched.
		string strId = string.Format("tutorial_{0}", tutorialMissionID);
		MissionTemplate template = _templateManager.Story.Find(templ => templ.id == strId);
		Mission res = new Mission();
		res.InitByTemplate(this, template, string.Empty, 0);
		return res;
	}

	public LocationInfo GetLocationInfo(string locationID)
	{
		// A linear search that returns the first location whose Id matches, or null if none does.
		foreach (LocationInfo info in LocationsInfo)
		{
			if (info.Id == locationID)
			{
				return info;
			}
		}

		return null;
	}

	public LocationInfo GetActiveMissionLocationInfo()
	{
		return GetLocationInfo(_activeMission.LocationNameId);
	}

	public UnitFullName GetRandomBossName(MissionTemplate template)
	{
		// A name from the template wins, but only when both parts were parsed.
		if (!string.IsNullOrEmpty(template.targetNameFirst) && !string.IsNullOrEmpty(template.targetNameLast))
		{
			return new UnitFullName(template.targetNameFirst, template.targetNameLast);
		}

		// Uses the first location matching the template's scene that has a non-empty name set. If
		// no location qualifies, a fixed placeholder name is returned.
		foreach (LocationInfo info in LocationsInfo)
		{
			if (info.Id == template.sceneID && info.UnitNameSet != null && info.UnitNameSet.Length > 0)
			{
				return _unitNames.GetRandomFullName(info.UnitNameSet);
			}
		}

		return new UnitFullName("John", "Doe");
	}

	private void LoadLocationInfo()
	{
		XmlDocument document = Utils.LoadXMLConfigFromAssetBundleAsXML("Locations");
		XmlNodeList nodes = document.SelectNodes("locations/location");

		// The array keeps the order of the XML elements.
		LocationsInfo = new LocationInfo[nodes.Count];
		for (int i = 0; i < nodes.Count; i++)
		{
			LocationsInfo[i] = new LocationInfo(nodes[i]);
		}

		_unitNames.Init();
	}

	
	private void CreateStoryMissions()
	{
		// One Mission per story template, in template order.
		foreach(MissionTemplate template in _templateManager.Story)
		{
			Mission mission = new Mission();
			mission.InitByTemplate(this, template, string.Empty, 0);
			_storyMission.Add(mission);
		}
	}
	
	public void LoadActiveMission()
	{
		// Needs an active mission whose location ID exists in LocationsInfo.
		LocationInfo locationInfo = GetActiveMissionLocationInfo();
		Loading.Load(locationInfo.Scene);
	}

	public void UnlockAll()
	{
		// Builds a fresh list from every template, try-before-buy entries included, then refreshes
		// the mission screen if one is open.
		_allUnlockedMission = new List<Mission>();
		_templateManager.UnlockAll(_allUnlockedMission, LocationsInfo);
		MissionsScreen ms = ScreensManager.Instance.FindScreen<MissionsScreen>();
		if (null != ms)
		{
			ms.ShowMissionDescription();
			ms.UpdateActiveMissionInfo();
		}
	}

	public void BackToChapterSystem()
	{
		// Returns to chapter mode, so SelectActiveMission skips the unlocked list afterwards.
		_allUnlockedMission.Clear();
		_allUnlockedMission = null;
	}

	public void SelectActiveMission(string oldActiveMissionID)
	{
		// Kept so it can be restored if no mission is found.
		Mission oldActiveMission = ActiveMission;
		ActiveMission = null;
		if (_allUnlockedMission != null)
		{
			foreach (Mission mission in _allUnlockedMission)
			{
				// The first ID match wins. A hit here or in the story loop returns early and
				// leaves _noMoreMissions unchanged.
				if (mission.ID.Equals(oldActiveMissionID))
				{
					ActiveMission = mission;
					return;
				}
			}
		}

		foreach (Mission mission in _storyMission)
		{
			if (mission.ID.Equals(oldActiveMissionID))
			{
				ActiveMission = mission;
				return;
			}
		}

		// Reached only when neither list matched. A null ActiveMission after this call means no
		// mission is left.
		_chapterManager.SelectActiveMission(this, oldActiveMissionID);
		
		_noMoreMissions = false;
		if (ActiveMission == null)
		{
			_noMoreMissions = true;
			// Restores the previous mission so ActiveMission does not stay null.
			ActiveMission = oldActiveMission;
		}

	}	
	
	private void ScrollToActiveMission()
	{
		// With no container in the scene, nothing scrolls.
		MissionContainer container = FindObjectOfType(typeof(MissionContainer)) as MissionContainer;
		if (null == container)
		{
			return;
		}
		container.ScrollToMission(ActiveMission);
	}

	public string GetCurrentLoadingScreenPath()
	{
		return _loadingScreenPathManager.GetCurrentPath();
	}

	public string GetCurrentLoadingScreenHint()
	{
		return _loadingScreenPathManager.GetRandomHint();
	}

	public void OnMissionStarted()
	{
		// Paired with OnMissionEnded, which restores the weapons swapped here.
		_tryBeforeBuy.SetWeapons();
	}

	public void OnMissionEnded()
	{
		_tryBeforeBuy.RestoreWeapons();
	}
}
