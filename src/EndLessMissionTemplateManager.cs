/*
 * Tracks the player's place in three endless tracks (Ground, Sniper, Combined) plus a Special
 * stage, builds the Mission for each track's current stage and hands out stage and weapon rewards.
 * Init loads stage templates from XML, splits them by type, restores the saved progress record,
 * clamps it and creates the missions. MakeConsistent later advances each track whose mission was
 * completed, then repeats the clamp and the rebuild. A track's progress is the index of its next
 * template. A separate per-type best-progress store decides whether a stage item is given.
 */
using System.Xml;
using System;
using System.Collections.Generic;

public class EndLessMissionTemplateManager
{
    /// <summary>
    /// Serialized to storage under FILE_NAME. The progress fields are template indices per track,
    /// the Completed flags mark that the last stage was reached, and the PartRecieved flags make
    /// each part dialog show once.
    /// </summary>
    public class SaveableData
    {
        public int groundProgress = 0;
        public int sniperProgress = 0;
        public int combinedProgress = 0;
        public bool wereModesUnlocked = false;

        public bool wasGroundCompleted = false;
        public bool wasSniperCompleted = false;
        public bool wasCombinedCompleted = false;

        public bool wasGroundPartRecieved = false;
        public bool wasSniperPartRecieved = false;
        public bool wasCombinedPartRecieved = false;
    }

    /// <summary>
    /// All templates in XML order. CreateTypeList filters them into the three per-type lists and
    /// keeps that relative order, so a track's stage N is its N-th template of that type.
    /// </summary>
    private List<EndLessMissionTemplate> _template = new List<EndLessMissionTemplate>();
    private List<EndLessMissionTemplate> _groundTemplate;
    private List<EndLessMissionTemplate> _sniperTemplate;
    private List<EndLessMissionTemplate> _combinedTemplate;

    private Mission _groundMission;
    private Mission _sniperMission;
    private Mission _combinedMission;
    private Mission _specialMission;
    private static string FILE_NAME = "EndLess";

    public int EndlessSpecialScore;
    public EndlessSpecial.SpecialEvent SpecialEvent;
    public System.Collections.Generic.List<EndlessSpecial.Reward> ObtainedRewards;
    
    /// <summary>
    /// Filled only by Save, with what the storage read returned just before the new record was
    /// written. GetProgress(type, true) therefore reports the value from before the latest save.
    /// </summary>
    private SaveableData _oldData; 
    private SaveableData _data;

    public void Init()
    {
        XmlDocument xmlConfig = Utils.LoadXMLConfigFromAssetBundleAsXML("endLessMissionTemplates");
        XmlNodeList templates = xmlConfig.SelectNodes("endlessMissionTemplates/endlessMissionTemplate");
        foreach (XmlNode node in templates)
        {
            EndLessMissionTemplate tempalte = new EndLessMissionTemplate(node);
            _template.Add(tempalte);
        }

        // Order matters: Load must create _data before CorrectProgress touches it, and the type
        // lists must exist before CorrectProgress and CreateMissions index them.
        CreateTypeList();

        Load();

        CorrectProgress();

        CreateMissions();
    }

    public void MakeConsistent()
    {
        // Advances progress for finished missions, then wraps and flags it, then builds missions
        // at the new indices. FindCompletedMission does not save; the Save inside CorrectProgress
        // persists the increment.
        FindCompletedMission();
        CorrectProgress();
        CreateMissions();
    }

    public int GroundStagesNum
    {
        get { return _groundTemplate.Count; }
    }

    public int SniperStagesNum
    {
        get { return _sniperTemplate.Count; }
    }

    public int CombinedStagesNum
    {
        get { return _combinedTemplate.Count; }
    }

    public int GetStagesCountNeededForReward(EndLessMissionType type)
    {
        // The reward is tied to the last stage index. With 5 ground templates this returns 4, and
        // IsLastStage becomes true once ground progress is 4. For Special it returns 0.
        return GetStagesNum(type) - 1;
    }

    public int GetStagesNum(EndLessMissionType type)
    {
        switch (type)
        {
            case EndLessMissionType.Ground:
            return GroundStagesNum;

            case EndLessMissionType.Sniper:
            return SniperStagesNum;

            case EndLessMissionType.Combined:
            return CombinedStagesNum;

            case EndLessMissionType.Special:
            return 1;// special stage is last every day
        }

        return 0;
    }
    public bool WereModesUnlocked
    {
        get { return _data.wereModesUnlocked; }
    }

    public void UnlockModes()
    {
        _data.wereModesUnlocked = true;
        Save();
    }

    public bool WasGroundCompleted
    {
        get { return _data.wasGroundCompleted; }
    }

    public bool WasSniperCompleted
    {
        get { return _data.wasSniperCompleted; }
    }

    public bool WasCombinedCompleted
    {
        get { return _data.wasCombinedCompleted; }
    }

    public bool WasCompleted(EndLessMissionType type)
    {
        switch (type)
        {
            case EndLessMissionType.Ground:
                return WasGroundCompleted;
            case EndLessMissionType.Sniper:
                return WasSniperCompleted;
            case EndLessMissionType.Combined:
                return WasCombinedCompleted;
            case EndLessMissionType.Special:
                return SpecialEvent.Obtained();        
        }

        return false;
    }

    public int GetProgress(EndLessMissionType type)
    {
        return GetProgress(type, false);
    }

    public int GetProgress(EndLessMissionType type, bool fromOld)
    {
        // _data is never null after Load, while _oldData is set only after the first Save.
        SaveableData data = fromOld ? _oldData : _data;
        switch (type)
        {
            case EndLessMissionType.Ground:
                return data.groundProgress;

            case EndLessMissionType.Sniper:
                return data.sniperProgress;

            case EndLessMissionType.Combined:
                return data.combinedProgress;

            case EndLessMissionType.Special:
                return 0; // special not save progress this must be always first mission            
        }

        return 0;
    }

    public bool IsLastStage(EndLessMissionType type)
    {
        return GetProgress(type) == GetStagesCountNeededForReward(type);
    }

    public void SetMissionAsActive(EndLessMissionType type)
    {
        switch (type)
        {
            case EndLessMissionType.Ground:
                _groundMission.SetActive();
                break;
            case EndLessMissionType.Sniper:
                _sniperMission.SetActive();
                break;
            case EndLessMissionType.Combined:
                _combinedMission.SetActive();
                break;
            case EndLessMissionType.Special:
                _specialMission.SetActive();
                break;
        }
    }

    /// <summary>
    /// Special keeps no stored progress, so for it this call only saves.
    /// </summary>
    public void ResetProgress(EndLessMissionType type)
    {        
        switch (type)
        {
            case EndLessMissionType.Ground:
                _data.groundProgress = 0;
                break;
            case EndLessMissionType.Sniper:
                _data.sniperProgress = 0;
                break;
            case EndLessMissionType.Combined:
                _data.combinedProgress = 0;
                break;
        }

        Save();
    }

    private void Save()
    {
        // Guards against calls made before Load has created the record.
        if (_data == null) return;

        // The read comes before the write, so _oldData keeps the previously stored record.
        _oldData = StorageHelper.ReadXml<SaveableData>(FILE_NAME);
        StorageManagerCached.WriteCached(FILE_NAME,  _data);        
    }

    private void Load()
    {
        _data = StorageHelper.ReadXml<SaveableData>(FILE_NAME);
        if (_data == null)
        {
            // On a first run, or when no record is returned, start from zero progress and all
            // flags false.
            _data = new SaveableData();
        }
    }

    private void CreateTypeList()
    {
        _groundTemplate = _template.FindAll(node => EndLessMissionType.Ground == node.type);
        _sniperTemplate = _template.FindAll(node => EndLessMissionType.Sniper == node.type);
        _combinedTemplate = _template.FindAll(node => EndLessMissionType.Combined == node.type);
    }

    private void CorrectProgress()
    {
        // Example with 5 ground templates: a stored progress of 5 wraps to 0 and the track starts
        // over. A progress of 4, the last index, sets the completed flag, which nothing here
        // clears. The wrap is checked first, so a wrapped value sets the flag only when the track
        // has at most one template.
        if (_data.groundProgress >= _groundTemplate.Count)
        {
            _data.groundProgress = 0;
        }
        if (_data.groundProgress >= _groundTemplate.Count-1)
        {
            _data.wasGroundCompleted = true;
        }
        if (_data.sniperProgress >= _sniperTemplate.Count)
        {
            _data.sniperProgress = 0;
        }
        if (_data.sniperProgress >= _sniperTemplate.Count-1)
        {
            _data.wasSniperCompleted = true;
        }
        if (_data.combinedProgress >= _combinedTemplate.Count)
        {
            _data.combinedProgress = 0;
        }
        if (_data.combinedProgress >= _combinedTemplate.Count-1)
        {
            _data.wasCombinedCompleted = true;
        }

        Save();
    }

    private void FindCompletedMission()
    {
        // Only missions that exist count, so a track with no templates keeps its progress.
        if (_groundMission != null && _groundMission.IsCompleted)
        {
            _data.groundProgress++;
        }
        if (_sniperMission != null && _sniperMission.IsCompleted)
        {
            _data.sniperProgress++;
        }
        if (_combinedMission != null && _combinedMission.IsCompleted)
        {
            _data.combinedProgress++;
        }        
    }

    public ShopConfigItem GetReward(EndLessMissionType type, int index)
    {
        switch (type)
        {
            case EndLessMissionType.Ground:
                return GetGroundReward(index);

            case EndLessMissionType.Sniper:
                return GetSniperReward(index);

            case EndLessMissionType.Combined:
                return GetCombinedReward(index);

            case EndLessMissionType.Special:
                return null; // special has custom reward
        }

        return null;
    }

    public ShopConfigItem GetGroundReward(int index)
    {
        // The template's StoreItemId is looked up in the shop config. An index outside 0..count-1
        // throws.
        return Singleton.ShopConfig.FindItemById(_groundTemplate[index].storeItemId);
    }

    public ShopConfigItem GetSniperReward(int index)
    {
        return Singleton.ShopConfig.FindItemById(_sniperTemplate[index].storeItemId);
    }

    public ShopConfigItem GetCombinedReward(int index)
    {
        return Singleton.ShopConfig.FindItemById(_combinedTemplate[index].storeItemId);
    }

    void CreateMissions()
    {        
        // A mission is rebuilt only when the track has templates and progress points inside its
        // list. Otherwise the previous mission object, if there is one, is kept.
        if (_groundTemplate.Count > 0 && _data.groundProgress < _groundTemplate.Count)
        {
            _groundMission = new Mission();
            _groundMission.InitByEndLessTemplate(_groundTemplate[_data.groundProgress]);
        }

        if (_sniperTemplate.Count > 0 && _data.sniperProgress < _sniperTemplate.Count)
        {
            _sniperMission = new Mission();
            _sniperMission.InitByEndLessTemplate(_sniperTemplate[_data.sniperProgress]);
        }

        if (_combinedTemplate.Count > 0 && _data.combinedProgress < _combinedTemplate.Count)
        {
            _combinedMission = new Mission();
            _combinedMission.InitByEndLessTemplate(_combinedTemplate[_data.combinedProgress]);
        }
    }

    public void CreateSpecialMission()
    {
        // Without a special event, any previous special mission is left in place.
        // SetMissionAsActive(Special) needs this to have run with an event, because
        // _specialMission starts null.
        if (Singleton.MissionManager.EndLessManager.SpecialEvent != null)
        {
            _specialMission = new Mission();
            _specialMission.InitBySpecialEvent(
                Singleton.MissionManager.EndLessManager.SpecialEvent
            );
        }
    }

    public void TryToGiftRewardedGun()
    {
        // The machine gun is the exclusive reward. If the shop item is missing or is not a
        // WeaponShopItem, the cast gives null and nothing is awarded or shown.
        WeaponShopItem weapon = Singleton.ShopConfig.FindItemById("Machine_Gun") as WeaponShopItem;
        if (weapon == null)
        {
            UnityEngine.Debug.LogError("an item, we give in EndlessMode is not a weapon");
            return;
        }

        // When all three tracks are completed and the gun is not yet owned, the gun is given and
        // the collection is recorded through the social, analytics and stats helpers. Its dialog
        // is then shown. IsPurchaised keeps later calls from repeating this.
        if (WasGroundCompleted && WasSniperCompleted && WasCombinedCompleted && !weapon.IsPurchaised())
        {
            weapon.Give();
            SocialHelper_KillingSpree.CollectExclusiveWeapon();
            KillingSpreeAnalytics.LogCollectExclusiveWeapon();
            Singleton.Stats.RegisterCollectExclusiveWeapon();
            ShowRewardDialog("MachineGunFullIcon", weapon);
        }

        // Each completed track shows its part dialog once, and the flag is saved right away. A
        // single call can therefore open up to four dialogs, with the full gun first.
        if (WasGroundCompleted && !_data.wasGroundPartRecieved)
        {
            ShowRewardDialog("MachineGunAssaultPartIcon");
            _data.wasGroundPartRecieved = true;
            Save();
        }
        if (WasSniperCompleted && !_data.wasSniperPartRecieved)
        {
            ShowRewardDialog("MachineGunSniperPartIcon");
            _data.wasSniperPartRecieved = true;
            Save();
        }
        if (WasCombinedCompleted && !_data.wasCombinedPartRecieved)
        {
            ShowRewardDialog("MachineGunCombinedPartIcon");
            _data.wasCombinedPartRecieved = true;
            Save();
        }
    }

    private void ShowRewardDialog(string iconGoName)
    {
        ShowRewardDialog(iconGoName, null);
    }

    private void ShowRewardDialog(string iconGoName, WeaponShopItem giftGun)
    {
        //  show info dialog
        UnityEngine.GameObject content = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Endless/StageCompleteDialog.prefab");
        PopupWindow popup = PopupsManager.CreateOKPopupWindow(Zenmetor.Localization.Strings.GetString("endlessmode_rewards_congratulations_title"), content);

        // A gun is passed only for the full-weapon dialog. In that case the popup equips the gun
        // when it closes and the victory clip plays.
        bool is_part = giftGun != null;

        var text = Utils.FindComponent<SpriteText>(content.transform, "CustomText");
        text.Text = is_part ? Zenmetor.Localization.Strings.GetString("endlessmode_rewards_congratulations_text") : 
            Zenmetor.Localization.Strings.GetString("endlessmode_rewards_congratulations_text_part");

        if (is_part)
        {
            popup.AddOnCloseDelegate(giftGun.Equip);
            UnityEngine.AudioClip clip = Zenmetor.AssetBundles.AssetBundles.Load("Assets/Sounds/Player/endless_victory.wav") as UnityEngine.AudioClip;
            Singleton.Sound.Play(clip);
        }

        UnityEngine.Transform weaponOffset = Utils.FindTransform(content.transform, "WeaponOffset");
            

        // Hides every icon under WeaponOffset except the child named iconGoName. If no child has
        // that name, all icons end up hidden.
        for (int i = 0; i < weaponOffset.childCount; i++)
        {
            UnityEngine.GameObject weapon = weaponOffset.GetChild(i).gameObject;
            if (weapon.name != iconGoName)
            {
                weapon.active = false;
            }            
        }
    }

    public int GetMaxProgrees()
    {
        // Largest current index among the three tracks; Special is not counted.
        return Math.Max(Math.Max(_data.sniperProgress, _data.groundProgress), _data.combinedProgress);
    }

    /// <summary>
    /// Reads the separate per-type best store, not the track progress held in _data.
    /// </summary>
    public int GetMaxSavedProgress(EndLessMissionType missionType)
    {
        return EndlessMissionProgress.GetSavedProgress(missionType);
    }

    public bool IsNeedToGiveItemForCurrentTypeStage()
    {
        EndLessMissionType activeMissionType = Singleton.Objective.ActiveMissionForResult.EndlessType;

        if (activeMissionType == EndLessMissionType.Special) // don't give any item for special training
        {
            return false;
        }

        int missionProgress = GetProgress(activeMissionType); // сколько уровней прошли в текущей миссии
        int maxMissionProgress = GetMaxSavedProgress(activeMissionType);//сколько всего уровней было пройдено по данной миссии
        // Compares this run's track index with the best index saved for the type. With a saved
        // best of 3, progress of 3 or more returns true and progress 2 returns false.
        return missionProgress >= maxMissionProgress;
    }

    /// <summary>
    /// Holds the last value passed to GiveItemForCurrentTypeStage; it is false until the first
    /// call.
    /// </summary>
    public bool ItemWasGiven { get; private set; }

    public void GiveItemForCurrentTypeStage(bool give)
    {
        ItemWasGiven = give;
        if (give)
        {
            EndLessMissionType activeMissionType = Singleton.Objective.ActiveMissionForResult.EndlessType;

            // Stores progress + 1. With progress 3 the saved best becomes 4, so the same stage
            // returns false next time. Passing false only records ItemWasGiven.
            EndlessMissionProgress.SetSavedProgress(
                activeMissionType,
                GetProgress(activeMissionType) + 1);
        }
    }

}
