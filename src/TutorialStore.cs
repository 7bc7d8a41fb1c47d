/*
 * Leads the player through the store part of the tutorial. The player first gets a level-up, then
 * buys a weapon, opens the equip screen and the weapon kit, upgrades the secondary weapon and
 * finally buys and equips a scope. Each stage hooks only the button the player should press next,
 * unhooks or hides the others, and makes the target blink. Work that must wait for a screen to
 * appear goes into _nextFrameDelegate, which Update runs once. When the scope is equipped,
 * AdvanceTutorial destroys this object and hands control back to TutorialSequence.
 */
using System;
using System.Collections;
using UnityEngine;
using Zenmetor.Localization;

public class TutorialStore : MonoBehaviour
{
    public AudioClip levelUpSound;
    const int ACOG_SCOPE_GAME_ID = 12;
    const int IRONSIGHT_SCOPE_ID = 8;    
    /// <summary>
    /// Created by Initialize; its tutorialEndDelegate points back at TutorialEnd.
    /// </summary>
    Tutorial_Step_3_BuyWindow _ts3BuyWindow = null;
    GameObject _backButton;
    GameObject _arrow;
    Transform _scopePlateTransform;
    
	/// <summary>
	/// One-shot action run by the next Update and then cleared, so a delegate that assigns a new
	/// one from inside itself is lost.
	/// </summary>
	Action _nextFrameDelegate;

	void ShowArrowAt(GameObject go) {
		_arrow.SetActiveRecursively(true);
		// Parents the arrow to the target so it follows it, placed at z -10 in local space.
		_arrow.transform.parent = go.transform;
		_arrow.transform.localPosition = new Vector3(0, 0, -10);
	}
	void HideArrow() {
		// Moves the arrow back under this object before disabling it, so it is not left under a
		// button.
		_arrow.transform.parent = transform;
		_arrow.SetActiveRecursively(false);
	}
		
	// Awake нельзя - инстанциируем объект и все параметры еще не проинициализированы
    // на начальном этапе предыдущего курса уровня на сцене еще нет магазина
	void Start()
    {
        _arrow = GameObject.Find("ArrowController");
        HideArrow();
        
    	Singleton.Tutorial.PartToPlay = 3;

		PreparePlayer();
		
		PlayHavenHelper.TutorialStoreEnter();
    }

	/// <summary>
	/// Resets progress, then tops XP up to the amount GetLeapXP returns for the current level; with
	/// a leap of 500 and 0 XP it adds 500.
	/// </summary>
	void PreparePlayer() 
	{
		// Вычитываем игрока к началу кампании
    	Singleton.Player.ResetProgress();
		
		Singleton.Player.OldLevel = 1;
		int currentLevel = Singleton.Player.Level;
		int currentXP = Singleton.Player.XP;
		
		// Минимально для левела 2
		int leapXp = Singleton.Progress.GetLeapXP(currentLevel);
        int xpToAdd = leapXp - currentXP;
		Singleton.Player.AddXp(xpToAdd);
	
        // The default weapons are set only while the saved "TutorialSteps" state is one of the
        // first three values.
        if(
            StorageHelper.ReadString("TutorialSteps", "no_started").Equals("no_started")||
            StorageHelper.ReadString("TutorialSteps", "no_started").Equals("rewards_added")||
            StorageHelper.ReadString("TutorialSteps", "no_started").Equals("goto_tutorialbuy_step1")
            )
        {

            Singleton.Player.PrimaryWeapon = Singleton.WeaponManager.GetWeaponById(0);
            Singleton.Player.SecondaryWeapon = Singleton.WeaponManager.GetWeaponById(999);        
                
        }
    }

    public void Initialize()
    {
		TutorialAnalytics.EnteredStore();
		

		// The buy window returned by the initialization delegate is cast, and its end callback is
		// set to TutorialEnd.
		_ts3BuyWindow = Tutorial_Step_3_BuyWindow.InitializationDelegate() as Tutorial_Step_3_BuyWindow;
		_ts3BuyWindow.tutorialEndDelegate = TutorialEnd;
		
		Prepare();

		// When that state checking is on and the saved state is "is_finished", the store part is
		// skipped and the tutorial ends.
		if (Tutorial_Step_3_BuyWindow._NEEDCHECK_TUTORIAL3_STEPS) {
			if(   StorageHelper.ReadString("TutorialSteps", "no_started").Equals("is_finished"))
			{
				TutorialEnd();
			}
		}
    }

	void Prepare() 
	{
		// Runs on the next Update: shows the level-up popup with a music fade and sound, but only
		// while the saved steps have not gone past the rewards or the checking is off.
		_nextFrameDelegate = delegate() {
            if(
                StorageHelper.ReadString("TutorialSteps", "no_started").Equals("no_started")||
                StorageHelper.ReadString("TutorialSteps", "no_started").Equals("rewards_added")||
                !Tutorial_Step_3_BuyWindow._NEEDCHECK_TUTORIAL3_STEPS
            )
            {
				PopupsManager.ShowLevelUpPopup(Tutorial_Step_3_BuyWindow._NEEDCHECK_TUTORIAL3_STEPS);
				MusicManager _musicManager = FindObjectOfType(typeof(MusicManager)) as MusicManager;
				_musicManager.SetMusic(0, 0, 0);
				_musicManager.SetMusic(0, Singleton.GameOptions.SoundVolume.Get(), 10);
				Singleton.Sound.Play(levelUpSound);
            }
        };
	}

	/// <summary>
	/// Hides the back and free buttons; on the buy buttons, only the plate whose item id is
	/// "Bronson" blinks and gets the arrow. Equip buttons are left alone and all other buttons are
	/// unhooked, then purchase and equip hooks are set up.
	/// </summary>
	void PrepareBuyWeaponsScreen() 
	{
		var buttonObjects = FindObjectsOfType(typeof(UIButton));
		foreach (UnityEngine.Object buttonObject in buttonObjects) {
			var button = buttonObject as UIButton;
			if (button.name.Equals("BackButton")) {
				_backButton = button.gameObject;
				_backButton.SetActiveRecursively(false);
			}
            else if(button.name.Equals("GetFreeButton"))
            {
                button.gameObject.SetActiveRecursively(false);
            }
			else if (button.transform.parent.name.Equals("EquipButton")) {
				// do nothing with equip button
			}
			else if (button.transform.parent.name.Equals("BuyButton")) {
				Transform itemPlateTransform = Utils.FindTransformInParents(button.transform, "StoreItemPlate(Clone)");
				InventoryStoreFrontItemPlate plate = itemPlateTransform.GetComponent<InventoryStoreFrontItemPlate>();
				
				if (plate.GetItemId().Equals("Bronson")) {
					Blink(button.gameObject);
					ShowArrowAt(button.gameObject);
				}
			}
			else {
				GUIUtils.UnHookButton(button);
			}
		}

		HookAllWeaponsPurhase();
		HookEquipButtons();
	}
	
	/// <summary>
	/// Registers OnWeaponBuyed on every weapon shop item; UnHookAllWeaponsPurhase removes the same
	/// delegate.
	/// </summary>
	void HookAllWeaponsPurhase() 
	{
		foreach (ShopConfigItem scitem in Singleton.ShopConfig.items) {
			WeaponShopItem wscitem = scitem as WeaponShopItem;
			if (wscitem != null) { 
				wscitem.AddOnPurchaseAction(OnWeaponBuyed);
			}
		}
	}
	
	void UnHookAllWeaponsPurhase() 
	{
		foreach (ShopConfigItem scitem in Singleton.ShopConfig.items) {
			WeaponShopItem wscitem = scitem as WeaponShopItem;
			if (wscitem != null) { 
				wscitem.RemoveOnPurchaseAction	(OnWeaponBuyed);
			}
		}
	}
	
	/// <summary>
	/// After a purchase, guidance moves from the buy button to the equip buttons, and the upgrade
	/// buttons stop responding.
	/// </summary>
	void OnWeaponBuyed(String weaponID) {
		RemoveBlinkFromButtons();
		HideArrow();
		DisableUpgradeButtons();
		HookEquipButtons();		
	}
	
	void RemoveBlinkFromButtons() {
		var buttonObjects = FindObjectsOfType(typeof(CompositeButton));
		foreach (UnityEngine.Object buttonObject in buttonObjects) {
			var button = buttonObject as CompositeButton;
			button.Blink(false);
		}
	}

	void DisableUpgradeButtons() {
		var buttonObjects = FindObjectsOfType(typeof(UIButton));
		foreach (UnityEngine.Object buttonObject in buttonObjects) {
			var button = buttonObject as UIButton;
			if (button.name.Equals("Button") && button.transform.parent.name.Equals("UpgradeButton")) {
				GUIUtils.UnHookButton(button);
			}
		}
	}
	
	void HookEquipButtons() {
		var buttonObjects = FindObjectsOfType(typeof(CompositeButton));
		foreach (UnityEngine.Object buttonObject in buttonObjects) {
			var button = buttonObject as CompositeButton;
			if (button.name.Equals("Button") && button.transform.parent.name.Equals("EquipButton")) {
				Blink(button.gameObject);
				GUIUtils.HookButton(button.GetComponent<UIButton>(), OnEquipButtonPressed);
			}
		}
	}
	
	/// <summary>
	/// Purchase hooks are removed so later weapon purchases no longer run OnWeaponBuyed; the equip
	/// screen is set up on the next Update.
	/// </summary>
	void OnEquipButtonPressed() {
		
		UnHookAllWeaponsPurhase();
		
		_nextFrameDelegate = PrepareEquipScreen;
	}
	
	void PrepareEquipScreen() {
		
		// Unity's GameObject.Find returns only active objects, so hiding this ChangeButton first
		// makes the later Find return the other one.
		GameObject primaryItem = GameObject.Find("PrimaryItem");	// must be not visible & not clickable

		primaryItem.transform.Find("ChangeButton").gameObject.SetActiveRecursively(false);
		GameObject.Find("CloseButton").SetActiveRecursively(false);
		
		var button = GameObject.Find("OKButton").GetComponent<UIButton>();
		GUIUtils.UnHookButton(button);

		GameObject changeButtonGameObject = GameObject.Find("ChangeButton");
		Blink(changeButtonGameObject);
		GUIUtils.HookButton(changeButtonGameObject.GetComponent<UIButton>(),	OnChangeWeaponButtonPressed);
	}
	
	void OnChangeWeaponButtonPressed() {
		OpenWeaponKitScreen();
	}
	
	/// <summary>
	/// Sets WeaponKitInitializer as the GUI init action, then reloads the GUI scene, where it opens
	/// the weapon kit screen.
	/// </summary>
	void OpenWeaponKitScreen() {
		RemoveSpecialScopeIfPresent();
		
        Singleton.GUIInitializationAction = WeaponKitInitializer;
		Application.LoadLevel("GUI");
		
	}
	
	void RemoveSpecialScopeIfPresent() {
	}
	
	void WeaponKitInitializer() {
        ScreensManager.Instance.InitScreen<WeaponKitScreen>();
		
		_nextFrameDelegate = PrepareWeaponKitScreen;
	}
	
	/// <summary>
	/// Only upgrade buttons under "SecondaryItem" stay hooked and blinking; every other button,
	/// including other upgrade buttons, is unhooked.
	/// </summary>
	void PrepareWeaponKitScreen() {
		
		TutorialAnalytics.EnteredWeaponKit();
		
		var buttonObjects = FindObjectsOfType(typeof(UIButton));
		foreach (UnityEngine.Object buttonObject in buttonObjects) {
			var button = buttonObject as UIButton;
			
			// Upgrade button
			if (button.transform.parent.name.Equals("UpgradeButton")) {
				Debug.Log(button.transform.parent.name);
				if (Utils.FindTransformInParents(button.transform, "SecondaryItem") != null) {
					Blink(button.gameObject);
                    GUIUtils.HookButton(button, OnBronsonUpgradeButtonPressed);
					continue;
				}
			}
			
			GUIUtils.UnHookButton(button);
		}				
	}

	void OnBronsonUpgradeButtonPressed() {
		TutorialAnalytics.EnteredUpgradeMenu();
		StartCoroutine(InitUpgradesScreen());
	}

	void DisableBackButton() 
	{
		var buttonObjects = FindObjectsOfType(typeof(UIButton));
		foreach (UnityEngine.Object buttonObject in buttonObjects) {
			var button = buttonObject as UIButton;
			if (button.name.Equals("BackButton")) {
				_backButton = button.gameObject;
				_backButton.SetActiveRecursively(false);
			} else {
			}
		}
	}
    
    /// <summary>
    /// Hides the back button, then waits for two frames to end before searching the scope buttons.
    /// A buy button on the ACOG plate is hooked; if the plate shows an equip button instead, the
    /// code goes straight to the equip stage. All other buttons are unhooked.
    /// </summary>
    private IEnumerator InitUpgradesScreen() 
    {
		DisableBackButton();

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		var scopesContainer = FindObjectOfType(typeof(SVStoreFrontItemContainer)) as SVStoreFrontItemContainer;
		
		var buttonObjects = FindObjectsOfType(typeof(UIButton));
		foreach (UnityEngine.Object buttonObject in buttonObjects) {
			var button = buttonObject as UIButton;
			
			if (button.name.Equals("BackButton")) {
				_backButton = button.gameObject;
				_backButton.SetActiveRecursively(false);
			}
			else 
			if (button.transform.parent.name.Equals("BuyButton")) {
				
				Transform itemPlateTransform = Utils.FindTransformInParents(button.transform, 
					"StoreItemPlate(Clone)");
				
				InventoryStoreFrontItemPlate plate = itemPlateTransform.GetComponent<InventoryStoreFrontItemPlate>();
				
				// The shop item on any buy or equip plate here is read as a ScopeShopItem and its
				// gameId parsed as an int.
				var scopeGameID = int.Parse((plate.Item as ScopeShopItem).gameId);
				if (scopeGameID == ACOG_SCOPE_GAME_ID) {
					
					_scopePlateTransform = itemPlateTransform;
					
					Blink(button.gameObject);
					scopesContainer.ScrollToItem(plate);
                    GUIUtils.HookButton(button, OnScopeBuyPressed);

					continue;
				}
				
			}
			else if (button.transform.parent.name.Equals("EquipButton")) {
				
				Transform itemPlateTransform = Utils.FindTransformInParents(button.transform, 
					"StoreItemPlate(Clone)");
				
				InventoryStoreFrontItemPlate plate = itemPlateTransform.GetComponent<InventoryStoreFrontItemPlate>();
				
				var scopeGameID = int.Parse((plate.Item as ScopeShopItem).gameId);
				if (scopeGameID == ACOG_SCOPE_GAME_ID) {
						
					scopesContainer.ScrollToItem(plate);
					
					_scopePlateTransform = itemPlateTransform;
					
					OnScopeBuyPressed();
					
					continue;
				}
			}
			
			GUIUtils.UnHookButton(button);

		}
    }
	
	/// <summary>
	/// Needs _scopePlateTransform set by InitUpgradesScreen; hooks that plate's equip button, which
	/// must be active by now.
	/// </summary>
	void OnScopeBuyPressed() {
		
		// buttonToFind must now be active
		Transform equipButton = Utils.FindTransform(_scopePlateTransform, "EquipButton");
		GameObject eqButton = Utils.FindObject(equipButton.gameObject, "Button");
		Blink(eqButton);
		
        UIButton buttonToFind = Utils.FindComponent<UIButton>(equipButton, "Button");
        GUIUtils.HookButton(buttonToFind, OnEquipScopeButtonPressed);
	}
	
	void OnEquipScopeButtonPressed() {
		
		TutorialAnalytics.ScopeBoughtAndEquipped();
		TutorialEnd();
	}
	
	void TutorialEnd() 
	{
        StartCoroutine(AdvanceTutorial());
	}
	
	/// <summary>
	/// Destroy takes effect at the end of the frame, so the lines after it still run;
	/// ProcessToNextPart then saves part 3 and ends the tutorial.
	/// </summary>
	IEnumerator AdvanceTutorial() 
	{
        yield return new WaitForEndOfFrame();

		GUIUtils.OnTutorialFinished();
        Destroy(gameObject);
		
		ScreensManager.Instance.transform.FindChild("CommonGUI").localPosition += new Vector3(0, 0, 850);
		TutorialSequence.ProcessToNextPart();
	}
	
    void Update()
    {
        // The field is cleared after the call, so each assignment runs exactly once.
        if (_nextFrameDelegate != null) {
            _nextFrameDelegate();
            _nextFrameDelegate = null;    
        }
    }
	
	void Blink(GameObject buttonGameObject) {
		CompositeButton sprite = buttonGameObject.GetComponent<CompositeButton>();
		if (sprite != null) {
			// Passes this component's enabled flag to Blink; objects without a CompositeButton are
			// ignored.
			sprite.Blink(enabled);
		}
	}

	/// <summary>
	/// Starts at the parent, not at t itself, matches by substring, and returns null when no
	/// ancestor matches.
	/// </summary>
	static Transform GetParentObjectByName(Transform t, String parentName) {
		t = t.parent;
		while (t != null) {
			if (t.name.Contains(parentName))
				return t;

			t = t.parent;
		}

		return null;
	}
	
}
