/*
 * Tracks one chapter's mission progress for saving. For each category (choke point, required,
 * optional, bonus) it keeps serialized MissionInfo lists of active and completed entries, whose
 * missionTemplateID indexes the matching ChapterTemplate list, plus runtime Mission lists that the
 * XML serializer skips. MakeConsistent runs a fixed pipeline: resolve the template, copy
 * completion flags from runtime missions into the infos, move completed infos to completed lists,
 * fill missing mission IDs, hand out new missions into free slots, and rebuild the runtime
 * missions. The template must be resolved first because every later step reads it. The selection
 * methods then set MissionManager.ActiveMission from the rebuilt lists.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class Chapter
{
    public enum Status
    {
        Active,
        StoryGiven,
        Completed
    }

    public class MissionInfo
    {
        public string missionID;
        public int missionTemplateID;
        public int startTime;
        public UnitFullName targetName;
        public bool isCompleted;
    }

    /// <summary>
    /// Caps the number of active bonus missions; GiveBonusMission adds only up to this many.
    /// </summary>
    private const int BONUS_VACANCY_COUNT = 1; // Number of vacancies for bonus missions.

    public int chapterTemplateId = -1;
    public Status status;
    public bool wasBonusContractGiven = false;
    
    public List<MissionInfo> completedChokePnt = new List<MissionInfo>();
    public List<MissionInfo> completedRequired = new List<MissionInfo>();
    public List<MissionInfo> completedOptional = new List<MissionInfo>();
    public List<MissionInfo> completedBonus = new List<MissionInfo>();
    
    public List<MissionInfo> activeChokePnt = new List<MissionInfo>();
    public List<MissionInfo> activeRequired = new List<MissionInfo>();
    public List<MissionInfo> activeOptional = new List<MissionInfo>();
    public List<MissionInfo> activeBonus = new List<MissionInfo>();
    
    [XmlIgnore]
    public List<Mission> activeChokePntMission = new List<Mission>();
    [XmlIgnore]
    public List<Mission> activeRequiredMission = new List<Mission>();
    [XmlIgnore]
    public List<Mission> activeOptionalMission = new List<Mission>();
    [XmlIgnore]
    public List<Mission> activeBonusMission = new List<Mission>();

    private ChapterTemplate _template = null;
    
    public Chapter()
    {
    }

    /// <summary>
    /// Reads the template's optionalMissionLimit; returns 0 until MakeConsistent has resolved a
    /// template.
    /// </summary>
    public int GetVacancySlotCount()
    {
        if (_template != null)
        {
            return _template.optionalMissionLimit;
        }
        return 0;
    }

    public ChapterTemplate Template
    {
        get { return _template; }
    }

    public void MakeConsistent(MissionManager misManager, List<ChapterTemplate> template)
    {
        ResolveTemplate(template);
        RegisterCompleted(misManager);
        RemoveCompleted();
        UpdateMissionInfo();
        FillVacancyPlace(misManager);
        FillMissionContainer(misManager);
    }

    /// <summary>
    /// Looks for oldActiveMissionID in choke point, then required, then optional missions; a match
    /// in a later list overrides an earlier one, and bonus missions are not searched.
    /// </summary>
    public void SelectActiveMission(MissionManager misManager, string oldActiveMissionID)
    {
        SelectActiveMissionImpl(misManager, oldActiveMissionID, activeChokePntMission);
        SelectActiveMissionImpl(misManager, oldActiveMissionID, activeRequiredMission);
        SelectActiveMissionImpl(misManager, oldActiveMissionID, activeOptionalMission);
    }

    /// <summary>
    /// Takes the first mission in priority order choke point, required, optional; each loop only
    /// fetches the first element. Returns false when all three lists are empty, and bonus missions
    /// are never picked.
    /// </summary>
    public bool SelectFirstMissionAsActive(MissionManager misManager)
    {
        foreach (Mission mis in activeChokePntMission)
        {
            misManager.ActiveMission = mis;
            return true;
        }

        foreach (Mission mis in activeRequiredMission)
        {
            misManager.ActiveMission = mis;
            return true;
        }

        foreach (Mission mis in activeOptionalMission)
        {
            misManager.ActiveMission = mis;
            return true;
        }

        return false;
    }

    private void ResolveTemplate(List<ChapterTemplate> template)
    {
        // chapterTemplateId is used as a list index; ChapterManager builds templates so that index
        // and chapterId match. An out-of-range id throws.
        _template = template[chapterTemplateId];
    }

    private void RegisterCompleted(MissionManager misManager)
    {
        // Flags are copied by index, which holds only when the runtime list was built from the
        // same infos in the same order; when the counts differ, for example right after loading
        // while runtime lists are still empty, nothing is copied. A completed choke point marks
        // the whole chapter Completed.
        if (activeChokePntMission.Count == activeChokePnt.Count)
        {
            for (int i = 0; i < activeChokePntMission.Count; ++i)
            {
                if (activeChokePntMission[i].IsCompleted)
                {
                    activeChokePnt[i].isCompleted = true;
                    status = Status.Completed;
                }
            }
        }
        
        RegisterCompletedImpl(activeRequiredMission, activeRequired);
        RegisterCompletedImpl(activeOptionalMission, activeOptional);
        RegisterCompletedImpl(activeBonusMission, activeBonus);
    }
    
    private void RegisterCompletedImpl(List<Mission> missionList, List<MissionInfo> infoList)
    {
        if (missionList.Count == infoList.Count)
        {
            for (int i = 0; i < missionList.Count; ++i)
            {
                if (missionList[i].IsCompleted)
                {
                    infoList[i].isCompleted = true;      
                }
            }
        }
    }

    private void RemoveCompleted()
    {
        RemoveCompleted(activeChokePnt,completedChokePnt);
        RemoveCompleted(activeRequired,completedRequired);
        RemoveCompleted(activeOptional,completedOptional);
        RemoveCompleted(activeBonus, completedBonus);
    }
    
    /// <summary>
    /// Completed infos are copied in order before being removed, so they keep their relative order
    /// in the completed list.
    /// </summary>
    private void RemoveCompleted(List<MissionInfo> active,List<MissionInfo> completed)
    {
        foreach (MissionInfo node in active)
        {
            if (node.isCompleted)
                completed.Add(node);
        }
        
        active.RemoveAll((node => { return node.isCompleted; }));
    }
    
    private void FillVacancyPlace(MissionManager misManager)
    {	
		// Try-before-buy entries are dropped from the active list on every pass and re-offered
		// below, so whether they are shown is re-evaluated each time.
		activeRequired.RemoveAll(item => item.missionTemplateID >= 0 && item.missionTemplateID < _template.allRegularMissionTemplate.Count && _template.allRegularMissionTemplate[item.missionTemplateID].missionType == MissionType.TryBeforeBuy);

        // remainVacancyCount is the free room in the mission container shared by required and
        // optional missions; requiredVacancyCount is the free room under the optional limit.
        int acceptedMissionCount = activeRequired.Count + activeOptional.Count;
        int remainVacancyCount = _template.missionContainerSize - acceptedMissionCount;
        int requiredVacancyCount = _template.optionalMissionLimit - activeOptional.Count;

        // Availability mask over regular template indices: anything completed, or already active
        // as required or optional, is excluded.
        var isAvailableMission = new List<bool>();
        for (int i = 0; i < _template.allRegularMissionTemplate.Count; ++i)
        {
            isAvailableMission.Add(true);
        }

        EliminateMissionInfo(isAvailableMission, completedRequired);
        EliminateMissionInfo(isAvailableMission, completedOptional);
        EliminateMissionInfo(isAvailableMission, activeRequired);
        EliminateMissionInfo(isAvailableMission, activeOptional);

        // Counts current required missions plus available templates that the try-before-buy logic
        // reports as required; it only decides whether the choke point is given.
        int requiredMissionCount = activeRequired.Count;
        for (int i = 0; i < _template.allRegularMissionTemplate.Count; ++i)
        {
            if (isAvailableMission[i] && misManager.TryBeforeBuy.IsRequired(_template.allRegularMissionTemplate[i]))
            {
                ++requiredMissionCount;
            }
        }

        // Example: container size 3, optional limit 2, nothing active, and templates A (required),
        // B and C. A goes to required, and B and C go to optional, leaving 0 vacancies.
        // Try-before-buy templates go to required when shown and take no vacancy.
        for (int i = 0; i < _template.allRegularMissionTemplate.Count; ++i)
        {
            if (isAvailableMission[i] == false)
                continue;
			
            bool isTryBeforeBuy = _template.allRegularMissionTemplate[i].missionType == MissionType.TryBeforeBuy;
            if (isTryBeforeBuy)
            {
                if (misManager.TryBeforeBuy.NeedToShowMission(misManager, _template.allRegularMissionTemplate[i]))
                {
                    AddMissionInfo(misManager, i, _template.allRegularMissionTemplate[i], activeRequired, 0); 
                }
                continue;	
            }
            
            if(remainVacancyCount <= 0)
                continue;

            bool isRequiredMission = _template.allRegularMissionTemplate[i].isRequired;
            bool isFreeRequiredSlotPresent = 0 < requiredVacancyCount;
            if (isRequiredMission)
            {
                AddMissionInfo(misManager, i, _template.allRegularMissionTemplate[i], activeRequired, 0);
                remainVacancyCount--; 
            }
            else if (isFreeRequiredSlotPresent)
            {
                AddMissionInfo(misManager, i, _template.allRegularMissionTemplate[i], activeOptional, 0);
                remainVacancyCount--;
                requiredVacancyCount--;
            }
        }
        
        // The choke point mission is offered only when no required mission is active or pending;
        // the status change in GiveChokePointMission limits it to once per chapter.
        if(requiredMissionCount == 0 && activeRequired.Count == 0)
            GiveChokePointMission(misManager);

        GiveBonusMission(misManager);
    }
    
    /// <summary>
    /// id is the index into the template list that the container belongs to, stored as
    /// missionTemplateID; targetName stays null when no manager is given.
    /// </summary>
    private void AddMissionInfo(MissionManager misManager, int id, MissionTemplate template, List<MissionInfo> containter, int startTime)
    {	
        MissionInfo info = new MissionInfo();
        info.missionID = template.id;
		info.missionTemplateID = id;
		
		if (null != misManager)
		{
			info.targetName = misManager.GetRandomBossName(template);
		}
		
        info.isCompleted = false;
        info.startTime = startTime;
        containter.Add(info);
    }
    
    private void GiveChokePointMission(MissionManager misManager)
    {
        if (status != Status.Active)
            return;
        // Uses the first choke point template; moving from Active to StoryGiven blocks a second
        // one.
        AddMissionInfo(misManager, 0, _template.chokePointMissionTemplate[0], activeChokePnt, 0);
        status = Status.StoryGiven;
    }

    private void GiveBonusMission(MissionManager misManager)
    {
        if (_template.bonusMissionTemplate.Count <= 0)
            return;
        
        // With one slot and one active bonus, nothing is added.
        int remainBonusMissionVacancyCount = BONUS_VACANCY_COUNT - activeBonus.Count;
        if (remainBonusMissionVacancyCount <= 0)
            return;
        
        var isAvailableMissionContainer = new List<bool>();
        for (int i = 0; i < _template.bonusMissionTemplate.Count; ++i)
        {
            isAvailableMissionContainer.Add(true);
        }
        EliminateMissionInfo(isAvailableMissionContainer, completedBonus);
        EliminateMissionInfo(isAvailableMissionContainer, activeBonus);

        // When every bonus template is completed or active, the completed list is cleared so
        // finished bonuses can be handed out again; only currently active ones stay excluded.
        bool needToCleanCompletedList = true;
        for (int i = 0; i < _template.bonusMissionTemplate.Count; ++i)
        {
            if (isAvailableMissionContainer[i])
            {
                needToCleanCompletedList = false;
                break;
            }
        }

        if (needToCleanCompletedList)
        {
            completedBonus.Clear();
            for (int i = 0; i < _template.bonusMissionTemplate.Count; ++i)
            {
                isAvailableMissionContainer[i] = true;
            }

            EliminateMissionInfo(isAvailableMissionContainer, activeBonus);
        }

        for (int i = 0; i < _template.bonusMissionTemplate.Count; ++i)
        {
            if (remainBonusMissionVacancyCount <= 0)
                break;

            if (isAvailableMissionContainer[i] == false)
                continue;
            // The first bonus contract ever given starts at time 0; later ones start at the
            // current Unix time.
            int startTime =  Utils.UnixTime();
            if (!wasBonusContractGiven)
            {
                startTime = 0;
                wasBonusContractGiven = true;
            }
            AddMissionInfo(misManager, i, _template.bonusMissionTemplate[i], activeBonus, startTime );

            --remainBonusMissionVacancyCount;
        }
    }
        
    /// <summary>
    /// Out-of-range template IDs are ignored, so they mark nothing.
    /// </summary>
    private static void EliminateMissionInfo(List<bool> availableList, List<MissionInfo> infoList)
    {
        foreach(MissionInfo info in infoList)
        {
            if (info.missionTemplateID >= 0 && info.missionTemplateID < availableList.Count)
            {
                availableList[info.missionTemplateID] = false;
            }
        }
    }
    
    private void FillMissionContainer(MissionManager misManager)
    {
        FillMissionContainerImpl(misManager, _template.chokePointMissionTemplate, activeChokePnt, activeChokePntMission);
        FillMissionContainerImpl(misManager, _template.allRegularMissionTemplate, activeRequired, activeRequiredMission);
        FillMissionContainerImpl(misManager, _template.allRegularMissionTemplate, activeOptional, activeOptionalMission);
        FillMissionContainerImpl(misManager, _template.bonusMissionTemplate, activeBonus, activeBonusMission);
    }
    
    /// <summary>
    /// Rebuilds the missions from scratch on each call. Infos whose template index is past the end
    /// are skipped with a warning, which leaves the runtime list shorter and stops
    /// RegisterCompleted from syncing that category.
    /// </summary>
    private void FillMissionContainerImpl(MissionManager misManager, List<MissionTemplate> templateList, List<MissionInfo> infoList, List<Mission> missionList)
    {
        missionList.Clear();
        foreach (MissionInfo info in infoList)
        {
            if (templateList.Count <= info.missionTemplateID)
            {
                DebugTrace.PrintWarrning("Failed to load mission #" + info.missionTemplateID + " " + info.missionID + ". Expected max mission # " + templateList.Count + ".");
                continue;
            }

            MissionTemplate template = templateList[info.missionTemplateID];
            Mission mission = new Mission();

            // Missions with no stored target get an empty name.
            string kickedName = string.Empty;
            if(info.targetName != null)
                kickedName = info.targetName.FullName;
		
            mission.InitByTemplate(misManager, template, kickedName, info.startTime);
            missionList.Add(mission);
        }
    }

    private void SelectActiveMissionImpl(MissionManager misManager, string oldActiveMissionID, List<Mission> missionList)
    {
        foreach (Mission mission in missionList)
        {
            if (mission.ID.Equals(oldActiveMissionID))
            {
                misManager.ActiveMission = mission;
                return;
            }
        }
    }

    /// <summary>
    /// Only missions among this chapter's regular templates count; the ID is then looked for in the
    /// completed required and optional infos.
    /// </summary>
    public bool WasRegularMissionCompleted(string missionID)
    {
        if (_template.allRegularMissionTemplate.Find(t => t.id == missionID) == null)
            return false;
        
        return   completedRequired.Find(info => info.missionID == missionID) != null
            || completedOptional.Find(info => info.missionID == missionID) != null;
    }

    private void UpdateMissionInfo()
    {
        UpdateMissionInfo(_template.chokePointMissionTemplate, activeChokePnt);
        UpdateMissionInfo(_template.allRegularMissionTemplate, activeRequired);
        UpdateMissionInfo(_template.allRegularMissionTemplate, activeOptional);
        UpdateMissionInfo(_template.bonusMissionTemplate, activeBonus);
        
        UpdateMissionInfo(_template.chokePointMissionTemplate, completedChokePnt);
        UpdateMissionInfo(_template.allRegularMissionTemplate, completedRequired);
        UpdateMissionInfo(_template.allRegularMissionTemplate, completedOptional);
        UpdateMissionInfo(_template.bonusMissionTemplate, completedBonus);
    }

    /// <summary>
    /// Fills missionID from the template only when it is missing and the index is valid; an
    /// existing ID is left as it is.
    /// </summary>
    private void UpdateMissionInfo(List<MissionTemplate> templateList, List<MissionInfo> infoList)
    {
        foreach (MissionInfo info in infoList)
        {
            if (info.missionID != null || info.missionTemplateID < 0 || info.missionTemplateID >= templateList.Count)
                continue;
            
            MissionTemplate template = templateList[info.missionTemplateID];
            if (template != null)
                info.missionID = template.id;
        }
    }
}
