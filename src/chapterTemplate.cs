/*
 * Describes one chapter parsed from its XML node: slot sizes and a looping flag, plus the shared
 * mission templates split by this chapter's id into regular, choke point and bonus lists.
 */
using System;
using System.Collections.Generic;
using System.Xml; 

public class ChapterTemplate 
{
    public readonly List<MissionTemplate> allRegularMissionTemplate = new List<MissionTemplate>();
    public readonly List<MissionTemplate> chokePointMissionTemplate = new List<MissionTemplate>();
    public readonly List<MissionTemplate> bonusMissionTemplate = new List<MissionTemplate>();
    public readonly int missionContainerSize;
    public readonly int optionalMissionLimit;
    public readonly int chapterId = -1;
    public readonly bool isLooped = false;
    
    public ChapterTemplate(List<MissionTemplate> missionTemplate, int chapterID, XmlNode node)
    {
        chapterId = chapterID;
        
        // A missing attribute or an unparsable value throws here.
        missionContainerSize = Int32.Parse(node.Attributes["missionContainerSize"].Value);
        optionalMissionLimit = Int32.Parse(node.Attributes["optionalMissionLimit"].Value);
        isLooped = bool.Parse(node.Attributes["isLooped"].Value);

        // Regular means anything except choke point and bonus, so this chapter's try-before-buy
        // missions are included.
        allRegularMissionTemplate = missionTemplate.FindAll(item => item.chapterID == chapterId && IsRegularMission(item.missionType));
        chokePointMissionTemplate = missionTemplate.FindAll(item => item.chapterID == chapterId && item.missionType == MissionType.ChokePoint);
        bonusMissionTemplate = missionTemplate.FindAll(item => item.chapterID == chapterId && item.missionType == MissionType.Bonus);

        if (chapterID > 0)
        {
            // Try-before-buy missions without a chapter are added to every chapter after the first one.
           LangUtils.AddArray(allRegularMissionTemplate, missionTemplate.FindAll(item => item.chapterID == -1 && item.missionType == MissionType.TryBeforeBuy).ToArray());
        }
    }
    
    private bool IsRegularMission(MissionType type)
    {
        return type != MissionType.ChokePoint &&
                type != MissionType.Bonus;
    }
}
