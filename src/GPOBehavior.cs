/*
 * Opens a popup of three buttons when its button is tapped: achievements, leaderboards, and an
 * iCloud action that also logs analytics; each closes the popup after acting.
 */
using UnityEngine;

public class GPOBehavior : MonoBehaviour
{
	private const string GPOPTIONS_PREFAB_PATH = "Assets/GUI/Prefabs/Android/GPOptions.prefab";
	public UIButton _gpClick;

	private PopupWindow _abPopup;

	/// <summary>
	/// Builds a new popup on every tap; the buttons are found by the child names AButton, BButton
	/// and CButton in the instantiated prefab.
	/// </summary>
	private void showOptions()
	{
		GameObject abPanelPrefab = Utils.LoadAndInstantiateFromAssetBundles(GPOPTIONS_PREFAB_PATH);
		
		UIButton aButton = Utils.FindComponent<UIButton>(abPanelPrefab, "AButton");				
		UIButton bButton = Utils.FindComponent<UIButton>(abPanelPrefab, "BButton");
		UIButton cButton = Utils.FindComponent<UIButton>(abPanelPrefab, "CButton");

		_abPopup = PopupsManager.CreatePopupWindow(string.Empty, abPanelPrefab, false);
		
		GUIUtils.HookButton(aButton, delegate() {
			Zenmetor.Plugins.ASocial.PlayGameServices.ShowAchievements();		
			_abPopup.Close();
		});
		
		GUIUtils.HookButton(bButton, delegate() {
			Zenmetor.Plugins.ASocial.PlayGameServices.ShowLeaderboards();
			_abPopup.Close();
		});
		
		GUIUtils.HookButton(cButton, delegate() {
            Analytics.HomeScreenICloudPressed();
			ICloudPopup.OnICloudIconTapped(transform);
			_abPopup.Close();
		});		
	}

	void Start()
	{
		GUIUtils.HookButton(_gpClick, showOptions, true);	
	}
}
