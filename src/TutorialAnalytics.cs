/*
 * Reports tutorial progress to two analytics back ends. Each hook method maps a gameplay moment to
 * a fixed step number and name. Step marks each name in storage, so a step that is already marked
 * is not logged again. After the tutorial, HookButtonsAfterTutorialFinished subscribes to the
 * global button-press event, logs the first three presses with the button's name, and then
 * unsubscribes. The purchase helpers log weapon and upgrade buys together with the current
 * currency balances.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TutorialAnalytics
{
    /******************/
    /* Hook Functions */
    /******************/

    public static void FirstMissionStart()
    {
        Step(1,"First mission start");
    }
    
    public static void FirstEnemyKilled()
    {
        Step(2,"First enemy killed");
    }
    
    public static void EntireWaveOfEnemiesKilled()
    {
        Step(3,"Entire wave of enemies killed");
    }
    
    public static void FirstMissionEnds()
    {
        Step(4,"First mission ends");
    }
    
    public static void SecondMIssionStarts()
    {
        Step(5,"Second mission starts");
    }
    
    public static void MedkitBoughtAndUsed()
    {
        Step(6,"Med kit bought and used");
    }
    
    public static void EnemyKilledWithThrowingKnide()
    {
        Step(7,"Enemy killed with throwing knife");
    }
    
    public static void EnemyKilledWithMeleeWeapon()
    {
        Step(8,"Enemy killed with melee weapon");
    }
    
    public static void EntireWaveKilled()
    {
        Step(9, "Entire wave killed");
    }

    public static void SecondMissionEnds()
    {
        Step(10,"Second mission ends");
    }
    
    public static void EnteredStore()
    {
        Step(11, "Entered store");
    }
    
    public static void BronsonBought()
    {
        Step(12,"Bronson bought");
    }
    
    public static void EnteredWeaponKit()
    {
        Step(13,"Entered Weapon kit");
    }
    
    public static void EnteredUpgradeMenu()
    {
        Step(14,"Entered upgrade menu");
    }
    
    public static void ScopeBoughtAndEquipped()
    {
        Step(15,"Scope bought and equipped");
    }
    
    public static void TutorialFinished()
    {
        Step(16,"Tutorial finished");
    }

    /// <summary>
    /// Indexes HOOK_BUTTON_EVENT_NAMES. Resetting it in HookButtonsAfterTutorialFinished restarts
    /// the three-press sequence.
    /// </summary>
    static int _buttonPressCounter = 0;
    static string[] HOOK_BUTTON_EVENT_NAMES = new string[]
    {
		"FIRST_CLICK_AFTER_TUTORIAL",
		"SECOND_CLICK_AFTER_TUTORIAL",
		"THIRD_CLICK_AFTER_TUTORIAL"
	};
    
    public static void HookButtonsAfterTutorialFinished()
    {
        _buttonPressCounter = 0;
        CompositeButton.OnPressEvent += OnButtonPressed;
    }

    private static void OnButtonPressed(CompositeButton button)
    {
        // Presses 1 to 3 log the events at indexes 0 to 2. On the fourth press the counter is 3,
        // so nothing is logged and the handler removes itself.
        if (_buttonPressCounter < HOOK_BUTTON_EVENT_NAMES.Length)
        {
            string eventName = HOOK_BUTTON_EVENT_NAMES[_buttonPressCounter];
            Dictionary<string, object> parametersDictionary = new Dictionary<string, object>();
            parametersDictionary.Add("info", button.name);
            AnalyticsFlurry.LogEvent(eventName, parametersDictionary);
            ++_buttonPressCounter;
        }
        else
        {
            CompositeButton.OnPressEvent -= OnButtonPressed;
        }
    }

    /*******************/
    /* Write Functions */
    /*******************/
    private static void Step(int stepID, string stepName)
    {
        // The key is built from the name, so a step's identity in storage is its name, not its
        // number.
        string key = "TutorialAnalytics." + stepName;
        
        bool hasStep = StorageHelper.ReadBool(key, false);
        if (hasStep)
            return;
        
        // The mark is written before logging, so a later repeat of this step returns early.
        StorageManagerCached.WriteCached(key, true);
		
		AnalyticsFlurry.LogTutorialStep(stepName);
		// The "00" format pads to two digits, e.g. step 7 becomes "07Enemy killed with throwing
		// knife".
		AnalyticsKontagent.LogTutorialStep(stepID.ToString("00")+stepName);
    }

    /********************/
    /* Common functions */
    /********************/
    public static void WeaponBought(WeaponShopItem item, int hc, int sc)
    {
        string eventName = "TUTORIAL_WEAPON_PURCHASE";
        Dictionary<string,object> parametersDictionary = new Dictionary<string,object>();
        parametersDictionary.Add("Weapon", AnalyticsUtils.GetWeaponStringImpl(item.Weapon));
        // The balances are logged as strings, like the other parameter values.
        parametersDictionary.Add("Current Hard currency", hc.ToString());
        parametersDictionary.Add("Current Soft currency", sc.ToString());
        AnalyticsFlurry.LogEvent(eventName, parametersDictionary);
    }
    
    public static void UpgradeBought(Weapon weapon, WeaponUpgradeShopItem scopeItem, int hc, int sc)
    {
        string eventName = "TUTORIAL_UPGRADE_PURCHASE";
        Dictionary<string,object> parametersDictionary = new Dictionary<string,object>();
        parametersDictionary.Add("Weapon", AnalyticsUtils.GetWeaponStringImpl(weapon));
        parametersDictionary.Add("Scope name", scopeItem.NameId);
        parametersDictionary.Add("Current Hard currency", hc.ToString());
        parametersDictionary.Add("Current Soft currency", sc.ToString());
        AnalyticsFlurry.LogEvent(eventName, parametersDictionary);
    }
}
