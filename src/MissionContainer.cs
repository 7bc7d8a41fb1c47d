/*
 * Fills a scroll list with one MissionItem per available mission and marks the missions reported
 * as new. It keeps a page indicator in step, at five items per page, and scrolls to the active
 * mission. GetAvailableMissions takes all unlocked missions when that list exists. Otherwise it
 * builds the list from the active chapter in a fixed order, with optional missions capped by free
 * slots. UpdateContainer rebuilds everything, while OnShow refreshes only the NEW stamps.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Zenmetor.Localization;

public class MissionContainer : MonoBehaviour 
{
	void Awake()
	{
		_list = gameObject.GetComponent<UIScrollList>();
		_row = Utils.FindComponent<ProgressRow>(transform, "ProgressRow");
	}

	void Start()
	{
		Vector3 pos = _row.transform.localPosition;
		// Scales the indicator's x offset by the screen aspect factor once, at start-up.
		pos.x *= GUIUtils.GetAspectModifier();
		_row.transform.localPosition = pos;

		Fill();
		ScrollToMission(Singleton.MissionManager.ActiveMission);
	}

	public float GetScrollPosition()
	{
		return _list.ScrollPosition;
	}
	
	public void SetScrollPosition(float ScrollToPosition)
	{
		_list.ScrollPosition = ScrollToPosition;
	}

	/// <summary>
	/// Does nothing for a null mission or an empty list, and stops at the first matching item.
	/// Position is (k + 1) / Count, so the tenth of 20 items gives 0.5. Any of the first five items
	/// leaves the list at the top.
	/// </summary>
	public void ScrollToMission(Mission mis)
	{
		if (null == mis)
		{
			return;
		}
		if (_list.Count <= 0)
		{
			return;
		}

		for (int k = 0; k < _list.Count; ++k) 
		{
			IUIListObject element = _list.GetItem(k);
			if (null == element)
			{
				continue;
			}
			MissionItem missionItem = element.gameObject.GetComponent<MissionItem>();
			if (null == missionItem)
			{
				continue;
			}
			if (missionItem.HasMission(mis))
			{
				float scrollPosition = (float)(k + 1) / (float)(_list.Count);
				if (k < 5)
				{
					scrollPosition = 0;
				}
				SetScrollPosition(scrollPosition);
				return;
			}
		}
	}
	
	private void AddMissionToContainer(GameObject missionItemPrefab, Mission mission, bool isNew)
	{
		// The item is added to the list before Init, so Init sees a component whose Awake has
		// already cached its children.
		GameObject obj = Instantiate(missionItemPrefab) as GameObject;
		MissionItem missionItem = obj.GetComponent<MissionItem>();
		_list.AddItem(obj);
		missionItem.Init(mission, isNew);
	}
	
	public void Fill()
	{
		_list.ClearList(true);
		List<string> newMissions = MissionsScreen.GetNewMissions(); 
		GameObject missionItem = Zenmetor.AssetBundles.AssetBundles.Load("Assets/GUI/Prefabs/Missions/MissionItem.prefab") as GameObject;
		List<Mission> availableMissions =  GetAvailableMissions();
		foreach (Mission mission in availableMissions)
		{
			AddMissionToContainer(missionItem, mission, newMissions.Contains(mission.ID));
		}
		// Rounds up to whole pages of five, so 12 items give (12 + 4) / 5 = 3 pages. Five items or
		// fewer hide the indicator and return without the snap handler.
		_row.MaxValue = (_list.Count + 4) / 5;
        	if (_row.MaxValue < 2)
        	{
           		_row.gameObject.SetActiveRecursively(false);
            		return;
        	}
		// Page values count from the highest page, so MaxValue - 1 marks the first page.
		_row.CurrentValue = _row.MaxValue - 1;
		_list.AddItemSnappedDelegate(delegate(IUIListObject x) 
                                    { 
            GUIUtils.CalculateCurrentPage(x, _list, _row);
                                    } );
	}
	
	/// <summary>
	/// Order in the chapter case: choke-point missions, then required try-before-buy missions, then
	/// the other required ones, then optional missions from all chapters up to the vacancy count,
	/// then bonus missions. With no unlocked list and no chapter, the result is empty.
	/// </summary>
	public static List<Mission> GetAvailableMissions()
	{
		List<Mission> availableMissions = new List<Mission>();
		if (null != Singleton.MissionManager.AllUnlockedMission)
		{
			foreach(Mission aum in Singleton.MissionManager.AllUnlockedMission)
			{
				availableMissions.Add(aum);
			}
		}
		else if (null != Singleton.MissionManager.ActiveChapter)
		{
		    foreach (Mission acpm in Singleton.MissionManager.ActiveChapter.activeChokePntMission)
		    {
		        availableMissions.Add(acpm);
		    }

		    foreach (Mission arm in Singleton.MissionManager.ActiveChapter.activeRequiredMission)
		    {
		        if (arm.IsTryBeforeBuy)
		        {
		            availableMissions.Add(arm);
		        }
		    }
		    foreach (Mission arm in Singleton.MissionManager.ActiveChapter.activeRequiredMission)
		    {
		        if (!arm.IsTryBeforeBuy)
		        {
		            availableMissions.Add(arm);
		        }
		    }

		    int vacancySlots = Singleton.MissionManager.ActiveChapter.GetVacancySlotCount();
            foreach (Chapter c in Singleton.MissionManager.AllChapters)
            {
            	foreach (Mission aom in c.activeOptionalMission)
            	{
                	if (vacancySlots > 0)
                	{
                		availableMissions.Add(aom);
                    	vacancySlots--;
                	}
            	}
            }

            foreach (Mission abm in Singleton.MissionManager.ActiveChapter.activeBonusMission)
            {
                availableMissions.Add(abm);
            }
		}
		return availableMissions;
	}
	
	/// <summary>
	/// Follows the same sources as GetAvailableMissions but takes the first required mission
	/// whatever its try-before-buy flag, and never returns a bonus mission. With free slots it
	/// returns the first optional mission of the first chapter that has one. It returns null when
	/// nothing qualifies.
	/// </summary>
	public String FindFirstAvailableMissionId()
	{
		if (null != Singleton.MissionManager.AllUnlockedMission)
		{
			if (Singleton.MissionManager.AllUnlockedMission.Count > 0)
			{
				return Singleton.MissionManager.AllUnlockedMission[0].ID;
			}
		}
		else if (null != Singleton.MissionManager.ActiveChapter)
		{
		    if (Singleton.MissionManager.ActiveChapter.activeChokePntMission.Count > 0)
		    {
		        return Singleton.MissionManager.ActiveChapter.activeChokePntMission[0].ID;
		    }
		    if (Singleton.MissionManager.ActiveChapter.activeRequiredMission.Count > 0)
		    {
		        return Singleton.MissionManager.ActiveChapter.activeRequiredMission[0].ID;
		    }

			int vacancySlots = Singleton.MissionManager.ActiveChapter.GetVacancySlotCount();
            if (0 < vacancySlots)
            {
            	foreach (Chapter c in Singleton.MissionManager.AllChapters)
            	{
                		foreach (Mission aom in c.activeOptionalMission)
                		{
                    			return aom.ID;
                		}
            	}
            }
		}
		return null;
	}
	
	/// <summary>
	/// Only toggles the stamps on the existing items, without rebuilding the list or changing
	/// scroll.
	/// </summary>
	public void OnShow()
	{
		List<string> newMissions = MissionsScreen.GetNewMissions();
		if (_list.Count <= 0)
		{
			return;
		}
		for (int k = 0; k < _list.Count; ++k) 
		{
			IUIListObject element = _list.GetItem(k);
			if (null == element)
			{
				continue;
			}
			MissionItem missionItem = element.gameObject.GetComponent<MissionItem>();
			if (null == missionItem)
			{
				continue;
			}
			missionItem.ReinitStampNEW(newMissions.Contains(missionItem.GetMission().ID));
		}
	}
	
	public void UpdateContainer()
	{
		if (!GUIUtils.IsInGUI)
		{
			return;
		}
		if (null == Singleton.MissionManager)
		{
			return;
		}
        // The manager is brought to a consistent state before Fill reads its mission lists.
        Singleton.MissionManager.MakeConsistent();
		Fill();
	}

	private UIScrollList _list;
	private ProgressRow _row;
}
