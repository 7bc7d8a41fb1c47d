/*
 * Static factory for popups. Each builder instantiates a prefab from asset bundles, takes its
 * PopupWindow, calls Init, then sets the title, text and content and attaches an OK handler. The
 * plain CreatePopupWindow overloads build an OK popup and then remove its OK button. The special,
 * weapon-select and level-up builders load their own prefabs; the weapon-select and level-up ones
 * wrap theirs in a standard window and remove buttons from it.
 */
using UnityEngine;

public static class PopupsManager
{
	public static PopupWindow CreatePopupWindow(string title, string customText, bool large)
	{
		// No OK handler is needed because the OK button is removed right after.
		PopupWindow window = CreateOKPopupWindow(title, customText, null, large);
	    window.RemoveOKButton();
		
		return window;
	}
	
	public static PopupWindow CreatePopupWindow(string title, GameObject content, bool large)
	{
		PopupWindow window = PopupsManager.CreateOKPopupWindow(title, content, null, large);
	    window.RemoveOKButton();
		
		return window;
	}

	public static PopupWindow CreateOKPopupWindow(string title, string customText, System.Action onOK, bool large = false)
	{
		return CreatePopupWindow(title, customText, null, onOK, large);
	}
	
	public static PopupWindow CreateOKPopupWindow(string title, GameObject content, System.Action onOK = null, bool large = true)
	{
		return CreatePopupWindow(title, string.Empty, content, onOK, large);
	}
	
	public static PopupWindow CreatePopupWindow(string title, string customText, GameObject content, System.Action onOK, bool large)
	{										
		// The large flag only selects between the two window prefabs.
		string popupPath = ((large) ? 
							"Assets/GUI/Prefabs/Common/PopupLargeWindow.prefab" 
							: "Assets/GUI/Prefabs/Common/PopupWindow.prefab");		
		GameObject popup = Utils.LoadAndInstantiateFromAssetBundles(popupPath);										
		PopupWindow window = popup.GetComponent<PopupWindow>();

		// Activates only the child variant for the current mode, regular or in-mission.
		Utils.FindObject(popup, "Regular").SetActiveRecursively(!GUIUtils.IsInMission);
		Utils.FindObject(popup, "InMission").SetActiveRecursively(GUIUtils.IsInMission);

		// Init assigns Close as the OK action, so it has to run before AddOnOKDelegate or the
		// handler would be overwritten.
		window.Init();
		window.SetTitle(title);
		window.SetCustomText(customText);
		
		if(content != null)
		{
			// Content is parented to the window and centred at local zero.
			content.transform.parent = popup.transform;
			content.transform.localPosition = Vector3.zero;
		}
		
		if(onOK != null)
		{
			window.AddOnOKDelegate(onOK);
		}
		
		// Fills the currency widget now, because the window only reacts to later currency changes,
		// and moves every renderer to the HUD layer.
		if(GUIUtils.IsInMission)
		{
			MulticurrencyWidget _currency = Utils.FindComponent<MulticurrencyWidget>(window.transform, "Currency");
			_currency.SetValues(Singleton.Player.SoftCurrency, Singleton.Player.HardCurrency);
			Utils.SetLayerToRenderers(window.gameObject, "HUD");
		}
		
		return window;
	}
	
	
	public static PopupWindow CreateSpecialPopupWindow(string title, System.Action onOK)
	{
		string popupPath = "Assets/GUI/Prefabs/Endless/SpecialEventPopup.prefab";
		GameObject popup = Utils.LoadAndInstantiateFromAssetBundles(popupPath);										
		PopupWindow window = popup.GetComponent<PopupWindow>();
		
		window.Init();
		window.SetTitle(title);
		
		if(onOK != null)
		{
			window.AddOnOKDelegate(onOK);
		}							
		
		return window;
	}
	
	public static void CreateWeaponSelectPopup(Weapon weapon)
	{
		GameObject popup = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Common/WeaponEquipSelect.prefab");
		WeaponEquipSelect weaponEquipSelect = popup.GetComponent<WeaponEquipSelect>();
		weaponEquipSelect.Init(weapon);
		
		// An empty title hides the title bar; true selects the large prefab.
		PopupWindow equipPopup = PopupsManager.CreatePopupWindow(string.Empty, popup, true); 
		equipPopup.RemoveCurrency();
		equipPopup.RemoveCloseButton();
		// The select content closes its window through Close, so it goes through the deferred
		// closing path.
		weaponEquipSelect.ClosePopupDelegate = equipPopup.Close;
	}
		
	public static PopupWindow ShowLevelUpPopup()
	{
	    return ShowLevelUpPopup(false);	
	}
	
	public static PopupWindow ShowLevelUpPopup(bool needSaveForTutorialSteps)
	{                                                                                                                                 
		string prefabPath = "Assets/GUI/Prefabs/LevelUp/LevelUpPopup.prefab";
	    GameObject levelUpPopupLoaded = Utils.LoadAndInstantiateFromAssetBundles(prefabPath);
	    LevelUpPopup levelUpPopupWindow = levelUpPopupLoaded.GetComponent<LevelUpPopup>();                                
	    PopupWindow popup = PopupsManager.CreatePopupWindow(string.Empty, levelUpPopupLoaded, false);
		// The level-up content gets the window reference; both buttons are then removed from the
		// window.
		levelUpPopupWindow.Init(popup, needSaveForTutorialSteps);                                                           
		popup.RemoveOKButton();
		popup.RemoveCloseButton();
		
		return popup;
	}
}
