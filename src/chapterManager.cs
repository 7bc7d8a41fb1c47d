/*
 * Loads chapter templates from the "chapters" XML config and the saved chapter list from storage,
 * then keeps them consistent and writes them back. Init must run first: it loads templates, loads
 * saved chapters and calls MakeConsistent. MakeConsistent brings every chapter up to date, picks
 * the first chapter not Completed as active, opens a new chapter from the templates if there is
 * none, and saves. SelectActiveMission restores the previously active mission by ID across
 * chapters, with fallbacks.
 */
using System.Collections.Generic;
using System.Xml;

public class ChapterManager
{
    public class SaveableData
    {
        public List<Chapter> Chapter = new List<Chapter>();
    }

    static string FILE_NAME = "Chapters";

    SaveableData _container;
    Chapter _activeChapter = null;

    List<ChapterTemplate> _chapterTemplate = new List<ChapterTemplate>();

    public Chapter ActiveChapter
    {
        get { return _activeChapter; }
    }

    public List<Chapter> AllChapters
    {
        get { return _container.Chapter; }
    }

    public ChapterManager()
    {
    }

    public void MakeConsistent(MissionManager misManager)
    {
        foreach(Chapter chapter in _container.Chapter)
        {
            chapter.MakeConsistent(misManager, _chapterTemplate);
        }
        
        FindActiveChapter();
        
        // When every chapter is completed, a new one is opened from the first unused template; if
        // none is left, looped chapters are removed so their templates can be reopened.
        if(ActiveChapter == null)
        {
            if (!OpenChapter(misManager))
            {
                RemoveIsLoopedChapters();
                OpenChapter(misManager);
            }
            FindActiveChapter();
        }
        SaveChapters();
    }
    
    public void SelectActiveMission(MissionManager misManager, string oldActiveMissionID)
    {
        if (_container == null)
            return;

        foreach (Chapter chapter in _container.Chapter)
        {
            chapter.SelectActiveMission(misManager, oldActiveMissionID);
        }

        // Falls back to the active chapter's first mission, then to the first chapter that has any
        // mission.
        if (misManager.ActiveMission == null)
        {
            if (ActiveChapter != null && ActiveChapter.SelectFirstMissionAsActive(misManager))
                return;

            foreach (Chapter nextChapter in _container.Chapter)
            {
                if (nextChapter.SelectFirstMissionAsActive(misManager))
                    return;
            }
        }
    }
    
    public void Init(MissionManager misManager, List<MissionTemplate> missionTemplate)
    {
        LoadTemplates(missionTemplate);
        LoadChapters();
        MakeConsistent(misManager);
    }
    
    private void LoadTemplates(List<MissionTemplate> missionTemplate)
    {
        _chapterTemplate.Clear();
        
        XmlDocument loadingStageConfigFile = Utils.LoadXMLConfigFromAssetBundleAsXML("chapters");
        XmlNodeList chaptersList = loadingStageConfigFile.SelectNodes("chapters/chapter");
        
        // The position in the config becomes chapterId, which lets Chapter use its id as a list
        // index.
        int i = 0;
        foreach (XmlNode node in chaptersList)
        {
            ChapterTemplate chapter = new ChapterTemplate(missionTemplate, i, node);
            _chapterTemplate.Add(chapter);
            ++i;
        }
    }

    private void LoadChapters()
    {
        _container = StorageHelper.ReadXml<SaveableData>(FILE_NAME);

        // No save yet, so start with no chapters.
        if (_container == null)
            _container = new SaveableData();
    }
    
    private void SaveChapters()
    {
        if (_container == null)
            return;
        
        StorageManagerCached.WriteCached(FILE_NAME, _container);
    }

    private void FindActiveChapter()
    {
        _activeChapter = null;
        
        if(_container != null)
        {
            foreach(Chapter chapter in _container.Chapter)
            {
                if(chapter.status != Chapter.Status.Completed)
                {
                    _activeChapter = chapter;
                    return;
                }
            }
        }
    }

    private bool OpenChapter(MissionManager misManager)
    {
        List<bool> availableList = new List<bool>();
        for (int i = 0; i < _chapterTemplate.Count; ++i)
        {
            availableList.Add(true);
        }

        // Only completed chapters block their template; this runs only when no chapter is open, so
        // every existing chapter is completed at that point.
        foreach(Chapter chapter in _container.Chapter)
        {
            if(chapter.status == Chapter.Status.Completed)
            {
                availableList[chapter.chapterTemplateId] = false;
            }
        }

        for (int i = 0; i < _chapterTemplate.Count; ++i)
        {
            if (availableList[i])
            {
                Chapter next = new Chapter();
                next.chapterTemplateId = _chapterTemplate[i].chapterId;
                _activeChapter = next;
                // The new chapter is made consistent before it is added, and the caller recomputes
                // the active chapter afterwards.
                next.MakeConsistent(misManager, _chapterTemplate);
            
                _container.Chapter.Add(next);
                return true;
            }
        }

        return false;
    }

    private void RemoveIsLoopedChapters()
    {
        // Example: templates 0 and 1, with 1 looped and both completed; removing chapter 1 lets
        // OpenChapter reopen template 1.
        _container.Chapter.RemoveAll(node => _chapterTemplate[node.chapterTemplateId].isLooped);
    }
}
