/*
 * Drives a two-step level-up popup. First comes a reward screen showing the soft- or hard-currency
 * reward for the player's current level. When the level also unlocks a location, an objective or a
 * shop item, an unlock screen follows. Awake records the level as OldLevel, hides both sub-screens
 * and writes the level into two captions; Init must then be called with the host PopupWindow to
 * grant rewards, label the button and show the reward screen. DefineRewardsAndUnlocks fills the
 * reward and unlock fields that InitButton, the sub-screen builders and OnButtonPressed later
 * read, and it also triggers a cloud sync. When an item unlocks, Init leaves a
 * GUIInitializationAction on the Singleton that opens the matching upgrades or store screen.
 */
using UnityEngine;

public class LevelUpPopup : MonoBehaviour
{
    /// <summary>
    /// Reward is the first screen. The state moves to Unlock only once, on the first button press,
    /// and only when there is something to unlock.
    /// </summary>
    private enum State
    {
        Reward,
        Unlock
    }

#region Fields

    private GameObject _rewardSubScreen = null;
    private GameObject _unlockSubScreen = null;
    private CompositeButton _button = null;
    private SpriteText _levelCaption = null;

    private State _state = State.Reward;

    /// <summary>
    /// Soft- and hard-currency amounts for the level. Only one is displayed: soft currency wins
    /// whenever it is above zero.
    /// </summary>
    private int _scReward = 0;
    private int _hcReward = 0;
    private InventoryShopItem _unlockedItem = null;
    
    /// <summary>
    /// True when a location, an objective or an unlocked item is set. It decides the button caption
    /// and whether the first press switches screens.
    /// </summary>
    private bool _isNeedToUnlock = false;

    /// <summary>
    /// Hold localized text once DefineRewardsAndUnlocks has run. The icon and name are the unlocked
    /// item's FullPrefab and NameId, and they stay empty when no item unlocks at this level.
    /// </summary>
    private string _locationUnlock = string.Empty;
    private string _objectiveUnlock = string.Empty;
    private string _itemIconUnlock = string.Empty;
    private string _itemNameUnlock = string.Empty;

    /// <summary>
    /// When set, reward granting is guarded by the TutorialSteps storage key, and every button
    /// press writes the next tutorial step.
    /// </summary>
    private bool _needSaveForTutorialSteps = false;

    private PopupWindow _parentPopup;

#endregion


#region Methods

    void Awake()
    {
        // OldLevel is synced to the current level as soon as the popup exists.
        Singleton.Player.OldLevel = Singleton.Player.Level;

        InitSubScreens();
        // Both captions get the level; _levelCaption ends up referring to LevelValue2.
        InitCaption(1);
        InitCaption(2);
    }

    public void Init( PopupWindow parentPopUp )
    {
        Init(parentPopUp, false);
    }

    public void Init( PopupWindow parentPopUp, bool needSaveForTutorialSteps )
    {
        _parentPopup = parentPopUp;
        _needSaveForTutorialSteps = needSaveForTutorialSteps;
        
        if (_needSaveForTutorialSteps)
        {
            // Rewards are added only if TutorialSteps is not yet "rewards_added" (a missing key
            // reads as "no_started"). The key is then written, so showing this popup again during
            // the tutorial displays the rewards without granting them twice.
            DefineRewardsAndUnlocks(!StorageHelper.ReadString("TutorialSteps", "no_started").Equals("rewards_added"));
            
            StorageManagerCached.Write("TutorialSteps", "rewards_added");
        }
        else
        {
            DefineRewardsAndUnlocks(true);
        }
        
        // These run after DefineRewardsAndUnlocks because the caption depends on _isNeedToUnlock
        // and the reward screen depends on the reward amounts.
        InitButton();
        InitRewardSubScreen();

        // These locals are captured by the lambda below, so the action uses the item found now,
        // not whatever the field holds later.
        WeaponUpgradeShopItem upgrade = _unlockedItem as WeaponUpgradeShopItem;
        InventoryShopItem item = _unlockedItem;
		if( item != null )
		{
			// Any WeaponUpgradeShopItem opens the upgrades screen for the primary weapon, with a
			// category picked by type. Every other item opens the store screen on that item, with
			// RequestCombo(false).
			Singleton.GUIInitializationAction = () =>
			{
                if(upgrade != null)
                {
                    ScreensManager.Instance.InitScreen<UpgradesScreen>( (upgradesScreen) =>
                    {
                        string category = string.Empty;
                        // Anything that is neither a scope nor a silencer falls through to
                        // "magazines".
                        if( item is ScopeShopItem )
                        {
                            category = "scopes";
                        }
                        else if( item is SilencerShopItem )
                        {
                            category = "silencers";
                        }
                        else
                        {
                            category = "magazines";
                        }
                        UpgradesScreen us = upgradesScreen as UpgradesScreen;
                        us.Init(Singleton.Player.PrimaryWeapon, category, false);
                 } );
                }
                else
                {
                    ScreensManager.Instance.InitScreen<StoreScreen>( (storeScreen) =>
                    {
                        StoreScreen ss = storeScreen as StoreScreen;
                        ss.Init( item);
                        ss.RequestCombo(false);
                    } );
                }
			};
		}
    }

    void InitCaption( int i )
    {
        // Found recursively by the name "LevelValue1" or "LevelValue2".
        _levelCaption = Utils.FindComponent<SpriteText>(transform, "LevelValue" + i.ToString(), true);
        _levelCaption.Text = Singleton.Player.Level.ToString();
    }

    void InitButton()
    {
        _button = Utils.FindComponent<CompositeButton>(transform, "Button");

        _button.SetCaptionText(_isNeedToUnlock ? Zenmetor.Localization.Strings.GetString("NEXT") : Zenmetor.Localization.Strings.GetString("OK"));
    }

    void InitSubScreens()
    {
        _rewardSubScreen = Utils.FindObject(gameObject, "Reward");
        _unlockSubScreen = Utils.FindObject(gameObject, "Unlock");

        _rewardSubScreen.SetActiveRecursively(false);
        _unlockSubScreen.SetActiveRecursively(false);
    }

    void InitRewardSubScreen()
    {
        _rewardSubScreen.SetActiveRecursively(true);
        GameObject value = Utils.FindObject(_rewardSubScreen, "Value", true);
        SpriteText text = value.GetComponent<SpriteText>();

        // Example: _scReward 0 and _hcReward 5 show "+5" with the Credits1 prefab placed at
        // HCOffset. Any positive soft reward shows the Cash1 prefab at SCOffset instead, and the
        // hard reward is not displayed.
        bool isSC = (_scReward > 0);
        Transform offset = Utils.FindTransform(_rewardSubScreen.transform, isSC ? "SCOffset" : "HCOffset" );

        text.Text = string.Format( "+{0}", isSC ? _scReward : _hcReward );
        
        GameObject currency = Utils.LoadAndInstantiateFromAssetBundles( isSC ? "Assets/Inventory/Currency/Cash1/Prefabs/Cash1Full.prefab" : "Assets/Inventory/Currency/Credits1/Prefabs/Credits1Full.prefab" );
        currency.transform.parent = offset;
        currency.transform.localPosition = Vector3.zero;

        InitFacebookButton();
    }

    void InitFacebookButton()
    {
        // No share button is created during the tutorial or when Facebook is unavailable.
        if (Singleton.Tutorial.InProgress || !FacebookManager.IsAvailable())
        {
            return;
        }

        FacebookShareButton.Create(Utils.FindTransform(transform, "FacebookShareButtonOffset"), OnFacebookShareButtonPressed);
    }

    /// <summary>
    /// Passed to the share button as its press handler; returns whatever PostLevelUpMessageToWall
    /// returns for the current level.
    /// </summary>
    bool OnFacebookShareButtonPressed()
    {
        Analytics.LevelUpFacebookSharePressed();

        return FacebookManager.PostLevelUpMessageToWall(Singleton.Player.Level);
    }

    void InitUnlockSubScreen()
    {
        _unlockSubScreen.SetActiveRecursively(true);

        SpriteText location = Utils.FindComponent<SpriteText>(_unlockSubScreen, "Location", true);
        SpriteText objective = Utils.FindComponent<SpriteText>(_unlockSubScreen, "Objective", true);

        location.Text = _locationUnlock;
        objective.Text = _objectiveUnlock;
        
        InitUnlockItem();

        // The caption changes here because the next press, now in Unlock state, closes the popup.
        _button.SetCaptionText(Zenmetor.Localization.Strings.GetString("CHECK IT OUT"));
    }

    void InitUnlockItem()
    {
        // No plate is built when no shop item unlocked at this level; the screen then shows only
        // the location and objective text.
        if (string.Empty == _itemIconUnlock || string.Empty == _itemNameUnlock)
        {
            return;
        }
        
        GameObject itemPlate = Utils.LoadAndInstantiateFromAssetBundles( "Assets/GUI/Prefabs/Store/ItemPlates/LevelUpPlate.prefab" );

        InventoryStoreFrontItemPlate plate = itemPlate.GetComponent<InventoryStoreFrontItemPlate>();

        plate.transform.parent = _unlockSubScreen.transform;
        plate.transform.localPosition = Vector3.zero;
        
        // The buy button is dropped during the tutorial, and always for scope, silencer and
        // magazine items, which also lose the sale badge. DestroyImmediate removes these at once,
        // before plate.Init runs below.
        bool needBuyButton = !Singleton.Tutorial.InProgress; 
        if (_unlockedItem is ScopeShopItem || _unlockedItem is SilencerShopItem || _unlockedItem is MagazineShopItem)
        {
            needBuyButton = false;
            
            GameObject saleBadge = Utils.FindObject(_unlockSubScreen, "SaleBadgeOffset");
            
            if (saleBadge != null)
            {
                DestroyImmediate(saleBadge);
            }
        }
        
        if (!needBuyButton)
        {
            GameObject buyButton = Utils.FindObject(_unlockSubScreen, "BuyButtonOffset");
            
            if (buyButton != null)
            {
                DestroyImmediate(buyButton);
            }
        }
            
        plate.Init(_unlockedItem, false, false);
    }
    
    void InitBuyButton()
    {
        // With no unlocked item, the whole BuyOffset object is deactivated instead of a button
        // being initialised.
        if (_unlockedItem == null)
        {
            GameObject buyOffset = Utils.FindObject(_unlockSubScreen, "BuyOffset");
            buyOffset.SetActiveRecursively(false);
            return;
        }

        BuyEquipEquippedHandler button = Utils.FindComponent<BuyEquipEquippedHandler>(_unlockSubScreen, "Unlock");

        button.Init(_unlockedItem, null, false);
    }

    void HideScreen(GameObject rootObject)
    {
        rootObject.SetActiveRecursively(false);
    }

    public void OnButtonPressed()
    {
        // In tutorial mode every press, including the final one, records the
        // "goto_tutorialbuy_step1" step.
        if (_needSaveForTutorialSteps)
        {
            StorageManagerCached.Write("TutorialSteps", "goto_tutorialbuy_step1");
        }
        
        // The first press with unlocks switches to the unlock screen. Otherwise the host popup is
        // closed or, with no host, this component's GameObject is destroyed.
        if (_state == State.Reward && _isNeedToUnlock)
        {
            _state = State.Unlock;

            HideScreen(_rewardSubScreen);

            InitUnlockSubScreen();
         CheckUnlocksVisible();
        }      
        else if (_parentPopup != null)
        {
            _parentPopup.Close();
        }
        else
        {
            Destroy(gameObject);
        }
    }

	void CheckUnlocksVisible()
	{
		// Both objects are looked up by name from this popup's root; if either is absent, the
		// layout is left as it is.
		GameObject OtherUnlocks = Utils.FindObject( gameObject, "OtherUnlocks", true );
		if( null == OtherUnlocks ) return;

		GameObject Unlock = Utils.FindObject( gameObject, "Unlock", true );
		if( null == Unlock ) return;

        // Objective is empty whenever at most one of location or objective was found, because
        // DefineRewardsAndUnlocks moves a lone objective into the location slot. In that case
        // OtherUnlocks is hidden and Unlock drops to y = -20; otherwise Unlock sits at y = 0.
        if (string.Empty == _objectiveUnlock)
		{
			OtherUnlocks.SetActiveRecursively( false );

			var localPos = Unlock.transform.localPosition;
			localPos.y = -20;
			Unlock.transform.localPosition = localPos;
		}
		else
		{
			OtherUnlocks.SetActiveRecursively( true );

			var localPos = Unlock.transform.localPosition;
			localPos.y = 0;
			Unlock.transform.localPosition = localPos;
		}
		
	}

    void DefineRewardsAndUnlocks( bool needAddHardAndSift )
    {
        // Reward amounts are read for the current level even when they are not granted, so the
        // screen can still display them.
        int level = Singleton.Player.Level;

        _scReward = Singleton.Progress.GetRewardSC(level);
        _hcReward = Singleton.Progress.GetRewardHC(level);
        
        if (needAddHardAndSift)
        {
           Singleton.Player.AddSoftCurrency(_scReward, Player.CurrencySource.LevelUpReward, "LevelUp Reward", "CREDIT_SC", null);
           Singleton.Player.AddHardCurrency(_hcReward, Player.CurrencySource.LevelUpReward, "CREDIT_IN_GAME_AWARD", "LevelUp Reward", null);
        }

        _locationUnlock = Singleton.Progress.GetUnlockedLocation(level);
        _objectiveUnlock = Singleton.Progress.GetUnlockedObjectiveString(level);

        // Example: location "" and objective key K become location K and objective "", so a single
        // unlock always shows in the Location field.
        if( string.Empty == _locationUnlock )
        {
            _locationUnlock = _objectiveUnlock;
            _objectiveUnlock = string.Empty;
        }

        // Only non-empty values go to the localization lookup. The swap above runs first, so a
        // moved key is localized only once.
        if( _locationUnlock != string.Empty )
        {
            _locationUnlock = Zenmetor.Localization.Strings.GetString(_locationUnlock);
        }

        if (_objectiveUnlock != string.Empty)
        {
            _objectiveUnlock = Zenmetor.Localization.Strings.GetString(_objectiveUnlock);
        }

        GetFirstUnlockedShopItem(level);
        
        // An item counts as an unlock only when both its FullPrefab and NameId are non-empty.
        _isNeedToUnlock = (_locationUnlock != string.Empty) || (_objectiveUnlock != string.Empty) || (_itemIconUnlock != string.Empty && _itemNameUnlock != string.Empty);

		// Amazon builds sync through the Amazon plugin. Other builds save the flushed storage
		// bytes to Play Games cloud only when it is supported and the player is signed in;
		// otherwise no sync happens.
		if( AJavaTools.Properties.IsBuildAmazon() )
        {
			Zenmetor.Plugins.ASocial.Amazon.Sync( "Level up "+ level, "AUTO_RESOLVE_TO_CLOUD" );
        }
		else if( Zenmetor.Plugins.ASocial.PlayGameServices.IsPlayServicesSupportedOnDevice() && Zenmetor.Plugins.ASocial.PlayGameServices.IsSignedIn )
		{
            StorageManagerCached.Flush();
			Zenmetor.Plugins.ASocial.PlayGameServices.SaveToCloud(StorageManagerCached.getByteArray());
        }
    }

    void GetFirstUnlockedShopItem(int level)
    {
        // The shop config is cloned, and ShowUpgradesGroup is applied to the clone rather than to
        // Singleton.ShopConfig.
        ShopConfig shopConfig = Singleton.ShopConfig.Clone();
        GUIUtils.ShowUpgradesGroup(shopConfig);

        foreach (ShopConfigGroup group in shopConfig.groups)
        {
            if (null == group.itemRefs)
                continue;

            // The first InventoryShopItem, in group then reference order, whose unlockLevel equals
            // the level wins. Groups with null itemRefs and non-inventory references are skipped,
            // and when nothing matches, the unlock fields keep their earlier values.
            foreach (ShopConfigGroup.Reference item in group.itemRefs)
            {
                InventoryShopItem inventoryItem = item.item as InventoryShopItem;

                if (null == inventoryItem)
                    continue;

                if (inventoryItem.unlockLevel == level)
                {
                    _unlockedItem = inventoryItem;
                    _itemIconUnlock = inventoryItem.FullPrefab;
                    _itemNameUnlock = inventoryItem.NameId;
                    return;
                }
            }
        }
    }

#endregion

}
