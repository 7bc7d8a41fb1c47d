/*
 * Manages try-before-buy missions. For each such mission template it keeps a list of shop weapon
 * items with the template's sale applied, and it records completed mission IDs in storage. It
 * decides whether a mission is shown or counted as required, and it swaps the player's active
 * weapon for the trial weapon during the mission. SetWeapons stores the previous weapon so that
 * RestoreWeapons can put it back. ApplyUpdatedConfig clears the lists before asking the mission
 * manager to rebuild its templates.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.Localization;

public class TryBeforeBuyManager
{
    Weapon _activeWeapon;

    Dictionary<string, List<WeaponShopItem>> _weapons = new Dictionary<string, List<WeaponShopItem>>();
    List<string> _completed = new List<string>();

    public void Init()
    {
        Load();
    }

    List<WeaponShopItem> CreateWeaponlist(MissionTemplate template)
    {
        List<WeaponShopItem> list = new List<WeaponShopItem>();
        foreach(string id in template.tryBeforeBuyWeaponIds)
        {
            WeaponShopItem item = Singleton.ShopConfig.FindItemById(id) as WeaponShopItem;
            // The price edits below go to the object returned by Clone, not to the one returned by
            // FindItemById; IDs that are not found or are not weapon items are skipped.
            WeaponShopItem weapon = (item != null) ? item.Clone() as WeaponShopItem : null;
            if (weapon != null)
            {
                // apply sale
                float discount = template.tryBeforeBuySale;
                // A sale applies only when the discount is strictly between 0 and 1. Example: an
                // old price of 1000 with a discount of 0.25 gives a price of 750, and the default
                // text is formatted with 25.
                if ( discount > 0 && discount < 1 )
                {
                    // A template old price of 0 means the item's own price is used as the old
                    // price.
                    int oldPrice = ( template.tryBeforeBuyOldPrice == 0 ) ? weapon.price : template.tryBeforeBuyOldPrice;
                    weapon.oldPrice = oldPrice;
                    weapon.price = Mathf.RoundToInt(oldPrice * ( 1 - discount));
                    weapon.isOnSale = true;
                    weapon.badgeType = ( string.IsNullOrEmpty(template.tryBeforeBuyBadgeType) ) ? "red" : template.tryBeforeBuyBadgeType;
                    string saleText = (string.IsNullOrEmpty(template.tryBeforeBuySaleText)) ? "{0}% OFF" : template.tryBeforeBuySaleText;
                    weapon.saleText = string.Format(Strings.GetString(saleText), Mathf.RoundToInt(discount * 100));

                }
                list.Add(weapon);
            }
        }
        return list;
    }
    public void AddInfo(MissionTemplate template)
    {
        if (template.missionType == MissionType.TryBeforeBuy)
        {
            // Dictionary.Add throws if a template ID is added twice without a Clear in between.
            _weapons.Add(template.id, CreateWeaponlist(template));
        }
    }
    public void ApplyUpdatedConfig()
    {
        Clear();
        Singleton.MissionManager.InitRegularTemplates();
        Singleton.MissionManager.MakeConsistent();
        UpdateMissionContainer();
    }
    public void UpdateMissionContainer()
    {
        MissionContainer missionContainer = GameObject.FindObjectOfType(typeof(MissionContainer)) as MissionContainer;
        if (missionContainer != null)
        {
            missionContainer.UpdateContainer();
        }
    }
    void Clear()
    {
        _weapons.Clear();
        _activeWeapon = null;
    }
    void Save()
    {
        StorageManagerCached.WriteCached("TryBeforeBuy.Completed", _completed);
    }
    void Load()
    {
        _completed = StorageHelper.ReadXml("TryBeforeBuy.Completed", _completed);
    }
    public void OnMissionCompleted(Mission mission)
    {
        if( !mission.IsTryBeforeBuy )
        {
            return;
        }

        // Each completion is saved immediately; once its ID is listed, CheckCompletition fails and
        // the mission is no longer shown.
        _completed.Add(mission.ID);
        Save();
    }

    public WeaponShopItem GetTryingWeapon(string missionID)
    {
        // Returns the first listed item not yet purchased, or null for an unknown mission, an
        // empty list, or when every item is owned.
        List<WeaponShopItem> weapons = GetWeapons(missionID);
        if (weapons == null || weapons.Count <= 0)
        {
            return null;
        }
        foreach(WeaponShopItem item in weapons)
        {
            if(!item.IsPurchaised())
            {
                return item;
            }
        }
        return null;
    }

    public bool NeedToShowMission(MissionManager misManager, MissionTemplate template)
    {
        // Other mission types are always shown. A try-before-buy mission needs all four checks to
        // pass; they run in order and stop at the first failure.
        if(template.missionType != MissionType.TryBeforeBuy)
        {
            return true;
        }
        if( !CheckCompletition(template) )
        {
            return false;
        }
        if (!CheckPosition(misManager, template))
        {
            return false;
        }

        if( !CheckTiming(template) )
        {
            return false;
        }
        if( !CheckWeapon(template) )
        {
            return false;
        }

        return true;
    }

    bool CheckWeapon(MissionTemplate template)
    {
        return GetTryingWeapon(template.id) != null;
    }
    bool CheckCompletition(MissionTemplate template)
    {
        return _completed.Find(c => c == template.id) == null;
    }
    bool CheckPosition(MissionManager misManager, MissionTemplate template)
    {
        // An empty position ID skips this check. Chapter -1 means the active chapter; otherwise
        // the chapter with that template ID is used. If no chapter is found the check passes; if
        // one is found, its regular mission at the position ID must be completed.
        if( template.tryBeforeBuyPositionId.Length > 0 )
        {
            if (misManager.AllChapters.Count <= template.chapterID)
            {
                return false;
            }
            Chapter chapter = misManager.AllChapters.Find(ch => ch.chapterTemplateId == template.chapterID);

            if( template.chapterID == -1 )
            {
                chapter = misManager.ActiveChapter;
            }

            if (chapter != null && !chapter.WasRegularMissionCompleted(template.tryBeforeBuyPositionId))
            {
                return false;
            }
        }
        return true;
    }
    bool CheckTiming(MissionTemplate template)
    {
        var timing = template.tryBeforeBuyTiming;
        if( timing == null )
        {
            return true;
        }
        var now = Utils.GetCurrentLocalDateTime();
        // Builds a zero-length range at the current time; the mission passes only if the timing
        // returns a close range for now that intersects it.
        ShopOverride.Override.TimeRange range = new ShopOverride.Override.TimeRange(now, System.TimeSpan.Zero);
        if( range != null )
        {
            var closeRange = timing.GetCloseRange(now);
            if (closeRange == null || !closeRange.Intersects(range))
            {
                return false;
            }
        }
        return true;
    }
    public bool IsRequired(MissionTemplate template)
    {
        if (template.missionType != MissionType.TryBeforeBuy)
        {
            return template.isRequired;
        }
        // Unlike NeedToShowMission, this does not apply the position check.
        return CheckCompletition(template) && CheckTiming(template) && CheckWeapon(template);
    }
    List<WeaponShopItem> GetWeapons(string id)
    {
        return _weapons.ContainsKey(id) ? _weapons[id] : null;
    }
    public void SetWeapons()
    {
        if( !Singleton.MissionManager.ActiveMission.IsTryBeforeBuy )
        {
            return;
        }
        WeaponShopItem item = GetTryingWeapon(Singleton.MissionManager.ActiveMission.ID);
        if (item == null)
        {
            return;
        }
        // The previous weapon is kept for RestoreWeapons; the inactive weapon is hidden and
        // flagged, and the switch button is hidden.
        _activeWeapon = World.PlayerController.ActiveWeapon;
        World.PlayerController.SetActiveWeapon(item.Weapon);
        World.PlayerController.InactiveWeapon.Hide();
        World.PlayerController.InactiveWeapon.WeaponHidedForTutorial = true;
        World.HUD.Show("SwitchWeaponButton", false);
    }
    public void RestoreWeapons()
    {
        // Checks the mission held for the result, not the active mission.
        if (!Singleton.Objective.ActiveMissionForResult.IsTryBeforeBuy)
        {
            return;
        }
        World.PlayerController.SetActiveWeapon(_activeWeapon);
        _activeWeapon = null;
        World.PlayerController.InactiveWeapon.Show();
        World.PlayerController.InactiveWeapon.WeaponHidedForTutorial = false;
    }
}
